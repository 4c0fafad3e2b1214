using GameAnalyticsSDK;

namespace Assets.Scripts.Common.Analytics.Events
{
    /// <summary>
    /// App-wide events, and the three custom dimensions that tag a player's rewarded-ads groups:
    /// 01 the rewarded popup group, 02 the forced rewarded group, 03 the award type.
    /// </summary>
    public static class General
    {
        /// <summary>
        /// A player still kept from rewarded popups is reported without popup. A player drawn
        /// into popups on the redraw after an update is reported as AdsEnabledAfterUpdate, apart
        /// from those who had popups from the first draw.
        /// </summary>
        public static void SetRewardedDimention(bool neverShowRewarded, bool afterUpdate)
        {
            string dimension;
            if (neverShowRewarded)
                dimension = EventNames.RawardedDimention.WithoutPopup;
            else if (afterUpdate)
                dimension = EventNames.RawardedDimention.AfterUpdate;
            else
                dimension = EventNames.RawardedDimention.WithPopup;

            GameAnalytics.SetCustomDimension01(dimension);
        }

        public static void SetForcedRewardedDimention(bool forced)
        {
            GameAnalytics.SetCustomDimension02(forced
                ? EventNames.RawardedForcedDimention.WithForcedAds
                : EventNames.RawardedForcedDimention.WithoutForcedAds);
        }

        public static void SetRewardedTypeDimention(bool alternate)
        {
            GameAnalytics.SetCustomDimension03(alternate
                ? EventNames.RawardedTypeDimention.AlternateAward
                : EventNames.RawardedTypeDimention.StandardAward);
        }

        /// <summary>
        /// The screen the app went to the background from, e.g. "Game" or "MainMenu".
        /// </summary>
        public static void AppClosed(string where)
        {
            DesignEvent.Create(EventNames.General.Group, EventNames.General.TypeCloseApp)
                .Add(where)
                .Send();
        }

        public static void RateClosedWithoutStar(bool dontShow)
        {
            RateResult(EventNames.General.ButtonClose,
                dontShow ? EventNames.General.ResultDontShowOn : EventNames.General.ResultDontShowOff);
        }

        /// <summary>
        /// A 1-4 star rate leads to the feedback popup, which is then closed without writing.
        /// </summary>
        public static void RateClosedAfter14Stars()
        {
            RateResult(EventNames.General.ButtonStar14, EventNames.General.ResultClose);
        }

        /// <summary>
        /// A 1-4 star rate leads to the feedback popup, from which the player writes an email.
        /// </summary>
        public static void RateFeedback()
        {
            RateResult(EventNames.General.ButtonStar14, EventNames.General.ResultFeedback);
        }

        private static void RateResult(string button, string result)
        {
            DesignEvent.Create(EventNames.General.Group, EventNames.General.TypeRatePopup)
                .Add(button, result)
                .Send();
        }
    }
}
