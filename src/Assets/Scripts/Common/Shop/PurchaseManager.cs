/*
 * Wraps the mobile in-app purchase plugin so callers can start a purchase or a restore and get
 * each result through a callback. Setup must run first: it hooks the plugin's purchase, restore
 * and connection events and the app pause event, then initialises the plugin. Purchase and restore
 * results both arrive in OnPurchaseComplete, and the _restoring flag decides which callback gets
 * them. A waiting popup stays open from the store call until the matching result comes back.
 */
using System;
using System.Linq;
using Assets.Scripts.Common.Analytics;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.PSDK;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Popups.Common;
using UnityEngine;

namespace Assets.Scripts.Common.Shop
{
	public class PurchaseManager : NonScriptableSingleton<PurchaseManager>
	{
		private Action<string, bool> _purchasedCallback;
		private Action<string, bool> _restoredCallback;
		private Action<bool> _allRestoredCallback;

		private Popup _waitingPopup;
		private bool _restoring;

		public static event Action StoreConnected;

		public void Setup()
		{
			// On resume, OnPause re-initialises the plugin if purchasing is still unavailable.
			Singleton<UnityEventGeneration>.instance.PauseEvent += OnPause;

			UM_InAppPurchaseManager.OnPurchaseFlowFinishedAction += OnPurchaseComplete;
			UM_InAppPurchaseManager.OnPurchasesRestoreFinishedAction += OnRestoreComplete;
			UM_InAppPurchaseManager.OnBillingConnectFinishedAction += CallStoreConnected;
			// The handlers are attached before Init, so every result Init reports has a listener.
			SA_Singleton<UM_InAppPurchaseManager>.instance.Init();
		}

		/// <summary>
		/// Checks run in order, each ending with the callback: unknown id (false), purchasing
		/// unavailable (false), non-consumable already owned (true, no store call), no internet
		/// (false). Only then does the store call start, and its result arrives in
		/// OnPurchaseComplete.
		/// </summary>
		public void MakePurchase(string storeId, Action<string, bool> callback = null)
		{
			// There is one slot, so a second call before the first result replaces the earlier
			// callback.
			_purchasedCallback = callback;

			UM_InAppProduct product = GetProduct(storeId);
			if (product == null)
			{
				CallPurchasedCallback(storeId, false);
				return;
			}
			
			if (!SA_Singleton<UM_InAppPurchaseManager>.instance.IsPurchasingAvailable)
			{
				Debug.LogWarning("PurchaseManager: purchasing is not aviable!");
				CallPurchasedCallback(storeId, false);
				return;
			}

			if (!product.IsConsumable && SA_Singleton<UM_InAppPurchaseManager>.instance.IsProductPurchased(storeId))
			{
				Debug.LogWarning(string.Format("PurchaseManager: {0} already purchased", storeId));
				CallPurchasedCallback(storeId, true);
				return;
			}

			if (!Utils.HasInternet(true))
			{
				CallPurchasedCallback(storeId, false);
				return;
			}

			ShowWaitingPopup();
			SA_Singleton<UM_InAppPurchaseManager>.instance.Purchase(storeId);
		}

		public void RestorePurchases(Action<string, bool> restoredCallback = null, Action<bool> allRestoredCallback = null)
		{
			_restoredCallback = restoredCallback;
			_allRestoredCallback = allRestoredCallback;

			// While this flag is set, per-product results in OnPurchaseComplete go to the restored
			// callback. OnRestoreComplete clears it.
			_restoring = true;
			ShowWaitingPopup();
			SA_Singleton<UM_InAppPurchaseManager>.instance.RestorePurchases();
		}

		/// <summary>
		/// Returns "NaN" for an unknown id, "-" when the store gave no real price (null, or a value
		/// containing "offline"), and otherwise the localized price string.
		/// </summary>
		public static string GetPrice(string storeId)
		{
			UM_InAppProduct product = GetProduct(storeId);
			if (product == null)
				return "NaN";

			bool isOffline = product.ActualPrice == null || product.ActualPrice.Contains("offline");
			return isOffline ? "-" : product.LocalizedPrice;
		}

		private void OnPurchaseComplete(UM_PurchaseResult result)
		{
			UM_InAppProduct product = result.product;
			string storeId = product.id;
			bool success = result.isSuccess;

			// During a restore the popup is left open here, because OnRestoreComplete closes it
			// once the whole restore ends.
			if (_restoring)
			{
				if (!success)
				{
					Debug.Log(string.Format("PurchaseManager: restoring {0} failed", storeId));
					CallRestoredCallback(storeId, false);
					return;
				}

				CallRestoredCallback(storeId, true);
				return;
			}

			HideWaitingPopup();

			if (!success)
			{
				Debug.Log(string.Format("PurchaseManager: purchasing {0} failed", storeId));
				CallPurchasedCallback(storeId, false);
				return;
			}

			string price = product.ActualPrice;
			string currency = product.CurrencyCode;

			// Only successful real purchases are reported, with the raw price and currency code.
			PsdkServices.ReportPurchase(price, currency);
			Analytics.Events.Monetization.StorePurchased(storeId, price, currency);

			CallPurchasedCallback(storeId, true);
		}

		private void OnRestoreComplete(UM_BaseResult result)
		{
			_restoring = false;
			HideWaitingPopup();

			CallAllRestoredCallback(result.IsSucceeded);
		}

		private static void OnPause(bool pause)
		{
			if (pause)
				return;

			if (SA_Singleton<UM_InAppPurchaseManager>.instance.IsPurchasingAvailable)
				return;

			SA_Singleton<UM_InAppPurchaseManager>.instance.Init();
		}

		/// <summary>
		/// SingleOrDefault throws if two configured products share the same id. If none match, it
		/// logs and returns null.
		/// </summary>
		private static UM_InAppProduct GetProduct(string storeId)
		{
			UM_InAppProduct item = UltimateMobileSettings.Instance.InAppProducts
				.SingleOrDefault(prod => prod.id == storeId);
			if (item != null)
				return item;

			Debug.LogError(string.Format("PurchaseManager: {0} is not exists", storeId));
			return null;
		}

		private void ShowWaitingPopup()
		{
			// A Unity object converts to false once destroyed, so a closed popup lets a new one
			// open and repeated calls do not stack popups.
			if (_waitingPopup)
				return;

			_waitingPopup = PopupManager.Open<Waiting>();
		}

		private void HideWaitingPopup()
		{
			if (!_waitingPopup)
				return;

			PopupManager.Close(_waitingPopup);
			_waitingPopup = null;
		}

		private void CallRestoredCallback(string storeId, bool success)
		{
			// This is not cleared, because a restore fires it once per product.
			// CallAllRestoredCallback clears it.
			Actions.Exec(_restoredCallback, storeId, success);
		}

		private void CallAllRestoredCallback(bool success)
		{
			Actions.Exec(_allRestoredCallback, success);
			_allRestoredCallback = null;
			_restoredCallback = null;
		}

		private void CallPurchasedCallback(string storeId, bool success)
		{
			Actions.Exec(_purchasedCallback, storeId, success);
			_purchasedCallback = null;
		}

		private static void CallStoreConnected(UM_BillingConnectionResult result)
		{
			if (!result.isSuccess)
				return;

			Actions.Exec(StoreConnected);
		}
	}
}
