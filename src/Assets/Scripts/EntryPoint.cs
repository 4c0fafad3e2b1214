/*
 * Runs the app's startup once the boot scene loads. Awake increments the stored launch count, so
 * the first run reads 1 in Start. Start then initializes the platform, bundles, balance, progress,
 * purchases, config, the cloud, remote config and notifications, one after another, and
 * GlobalTimeLogger times each step under its own label. After PsdkServices reports ready through
 * its callback, the UI fades, and half a second later the menu scene loads.
 */
using System.Collections;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.PSDK;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Managers;
using Assets.Scripts.Platforms.Platforms;
using Eon;
using UnityEngine;

namespace Assets.Scripts
{
    public class EntryPoint : MonoBehaviour
    {
        #region MonoBehaviour Lifecycle

        private void Awake()
        {
            // This runs in Awake, before Start compares the count with 1. A missing count is read
            // as 0, so the first run becomes 1 here.
            UserConfig.SetLaunchCount(UserConfig.GetLaunchCount()+1);
        }

        private void Start()
        {
            SA_Singleton<ImmersiveMode>.instance.EnableImmersiveMode();
            GlobalTimeLogger.instance.StartEvent("Platform.Init();");
            Platform.Init();
            GlobalTimeLogger.instance.EndEvent("Platform.Init();");

            GlobalTimeLogger.instance.StartEvent("BundleCache.Init();");
            BundleCache.Init();
            GlobalTimeLogger.instance.EndEvent("BundleCache.Init();");

            GlobalTimeLogger.instance.StartEvent("Balance.instance.Setup();");
            Balance.instance.Setup();
            GlobalTimeLogger.instance.EndEvent("Balance.instance.Setup();");

            GlobalTimeLogger.instance.StartEvent("GameProgress.instance.Setup();");
            GameProgress.instance.Setup();
            GlobalTimeLogger.instance.EndEvent("GameProgress.instance.Setup();");

            GlobalTimeLogger.instance.StartEvent("PurchaseManager.instance.Setup();");
            PurchaseManager.instance.Setup();
            GlobalTimeLogger.instance.EndEvent("PurchaseManager.instance.Setup();");

            GlobalTimeLogger.instance.StartEvent("Seller.Setup();");
            Seller.Setup();
            GlobalTimeLogger.instance.EndEvent("Seller.Setup();");

            GlobalTimeLogger.instance.StartEvent("UserConfig.Init();");
            UserConfig.Init();
            GlobalTimeLogger.instance.EndEvent("UserConfig.Init();");

            // After UserConfig.Init, which subscribes to the cloud's events.
            GlobalTimeLogger.instance.StartEvent("iCloud.Init();");
            iCloud.Init();
            GlobalTimeLogger.instance.EndEvent("iCloud.Init();");

            GlobalTimeLogger.instance.StartEvent("RemoteConfig.Init();");
            RemoteConfig.Init();
            GlobalTimeLogger.instance.EndEvent("RemoteConfig.Init();");

            GlobalTimeLogger.instance.StartEvent("Notifications.Init();");
            Notifications.Init();
            GlobalTimeLogger.instance.EndEvent("Notifications.Init();");


            if (UserConfig.GetLaunchCount() == 1)
                ApplicationFirstLaunch();

            GlobalTimeLogger.instance.StartEvent("PsdkServices.Init");
            // The menu is reached only through this callback. If PsdkServices never invokes it,
            // the app stays on this scene.
            PsdkServices.Init(() =>
            {
                // The coroutine starts only after the fade reports completion through its own
                // callback.
                ModernUI.instance.StartFade(true, () => { StartCoroutine(LoadMenuWithPause()); });
            });
            GlobalTimeLogger.instance.EndEvent("PsdkServices.Init");
        }

        #endregion


        #region Private Methods

        private static IEnumerator LoadMenuWithPause()
        {
            // WaitForSeconds uses scaled time, so the half-second pause lengthens if
            // Time.timeScale is below 1.
            yield return new WaitForSeconds(0.5f);
            ModernUI.instance.showLoadingText = true;
            // The SceneID value is cast to a build index, so the Menu entry must match the scene's
            // position in the build settings.
            Application.LoadLevel((int) SceneID.Menu);
        }

        private void ApplicationFirstLaunch()
        {
            Debug.Log("==== FTW FIRST LAUNCH ====");
        }

        #endregion
    }
}
