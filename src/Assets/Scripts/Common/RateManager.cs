/*
 * Decides whether to show the rate prompt. A player who has not rated sees the RateGP popup only
 * after at least two launches, MinSessionTime of play in this session, and reaching the launch
 * number stored by UpdateNextSessionNumber. In every other case onClose runs at once.
 */
using System;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Popups.Common;
using Eon;

namespace Assets.Scripts.Common
{
    public class RateManager : NonScriptableSingleton<RateManager>
    {
        const int MinLaunchCount = 2;
        const int MinSessionTime = 40;
        const int NextSessionIncement = 2;

        /// <summary>
        /// Checks the gates in order and logs the first that fails. Example:
        /// UpdateNextSessionNumber at launch 5 stores 7, so launches 5 and 6 fail the last gate and
        /// launch 7 passes.
        /// </summary>
        private static bool IsNeedToShow
        {
            get
            {
                var sessionCount = UserConfig.GetLaunchCount();
                
                if (sessionCount < 2)
                {
                DevConsole.Log("===>>> Rate canceled. Min launch count: {0}/{1}", sessionCount, MinLaunchCount);
                return false;
                }

                // Truncated to an int before comparing with MinSessionTime.
                var sessionTime = (int) Singleton<TimeCounter>.instance.PlayTimeSession();
                
                if (sessionTime < MinSessionTime)
                {
                DevConsole.Log("===>>> Rate canceled. sessionTime: {0}/{1}", sessionTime, MinSessionTime);
                return false;
                }

                var nextSessionNumber = UserConfig.RestoreRateNextSessinoNumber();
                
                if (sessionCount < nextSessionNumber)
                {
                DevConsole.Log("===>>> Rate canceled. nextSessionNumber: {0}/{1}", nextSessionNumber, UserConfig.RestoreRateNextSessinoNumber());
                return false;
                }

                return true;
            }
        }

        public static void TryToShowRateMe(Action onClose = null)
        {
            var rated = UserConfig.RestoreRateState();
            // For a player who already rated, && skips IsNeedToShow, so no gate is checked or
            // logged.
            if (!rated && IsNeedToShow)
            {
                ShowRate(onClose);
            }
            else
            {
                Actions.Exec(onClose);
            }
        }

        /// <summary>
        /// onClose is handed to the popup as its closed callback.
        /// </summary>
        public static void ShowRate(Action onClose)
        {
            Action onYes = onClose;
            PopupManager.Open<RateGP>(closed: onYes);
        }

        /// <summary>
        /// Moves the next eligible launch NextSessionIncement launches past the current one.
        /// </summary>
        public static void UpdateNextSessionNumber()
        {
            int sessionCount = UserConfig.GetLaunchCount();
            UserConfig.SaveRateNextSessinoNumber(sessionCount + NextSessionIncement);
        }
    }
}
