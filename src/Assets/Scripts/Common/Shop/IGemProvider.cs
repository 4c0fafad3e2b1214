/*
 * Gem source contract: RequestGems answers through a bool-and-int callback, GetPackCount returns
 * directly.
 */
using System;

namespace Assets.Scripts.Common.Shop
{
    public interface IGemProvider
    {
        void RequestGems(GemPack pack, Action<bool, int> callback);
        
        int GetPackCount(GemPack pack);
    }
}
