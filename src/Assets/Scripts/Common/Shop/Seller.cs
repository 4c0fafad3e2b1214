/*
 * Sells game products for gems or real money and keeps the gem balance and ownership flags in
 * UserConfig. Each product maps to a ProductInfo, which holds a consumable flag and a store id
 * used for money purchases. Money purchases go through PurchaseManager, and gem purchases deduct
 * from the balance under GemsLock. Gem packs are handed to one of the IGemProvider instances.
 * Static events tell listeners when prices, gem counts or ownership change. Setup must run so that
 * store connection and Android product retrieval feed back into these events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.Shop.GemProviders;
using UnityEngine;

namespace Assets.Scripts.Common.Shop
{
	public class Seller
	{
		/// <summary>
		/// Numbering starts at 1, so the default value 0 matches no provider.
		/// </summary>
		private enum GemProvider
		{
			Store = 1,
			Always,
			Rewarded,
		}

		/// <summary>
		/// Each event starts with an empty handler, so raising it with no subscribers does not
		/// throw.
		/// </summary>
		public static event Action PriceUpdated = () => { };

		/// <summary>
		/// The argument is the change in gems, not the new total: positive when gems are added,
		/// negative when they are spent or reset.
		/// </summary>
		public static event Action<int> GemsUpdated = count => { };

		public static event Action PurchasesUpdated = () => { };

		/// <summary>
		/// The hints have no StoreId, so they can only be bought with gems. The other entries are
		/// permanent and carry the store ids from LocalConfig.
		/// </summary>
		private static readonly Dictionary<Product, ProductInfo> Products = new Dictionary<Product, ProductInfo>
		{
			{ Product.Hint1, new ProductInfo { IsConsumable = true } },
			{ Product.Hint2, new ProductInfo { IsConsumable = true } },
			{ Product.World2, new ProductInfo { StoreId = LocalConfig.Purchases.Ids[LocalConfig.Purchases.Id.World2] } },
			{ Product.World3, new ProductInfo { StoreId = LocalConfig.Purchases.Ids[LocalConfig.Purchases.Id.World3] } },
			{ Product.AllWorlds, new ProductInfo { StoreId = LocalConfig.Purchases.Ids[LocalConfig.Purchases.Id.AllWorlds] } },
			{ Product.Vip, new ProductInfo { StoreId = LocalConfig.Purchases.Ids[LocalConfig.Purchases.Id.Vip] } },
		};

		private static readonly Dictionary<GemProvider, IGemProvider> GemProviders = new Dictionary<GemProvider, IGemProvider>
		{
			{ GemProvider.Store,	new Store() },
			{ GemProvider.Always,	new Always() },
			{ GemProvider.Rewarded,	new Rewarded() },
		};

		/// <summary>
		/// This guards the read-modify-write of the gem count in UserConfig, so that two updates do
		/// not overwrite each other's result.
		/// </summary>
		private static readonly object GemsLock = new object();

		public static void Setup()
		{
			PurchaseManager.StoreConnected += () => PriceUpdated();

			// RestorePurchasesAndroid removes itself after its first successful run.
			AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += RestorePurchasesAndroid;
		}

		public static int GetGems()
		{
			return UserConfig.GetGems();
		}

		public static string GetPrice(Product product, Currency currency)
		{
			ProductInfo info = GetProductInfo(product);
			if (info == null)
				return "NaN";

			// For gems, a price of 0 or less shows as unavailable. For money, the product needs a
			// StoreId.
			switch (currency)
			{
				case Currency.Gems:
					int price = RemoteConfig.GetGemPrice(product);
					if (price > 0)
						return price.ToString();

					Debug.LogError(string.Format("Seller: {0} can't be buy by gems", product));
					return "Nan";
				case Currency.Money:
					if (info.StoreId != null)
						return PurchaseManager.GetPrice(info.StoreId);

					Debug.LogError(string.Format("Seller: {0} can't be buy by money", product));
					return "Nan";
				default:
					Debug.LogError(string.Format("Seller: {0} currency is not found", currency));
					return "NaN";
			}
		}

		public static string GetGemPackStorePrice(GemPack pack)
		{
			// Only packs served by the Store provider have a price, so other packs get an empty
			// string.
			Store provider = GetGemPackProvider(pack) as Store;
			if (provider == null)
				return string.Empty;

			return Store.GetPackPrice(pack);
		}

		/// <summary>
		/// Returns -1 when the pack has no provider or the provider reports a negative count.
		/// </summary>
		public static int GetGemPackCount(GemPack pack)
		{
			IGemProvider provider = GetGemPackProvider(pack);
			if (provider == null)
				return -1;

			int count = provider.GetPackCount(pack);
			if (count >= 0)
				return count;

			Debug.LogError(string.Format("Seller: count for {0} gem pack is not defined", pack));
			return -1;
		}

		public static bool IsPurchased(Product product)
		{
			ProductInfo info = GetProductInfo(product);
			// An unknown product counts as owned, which makes BuyProduct skip it.
			if (info == null)
				return true;

			// Consumables are never owned, so they can be bought again and again.
			if (info.IsConsumable)
				return false;

			return UserConfig.IsPurchased(product.ToString());
		}

		/// <summary>
		/// World numbers are offset by one: world 1 maps to World2 and world 2 to World3. World 0
		/// and below are free. Any other world maps to Product.NaN, which has no ProductInfo and so
		/// also counts as owned.
		/// </summary>
		public static bool IsWorldPurchased(int world)
		{
			if (world < 1)
				return true;

			Product product = GetWorldProduct(world);
			return IsPurchased(product);
		}

		public static bool IsAnyStoreItemPurchased()
		{
			return UserConfig.IsAnyStorePurchase();
		}

		public static void BuyHint1(Action<Product, Currency, bool> callback = null)
		{
			BuyProduct(Product.Hint1, Currency.Gems, callback);
		}

		public static void BuyHint2(Action<Product, Currency, bool> callback = null)
		{
			BuyProduct(Product.Hint2, Currency.Gems, callback);
		}

		/// <summary>
		/// The currency argument is ignored for the hints, which always use gems, and for Vip,
		/// which always uses money.
		/// </summary>
		public static void Buy(Product product, Currency currency, Action<Product, Currency, bool> callback = null)
		{
			switch (product)
			{
				case Product.Hint1:
					BuyHint1(callback);
					break;
				case Product.Hint2:
					BuyHint2(callback);
					break;
				case Product.World2:
					BuyWorld(1, currency, callback);
					break;
				case Product.World3:
					BuyWorld(2, currency, callback);
					break;
				case Product.AllWorlds:
					BuyProduct(Product.AllWorlds, currency, callback);
					break;
				case Product.Vip:
					BuyVip(callback);
					break;
				default:
					Debug.LogError(string.Format("Seller: product {0} not found", product));
					break;
			}
		}

		public static void RestorePurchases(Action<bool> callback = null)
		{
			// Each restored store id marks the store-purchase flag and the matching product.
			// PurchasesUpdated fires only after the whole restore succeeds.
			PurchaseManager.instance.RestorePurchases(
				(storeId, success) =>
				{
					if (!success)
						return;

					UserConfig.SetAnyStorePurchase(true);

					Product product = GetProductByStoreId(storeId);
					if (product == Product.NaN)
						return;

					SetPurchased(product, true);
				},
				success =>
				{
					callback.Exec(success);

					if (success)
						PurchasesUpdated();
				});
		}

		private static void RestorePurchasesAndroid(BillingResult result)
		{
			UM_BillingConnectionResult conResult = new UM_BillingConnectionResult{message = result.message, isSuccess = result.isSuccess};
			// On failure the subscription stays in place, so the next product retrieval tries
			// again.
			if (!conResult.isSuccess)
				return;

			AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= RestorePurchasesAndroid;

			// Each configured product gets its Google details, when the inventory has them. Owned
			// non-consumables are then marked purchased locally.
			foreach (UM_InAppProduct prod in UltimateMobileSettings.Instance.InAppProducts)
			{
				GoogleProductTemplate product = SA_Singleton<AndroidInAppPurchaseManager>.Instance.Inventory
					.GetProductDetails(prod.AndroidId);

				if (product == null)
					continue;

				prod.SetTemplate(product);

				if (!prod.IsConsumable && SA_Singleton<AndroidInAppPurchaseManager>.Instance.Inventory.IsProductPurchased(prod.AndroidId))
					SetPurchased(GetProductByStoreId(prod.id));
			}

			CallPurchasesUpdatedEvent();
		}

		public static void CallPurchasesUpdatedEvent()
		{
			PurchasesUpdated();
		}

		public static void ResetPurchases()
		{
			IEnumerable<Product> products = GetPermanentProducts();
			foreach (Product product in products)
				SetPurchased(product, false);

			// The old balance is read inside the lock so GemsUpdated can report the exact negative
			// change. For example, 120 gems gives GemsUpdated(-120).
			int gems;
			lock (GemsLock)
			{
				gems = UserConfig.GetGems();
				UserConfig.SetGems(0);
			}
			UserConfig.SetAnyStorePurchase(false);

			GemsUpdated(-gems);
			PurchasesUpdated();
		}

		public static IEnumerable<string> GetPermanentProductNames()
		{
			return GetPermanentProducts().Select(product => product.ToString());
		}

		public static void RequestGems(GemPack pack, Action<bool, int> callback = null)
		{
			IGemProvider provider = GetGemPackProvider(pack);
			// With no provider, this returns without calling the callback.
			if (provider == null)
				return;

			provider.RequestGems(pack, (success, count) =>
			{
				if (!success)
				{
					callback.Exec(false, count);
					return;
				}

				lock (GemsLock)
				{
					int gems = UserConfig.GetGems();
					gems += count;
					UserConfig.SetGems(gems);
				}

				if (provider is Store)
					UserConfig.SetAnyStorePurchase(true);

				GemsUpdated(count);
				callback.Exec(true, count);
			});
		}

		/// <summary>
		/// A successful VIP purchase also unlocks both worlds through SetPurchased and grants the
		/// Vip gem pack.
		/// </summary>
		private static void BuyVip(Action<Product, Currency, bool> callback = null)
		{
			Action<Product, Currency, bool> cb = (product, currency, success) =>
			{
				if (success)
				{
					SetPurchased(Product.Vip);
					RequestGems(GemPack.Vip);
				}

				ExecBuyCallback(callback, product, currency, success);
			};

			BuyProduct(Product.Vip, Currency.Money, cb);
		}

		private static void BuyWorld(int world, Currency currency, Action<Product, Currency, bool> callback = null)
		{
			Product product = GetWorldProduct(world);
			if (product == Product.NaN)
			{
				Debug.LogError(string.Format("Seller: product for world {0} not found", world));
				return;
			}

			BuyProduct(product, currency, callback);
		}

		/// <summary>
		/// An owned product reports success without charging. Otherwise the callback is wrapped so
		/// that a successful buy is saved and PurchasesUpdated fires before the caller hears back.
		/// </summary>
		private static void BuyProduct(Product product, Currency currency, Action<Product, Currency, bool> callback)
		{
			if (IsPurchased(product))
			{
				Debug.LogWarning(string.Format("Seller: you can buy {0} only one time", product));
				ExecBuyCallback(callback, product, currency, true);
				return;
			}

			Action<bool> cb =
				success =>
				{
					if (success)
					{
						SetPurchased(product);
						PurchasesUpdated();
					}

					ExecBuyCallback(callback, product, currency, success);
				};

			switch (currency)
			{
				case Currency.Gems:
					BuyByGems(product, cb);
					break;
				case Currency.Money:
					BuyByMoney(product, cb);
					break;
				default:
					Debug.LogError(string.Format("Seller: {0} currency is not found", currency));
					break;
			}
		}

		private static void BuyByMoney(Product product, Action<bool> callback)
		{
			ProductInfo info = GetProductInfo(product);
			if (info == null)
			{
				callback.Exec(false);
				return;
			}

			if (info.StoreId == null)
			{
				Debug.LogError(string.Format("Seller: {0} can't be buy by money", product));
				callback.Exec(false);
				return;
			}

			PurchaseManager.instance
				.MakePurchase(info.StoreId,
				(id, success) =>
				{
					if (success)
						UserConfig.SetAnyStorePurchase(true);
					callback.Exec(success);
				});
		}

		private static void BuyByGems(Product product, Action<bool> callback)
		{
			int price = RemoteConfig.GetGemPrice(product);
			// Only a negative price is rejected here, so a price of 0 buys for free.
			if (price < 0)
			{
				Debug.LogError(string.Format("Seller: {0} can't be buy by gems", product));
				callback.Exec(false);
				return;
			}

			bool success;
			// The check and the deduction share one lock. For example, price 30 with 100 gems
			// leaves 70 and raises GemsUpdated(-30); with 20 gems nothing changes and the result
			// is false.
			lock (GemsLock)
			{
				int gems = UserConfig.GetGems();

				success = price <= gems;
				if (success)
				{
					gems -= price;
					UserConfig.SetGems(gems);
				}
			}

			// The caller's callback runs before GemsUpdated fires.
			callback.Exec(success);

			if (success)
				GemsUpdated(-price);
		}

		private static ProductInfo GetProductInfo(Product product)
		{
			ProductInfo info;
			if (Products.TryGetValue(product, out info))
				return info;

			Debug.LogError(string.Format("Seller: info for {0} is not defined", product));
			return null;
		}

		/// <summary>
		/// Puzzle and Vip packs come from Always; Small, Medium and Large from Store; the two
		/// rewarded packs from Rewarded.
		/// </summary>
		private static IGemProvider GetGemPackProvider(GemPack pack)
		{
			GemProvider key;
			switch (pack)
			{
				case GemPack.Puzzle:
				case GemPack.Vip:
					key = GemProvider.Always;
					break;
				case GemPack.Small:
				case GemPack.Medium:
				case GemPack.Large:
					key = GemProvider.Store;
					break;
				case GemPack.Rewarded:
				case GemPack.RewardedAlternate:
					key = GemProvider.Rewarded;
					break;
				default:
					Debug.LogError(string.Format("Provider for {0} gem pack not found", pack));
					return null;
			}

			IGemProvider provider;
			if (GemProviders.TryGetValue(key, out provider))
				return provider;

			Debug.LogError(string.Format("Seller: {0} provider is not defined", key));

			return null;
		}

		/// <summary>
		/// Consumables and unknown products are ignored. Marking Vip or AllWorlds as owned also
		/// marks both worlds, but clearing them leaves the worlds untouched.
		/// </summary>
		public static void SetPurchased(Product product, bool purchased = true)
		{
			ProductInfo info = GetProductInfo(product);
			if (info == null)
				return;

			if (info.IsConsumable)
				return;
			
			UserConfig.SetPurchased(product.ToString(), purchased);

			if (purchased)
			{
				if (product == Product.Vip || product == Product.AllWorlds)
				{
					SetPurchased(Product.World2);
					SetPurchased(Product.World3);
				}
			}
		}

		private static Product GetProductByStoreId(string storeId)
		{
			Product product = Products
				.Where(pair => pair.Value.StoreId == storeId)
				.Select(pair => pair.Key)
				.FirstOrDefault();
			// FirstOrDefault gives the enum's default value, Product.NaN, when nothing matches.
			if (product == Product.NaN)
				Debug.LogWarning(string.Format("Seller: product for storeId {0} not found", storeId));

			return product;
		}

		/// <summary>
		/// The sequence is lazy and is evaluated on each enumeration.
		/// </summary>
		private static IEnumerable<Product> GetPermanentProducts()
		{
			return Products
				.Where(pair => !pair.Value.IsConsumable)
				.Select(pair => pair.Key);
		}

		private static Product GetWorldProduct(int world)
		{
			switch (world)
			{
				case 1:
					return Product.World2;
				case 2:
					return Product.World3;
				default:
					return Product.NaN;
			}
		}

		private static void ExecBuyCallback(Action<Product, Currency, bool> callback, Product product, Currency currency, bool success)
		{
			if (callback == null)
				return;

			callback(product, currency, success);
		}
	}
}
