using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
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

        /// <summary>
        /// Stands for a restart of the app in the same data folder: it quits (PlayerPrefs saved), the
        /// world is new, and the static state that a process builds as it runs starts over: the
        /// plain singletons, the cloud's state and the events of the SDK stand-ins.
        /// </summary>
        protected static void NewProcess()
        {
            Engine.Quit();
            Engine.Reset();
            foreach (var type in typeof(Balance).Assembly.GetTypes())
                if (type.BaseType != null && type.BaseType.IsGenericType && type.BaseType.GetGenericTypeDefinition() == typeof(NonScriptableSingleton<>))
                    type.BaseType.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            foreach (var field in typeof(iCloud).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                field.SetValue(null, null);
            foreach (var type in new[] { typeof(UM_InAppPurchaseManager), typeof(AndroidInAppPurchaseManager), typeof(UM_GameServiceManager), typeof(iCloudManager) })
                foreach (var field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
                {
                    var parameters = field.FieldType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                    field.SetValue(null, Expression.Lambda(field.FieldType, Expression.Empty(), parameters).Compile());
                }
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            Directory.Delete(DataDir, true);
        }
    }
}
