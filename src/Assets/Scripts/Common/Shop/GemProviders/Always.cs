/*
 * Gem provider that grants any pack without a purchase or ad, using the RemoteConfig count; a
 * negative count reports failure, and the callback runs synchronously.
 */
using System;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;

namespace Assets.Scripts.Common.Shop.GemProviders
{
	class Always : IGemProvider
	{
		public void RequestGems(GemPack pack, Action<bool, int> callback)
		{
			var count = GetPackCount(pack);
			var success = count >= 0;
			Actions.Exec(callback, success, count);
		}

		public int GetPackCount(GemPack pack)
		{
			return RemoteConfig.GetGemPackCount(pack);
		}
	}
}
