/*
 * Wraps the game-service manager for achievements and a single leaderboard. Setup sets up
 * Achievements and subscribes to the connect and disconnect events. Each action is skipped unless
 * the player is connected. ShowAchievements is the exception: it starts a connection and sets a
 * flag that OnPlayerConnected consumes to open the achievements screen.
 */
using UnityEngine;

using UnityEngine.SocialPlatforms;

namespace Eon
{
    public class GameServices : Assets.Scripts.Common.Etc.Singleton<GameServices>
    {
        /// <summary>
        /// Set by ShowAchievements when it starts a connection, and cleared when the screen is
        /// shown.
        /// </summary>
        private static bool _showAchsAfterConnection  = false;

        private static bool IsConnected
        {
            get { return SA_Singleton<UM_GameServiceManager>.instance.ConnectionSate == UM_ConnectionState.CONNECTED; }
        }

        public void Setup()
        {
            Assets.Scripts.Common.Etc.Singleton<Assets.Scripts.Common.Achievements>.instance.Setup();
            UM_GameServiceManager.OnPlayerConnected += OnPlayerConnected;
            UM_GameServiceManager.OnPlayerDisconnected += OnPlayerDisconnected;
        }

        private void OnPlayerConnected()
        {
            Debug.Log("=== FTW GameServices : Player Connected");
            if (_showAchsAfterConnection)
            {
                _showAchsAfterConnection = false;
                SA_Singleton<UM_GameServiceManager>.instance.ShowAchievementsUI();
            }
        }

        private void OnPlayerDisconnected()
        {
            Debug.Log ("=== FTW GameServices :Player Disconnected");
        }

        public static void SendAchievement (string idAchievement)
        {
            if (!IsConnected)
                return;

            SA_Singleton<UM_GameServiceManager>.instance.UnlockAchievement(idAchievement);
        }

        public static void ShowAchievements()
        {
            if (!IsConnected)
            {
                // While a connection is already in progress the request is dropped rather than
                // queued.
                if (SA_Singleton<UM_GameServiceManager>.instance.ConnectionSate != UM_ConnectionState.CONNECTING)
                {
                    _showAchsAfterConnection = true;
                    SA_Singleton<UM_GameServiceManager>.instance.Connect();
                }
            }
            else
                SA_Singleton<UM_GameServiceManager>.instance.ShowAchievementsUI();
        }

        public static void ResetAchievements()
        {
            if (!IsConnected)
                return;

            SA_Singleton<UM_GameServiceManager>.instance.ResetAchievements();
        }

        public static void SendScore(long score )
        {
            if (!IsConnected)
                return;

            // Always uses the first leaderboard in UltimateMobileSettings; an empty list would
            // make this index throw.
            SA_Singleton<UM_GameServiceManager>.instance.SubmitScore(UltimateMobileSettings.Instance.Leaderboards[0], score);
        }

        public static void ResetScore()
        {
            if (!IsConnected)
                return;

            // Resets by submitting 0 as a new score.
            SA_Singleton<UM_GameServiceManager>.instance.SubmitScore(UltimateMobileSettings.Instance.Leaderboards[0], 0);
        }

        public static void ShowLeaderboard()
        {
            if (!IsConnected)
                return;

            SA_Singleton<UM_GameServiceManager>.instance.ShowLeaderBoardUI(UltimateMobileSettings.Instance.Leaderboards[0]);
        }
    }
}
