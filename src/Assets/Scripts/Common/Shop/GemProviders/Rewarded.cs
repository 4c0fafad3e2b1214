/*
 * Gem provider that grants the Rewarded or RewardedAlternate pack after a rewarded ad shown
 * through PsdkServices.
 */
using System;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.PSDK;
using UnityEngine;

namespace Assets.Scripts.Common.Shop.GemProviders
{
	class Rewarded : IGemProvider
	{
		public void RequestGems(GemPack pack, Action<bool, int> callback)
		{
			PsdkServices.ShowRewarded((success) =>
				{
					// The count is read only after a successful ad; other packs give -1, so a
					// Small pack yields false with -1.
					var count = success ? GetPackCount(pack) : 0;
					success &= count >= 0;
					Actions.Exec(callback, success, count);
				});
		}

		public int GetPackCount(GemPack pack)
		{
			if (pack != GemPack.Rewarded && pack != GemPack.RewardedAlternate)
			{
				Debug.LogError(string.Format("{0} pack can't be request with Rewarded provider", pack));
				return -1;
			}
			return RemoteConfig.GetGemPackCount(pack);
		}
	}
}
