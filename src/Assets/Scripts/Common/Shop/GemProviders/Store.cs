/*
 * Gem provider that sells the Small, Medium and Large packs through PurchaseManager, mapping each
 * pack to its store id from LocalConfig. After a successful purchase the granted count comes from
 * RemoteConfig, and a negative count turns the result into failure.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using UnityEngine;

namespace Assets.Scripts.Common.Shop.GemProviders
{
	class Store : IGemProvider
	{
		static readonly Dictionary<GemPack, string> PackStoreIds = new Dictionary<GemPack, string>
		{
			{GemPack.Small, LocalConfig.Purchases.Ids[LocalConfig.Purchases.Id.GemPackSmall]},
			{GemPack.Medium, LocalConfig.Purchases.Ids[LocalConfig.Purchases.Id.GemPackMedium]},
			{GemPack.Large, LocalConfig.Purchases.Ids[LocalConfig.Purchases.Id.GemPackLarge]}
		};

		public void RequestGems(GemPack pack, Action<bool, int> callback)
		{
			var packStoreId = GetPackStoreId(pack);
			// For a pack with no store id the error is logged and the callback is never invoked.
			if (packStoreId == null)
			{
				return;
			}

			NonScriptableSingleton<PurchaseManager>.instance.MakePurchase(packStoreId, (id, success) =>
				{
					var count = success ? GetPackCount(pack) : 0;
					success &= count >= 0;
					Actions.Exec(callback, success, count);
				});
		}

		/// <summary>
		/// -1 marks a pack this provider cannot sell; RequestGems turns it into failure.
		/// </summary>
		public int GetPackCount(GemPack pack)
		{
			var packStoreId = GetPackStoreId(pack);
			if (packStoreId == null)
			{
				return -1;
			}
			return RemoteConfig.GetGemPackCount(pack);
		}

		/// <summary>
		/// Returns an empty string for packs without a store id, after GetPackStoreId logs the
		/// error.
		/// </summary>
		public static string GetPackPrice(GemPack pack)
		{
			var packStoreId = GetPackStoreId(pack);
			if (packStoreId == null)
			{
				return string.Empty;
			}
			return PurchaseManager.GetPrice(packStoreId);
		}

		static string GetPackStoreId(GemPack pack)
		{
			string id;
			if (!PackStoreIds.TryGetValue(pack, out id))
			{
				Debug.LogError(string.Format("{0} pack can't be request with Store provider", pack));
				return null;
			}
			return id;
		}
	}
}
