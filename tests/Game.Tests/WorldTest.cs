using System;
using System.IO;
using Assets.Scripts.Common.Config;
using GameAnalyticsSDK;
using TabTale.Plugins.PSDK;
using UnityEngine.StandIn;

namespace Game.Tests
{
    /// <summary>
    /// Each test begins from a fresh world, an empty data folder (GAME_DATA_DIR) and SDK stand-ins
    /// that have recorded nothing, with no ad ready and nothing paid or owned.
    /// </summary>
    public abstract class WorldTest : IDisposable
    {
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

        protected WorldTest()
        {
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
            Environment.SetEnvironmentVariable("GAME_LANGUAGE", null);
            Engine.Reset();
            PSDKMgr.StandInSetAdReady(false, false);
            PSDKMgr.RequestedAds.Clear();
            PSDKMgr.ReportedPurchases.Clear();
            UM_InAppPurchaseManager.StandInPayNext(false);
            foreach (var id in LocalConfig.Purchases.Ids.Values)
                UM_InAppPurchaseManager.StandInSetOwned(id, false);
            UM_GameServiceManager.UnlockedAchievements.Clear();
            UM_GameServiceManager.SubmittedScores.Clear();
            UM_GameServiceManager.ShownUI.Clear();
            UM_NotificationController.ScheduledNotifications.Clear();
            UM_ShareUtility.SentMails.Clear();
            UM_ShareUtility.SharedMedia.Clear();
            GameAnalytics.BusinessEvents.Clear();
            GameAnalytics.DesignEvents.Clear();
            GameAnalytics.ProgressionEvents.Clear();
            Array.Clear(GameAnalytics.CustomDimensions);
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            Directory.Delete(DataDir, true);
        }
    }
}
