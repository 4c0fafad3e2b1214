// Stand-in for TabTale's Publishing SDK (PSDKMgr, PsdkEventSystem, the service interfaces,
// PsdkSerializedData), written from the game's calls. Setup reports ready one frame later; no ad is
// ready and none is shown unless a test says so (PSDKMgr.StandInSetAdReady); requests are recorded.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TabTale.Plugins.PSDK
{
    public enum PsdkLocation
    {
        Facebook,
        AdColony,
        Chartboost
    }

    public enum LocationMgrStatus
    {
        Ready,
        NotReady
    }

    public interface IPsdkAnalytics
    {
    }

    public interface IPsdkAppLifeCycleManager
    {
        void SetConfigParams(long seconds1, long seconds2);
        bool OnBackPressed();
    }

    public interface IPsdkAppsFlyer
    {
        void ReportPurchase(string price, string currency);
    }

    public interface IPsdkAppShelf
    {
        void Show(string location);
    }

    public interface IPsdkLocationManagerService
    {
        LocationMgrStatus Show(PsdkLocation location);
    }

    public interface IPsdkRewardedAds
    {
        bool IsAdReady();
        bool ShowAd();
    }

    public class PSDKMgr
    {
        private static PSDKMgr _instance;
        private static bool _adReady;
        private static bool _adCompletes;
        private readonly Services _services = new Services();

        /// <summary>Every ad the game asked to show (a location name, or "Rewarded"), shown or not.</summary>
        public static readonly List<string> RequestedAds = new List<string>();

        /// <summary>Every purchase reported to AppsFlyer.</summary>
        public static readonly List<(string price, string currency)> ReportedPurchases = new List<(string price, string currency)>();

        public static PSDKMgr Instance
        {
            get { return _instance ?? (_instance = new PSDKMgr()); }
        }

        /// <summary>
        /// For tests only (the game never calls it): makes every ad ready, or not, and says whether
        /// a rewarded ad is watched to the end. Ready locations report that they have loaded.
        /// </summary>
        public static void StandInSetAdReady(bool ready, bool completes)
        {
            _adReady = ready;
            _adCompletes = completes;
            if (!ready)
            {
                return;
            }
            foreach (PsdkLocation location in Enum.GetValues(typeof(PsdkLocation)))
            {
                PsdkEventSystem.Instance.RaiseLocationLoaded(location.ToString());
            }
        }

        /// <summary>The service becomes ready one frame later and says so once.</summary>
        public bool Setup()
        {
            PsdkEventSystem.Instance.StartCoroutine(ReadyNextFrame());
            return true;
        }

        private static IEnumerator ReadyNextFrame()
        {
            yield return null;
            PsdkEventSystem.Instance.OnPSDKReady(string.Empty);
        }

        public void AppIsReady()
        {
            Debug.Log("PSDK: app is ready");
        }

        public IPsdkAnalytics GetAnalyticsService(bool value)
        {
            return _services;
        }

        public IPsdkAppLifeCycleManager GetAppLifecycleManager()
        {
            return _services;
        }

        public IPsdkAppsFlyer GetAppsFlyerService()
        {
            return _services;
        }

        public IPsdkAppShelf GetAppShelf()
        {
            return _services;
        }

        public IPsdkLocationManagerService GetLocationManagerService()
        {
            return _services;
        }

        public IPsdkRewardedAds GetRewardedAdsService()
        {
            return _services;
        }

        private class Services : IPsdkAnalytics, IPsdkAppLifeCycleManager, IPsdkAppsFlyer, IPsdkAppShelf,
            IPsdkLocationManagerService, IPsdkRewardedAds
        {
            public void SetConfigParams(long seconds1, long seconds2)
            {
                Debug.Log(string.Format("PSDK: lifecycle config {0} {1}", seconds1, seconds2));
            }

            /// <summary>Nothing of the PSDK is on screen, so the back press is left to the game.</summary>
            public bool OnBackPressed()
            {
                return false;
            }

            public void ReportPurchase(string price, string currency)
            {
                ReportedPurchases.Add((price, currency));
                Debug.Log(string.Format("PSDK AppsFlyer: purchase {0} {1}", price, currency));
            }

            public void Show(string location)
            {
                ShowAndClose(location);
            }

            public LocationMgrStatus Show(PsdkLocation location)
            {
                return ShowAndClose(location.ToString()) ? LocationMgrStatus.Ready : LocationMgrStatus.NotReady;
            }

            public bool IsAdReady()
            {
                return _adReady;
            }

            public bool ShowAd()
            {
                RequestedAds.Add("Rewarded");
                Debug.Log("PSDK: rewarded ad " + (_adReady ? "shown" : "not ready"));
                if (!_adReady)
                {
                    return false;
                }
                PsdkEventSystem.Instance.RaiseRewardedClosed(_adCompletes);
                return true;
            }

            private static bool ShowAndClose(string location)
            {
                RequestedAds.Add(location);
                Debug.Log("PSDK: location " + location + (_adReady ? " shown" : " not ready"));
                if (!_adReady)
                {
                    return false;
                }
                PsdkEventSystem.Instance.RaiseShownAndClosed(location);
                return true;
            }
        }
    }

    /// <summary>
    /// Receives the native side's messages on the object "PsdkEventSystem" and raises them as events.
    /// </summary>
    public class PsdkEventSystem : MonoBehaviour
    {
        private static PsdkEventSystem _instance;

        public event Action onPsdkReady = delegate { };
        public event Action onConfigurationLoadedEvent = delegate { };
        public event Action<bool> onRewardedAdDidClosedWithResultEvent = delegate { };
        public event Action<string> onPlaySoundEvent = delegate { };
        public event Action<string> onLocationLoadedEvent = delegate { };
        public event Action<string, string> onLocationFailedEvent = delegate { };
        public event Action<string> onShownEvent = delegate { };
        public event Action<string> onClosedEvent = delegate { };

        public static PsdkEventSystem Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("PsdkEventSystem").AddComponent<PsdkEventSystem>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        public void OnPSDKReady(string message)
        {
            onPsdkReady();
        }

        internal void RaiseLocationLoaded(string location)
        {
            onLocationLoadedEvent(location);
        }

        internal void RaiseShownAndClosed(string location)
        {
            onShownEvent(location);
            onClosedEvent(location);
        }

        internal void RaiseRewardedClosed(bool completed)
        {
            onRewardedAdDidClosedWithResultEvent(completed);
        }
    }
}

/// <summary>
/// The PSDK's configuration asset; the app's bundle identifier is configuration that the
/// repository does not hold, so it stays unset.
/// </summary>
public class PsdkSerializedData
{
    private static PsdkSerializedData _instance;

    public string bundleIdentifier;

    public static PsdkSerializedData Instance
    {
        get { return _instance ?? (_instance = new PsdkSerializedData()); }
    }
}
