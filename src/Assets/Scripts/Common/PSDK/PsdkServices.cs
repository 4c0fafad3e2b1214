/*
 * Wraps the PSDK plugin for ads, the app shelf and purchase reporting, turning its events into
 * one-shot callbacks. Init must run first: it subscribes handlers to PsdkEventSystem and sets up
 * PSDKMgr, and the init callback runs once the ready event arrives. Show methods store the
 * caller's callback in a static field and ask the location manager to show a location. The close,
 * fail or rewarded-result handler later invokes that callback and clears it. Only one callback of
 * each kind is pending at a time, so a new request replaces an unfinished one.
 */
using System;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Platforms;
using Assets.Scripts.Platforms.Platforms;
using Eon;
using TabTale;
using TabTale.Plugins.PSDK;
using UnityEngine;

namespace Assets.Scripts.Common.PSDK
{
	public class PsdkServices : NonScriptableSingleton<PsdkServices>
	{
		/// <summary>
		/// Pending callbacks, each cleared right after it runs.
		/// </summary>
		static Action _initCallback;
		static Action<bool> _rewardedCallback;
        static Action _interstitialCallback;
		/// <summary>
		/// Location currently on screen; set when one is shown and reset to empty when any location
		/// closes.
		/// </summary>
		static string _displayingLocation = string.Empty;
		static bool _moreGamesReady;

		public static bool isAnyLocationDisplaying
		{
			get
			{
				return _displayingLocation != string.Empty;
			}
		}

		public static bool MoreGamesReady
		{
			get { return _moreGamesReady; }
		}

		/// <summary>
		/// If Setup returns false no services are fetched here, and most public methods then check
		/// the service getters for null before use.
		/// </summary>
		public static void Init(Action callback = null)
		{
			_initCallback = callback;

			PsdkEventSystem.Instance.onPsdkReady += OnPsdkReady;
			PsdkEventSystem.Instance.onRewardedAdDidClosedWithResultEvent += CallRewardedCallback;
			PsdkEventSystem.Instance.onPlaySoundEvent += SoundManager.PlayAudioClip;
			PsdkEventSystem.Instance.onLocationLoadedEvent += HandleOnLocationLoaded;
			PsdkEventSystem.Instance.onLocationFailedEvent += HandleOnLocationFailed;
			PsdkEventSystem.Instance.onShownEvent += HandleOnLocationShown;
			PsdkEventSystem.Instance.onClosedEvent += HandleOnLocationClosed;
			PsdkEventSystem.Instance.onConfigurationLoadedEvent += HandleOnCFGLoaded;

			if (PSDKMgr.Instance.Setup())
			{
				var lcMgr = PSDKMgr.Instance.GetAppLifecycleManager();
				lcMgr.SetConfigParams (300L, 3600L);

				PSDKMgr.Instance.GetAppsFlyerService();
				PSDKMgr.Instance.GetLocationManagerService();
				PSDKMgr.Instance.GetRewardedAdsService();
                PSDKMgr.Instance.GetAppShelf();
            }

			// Simulate event in uber and mobile editors
			if (Platform.IsEditor())
			{
				// In the editor the ready event is faked by messaging the event system, so
				// OnPsdkReady and the init callback still run.
				PsdkEventSystem.Instance.SendMessage("OnPSDKReady", string.Empty);
			}
		}

		/// <summary>
		/// Only a load of the Facebook location marks more games as ready and asks the menu, if one
		/// exists, to refresh its more-games state.
		/// </summary>
		static void HandleOnLocationLoaded(string msg)
		{
			DevConsole.Log("HandleOnLocationLoaded: " + msg);
			if (msg == PsdkLocation.Facebook.ToString())
			{
				_moreGamesReady = true;
				if (Singleton<MenuScreen>.instance != null)
					Singleton<MenuScreen>.instance.UpdateMoreGamesState();
			}
		}

		static void HandleOnLocationFailed(string location, string psdkError)
		{
			DevConsole.Log(string.Format("HandleOnLocationFailed. Location: {0}, error: {1}", location, psdkError));
            // Only an AdColony failure with a pending interstitial callback runs that callback, so
            // a ShowInterstitial caller continues even when no ad appears; failures of other
            // locations are only logged.
            if (location == PsdkLocation.AdColony.ToString() && _interstitialCallback != null)
            {
                CallInterstitialCallback();
            }
		}

		static void HandleOnLocationShown(string location)
		{
			_displayingLocation = location;
			DevConsole.Log("HandleOnLocationShown: " + location);
		}

		static void HandleOnLocationClosed(string location)
		{
			DevConsole.Log("HandleOnLocationClosed: " + location);
            
            // An AdColony close records the interstitial show time and runs the pending callback,
            // while the displaying location is cleared for every location.
            if (location == PsdkLocation.AdColony.ToString())
            {
                UserConfig.SetInterstitialShowTime();
                if (_interstitialCallback != null)
                {
                    CallInterstitialCallback();
                }
            }
            
			_displayingLocation = string.Empty;
		}

		static void HandleOnCFGLoaded()
		{
			DevConsole.Log("HandleOnCFGLoaded!!");
		}

		#region: Public methods

		public static void OnBackPressed()
		{
			PSDKMgr.Instance.GetAppLifecycleManager().OnBackPressed();
		}

		public static void ShowCharboost()
		{
			ShowLocation(PsdkLocation.Chartboost);
		}

        /// <summary>
        /// The callback is stored before showing because a failed show reports back synchronously
        /// through HandleOnLocationFailed, which must find it.
        /// </summary>
        public static void ShowInterstitial (Action callback = null)
        {
            _interstitialCallback = callback;
            ShowLocation(PsdkLocation.AdColony);
        }

        /// <summary>
        /// Shows the shelf under the Facebook location name and does nothing if PSDK gave no shelf.
        /// </summary>
        public static void ShowAppShelf ()
        {
            var shelf = PSDKMgr.Instance.GetAppShelf();
            if (shelf == null)
            {
                return;
            }

            shelf.Show(PsdkLocation.Facebook.ToString());
        }

		/// <summary>
		/// The callback is stored first so the not-ready path can report false through
		/// CallRewardedCallback. Otherwise the result comes later through
		/// onRewardedAdDidClosedWithResultEvent, and in the editor true is reported right after
		/// ShowAd.
		/// </summary>
		public static void ShowRewarded(Action<bool> callback = null)
		{
			_rewardedCallback = callback;
			var rewardedAds = PSDKMgr.Instance.GetRewardedAdsService();
			if (rewardedAds == null || !rewardedAds.IsAdReady())
			{
				Debug.LogError("PSDK: rewarded init failed");
				CallRewardedCallback(false);
				return;
			}
			rewardedAds.ShowAd();

			// Simulate event in uber and mobile editors
			if (Platform.IsEditor())
			{
				CallRewardedCallback(true);
			}
		}

		public static bool IsRewardedReady()
		{
			var rewardedAds = PSDKMgr.Instance.GetRewardedAdsService();
			return rewardedAds != null && rewardedAds.IsAdReady();
		}

		/// <summary>
		/// Exceptions from the AppsFlyer call are logged and not rethrown, so callers never see
		/// them.
		/// </summary>
		public static void ReportPurchase(string price, string currency)
		{
			var appsFlyer = PSDKMgr.Instance.GetAppsFlyerService();
			if (appsFlyer == null)
			{
				Debug.LogWarning("PSDK: AppsFlyerService is not avaliable!");
				return;
			}

			try
			{
				appsFlyer.ReportPurchase(price, currency);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		#endregion

		#region: Internal methods

		/// <summary>
		/// A missing location manager or any status other than Ready is treated as a load failure
		/// and routed through HandleOnLocationFailed.
		/// </summary>
		static void ShowLocation(PsdkLocation location)
		{
			var locationMgr = PSDKMgr.Instance.GetLocationManagerService();
			if (locationMgr == null)
			{
				HandleOnLocationFailed(location.ToString(), "=== ShowLocation: locationManager is null!!");
				return;
			}

			if (locationMgr.Show(location) != LocationMgrStatus.Ready)
			{
				HandleOnLocationFailed(location.ToString(), "=== ShowLocation: location status not ready!!!");
			}
		}

		/// <summary>
		/// Clearing after the call means a later result event for the same ad has nothing to
		/// invoke.
		/// </summary>
		static void CallRewardedCallback(bool success)
		{
			Actions.Exec(_rewardedCallback, success);
			_rewardedCallback = null;
		}

        static void CallInterstitialCallback ()
        {
            Actions.Exec(_interstitialCallback);
            _interstitialCallback = null;
        }

		/// <summary>
		/// Unsubscribes itself first so this runs once even if the ready event repeats; the init
		/// callback runs before AppIsReady and the analytics service request.
		/// </summary>
		static void OnPsdkReady ()
		{
			PsdkEventSystem.Instance.onPsdkReady -= OnPsdkReady;
			Actions.Exec(_initCallback);
			PSDKMgr.Instance.AppIsReady();
			PSDKMgr.Instance.GetAnalyticsService(true);
		}

		#endregion
	}
}
