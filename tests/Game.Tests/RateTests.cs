/*
 * Tests the rate prompt: RateManager.TryToShowRateMe opens RateGP only when the launch count, the
 * seconds played and the saved rate state allow it. The buttons wired in the constructor lead to
 * the store page, to the Feedback popup and its mail, or to a postponed prompt. Each test sets its
 * conditions through UserConfig and Played, taps buttons by name, then checks saved state, opened
 * URLs, sent mails and analytics events.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Popups.Common;
using Eon;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 9: the rate prompt, its conditions, and its high and low answers (store page, feedback mail).</summary>
    public class RateTests : WorldTest
    {
        public RateTests()
        {
            new GameObject("Gui").AddComponent<TextMeshScallerManager>();
            new GameObject("TimeCounter").AddComponent<TimeCounter>();
            LocaleManager.SetLocale(AppLang.en);
            // Each button is bound by a string to a handler on the popup, so a tap on "High",
            // "Low" or "Close" calls RateHigh, RateLow or CloseWithoutRate. The compiler does not
            // catch a renamed handler.
            Views.Popup<RateGP>((popup, root) =>
            {
                popup.Title = Views.Text(root, "Title");
                popup.MainText = Views.Text(root, "Main");
                popup.TopText = Views.Text(root, "Top");
                popup.BottomText = Views.Text(root, "Bottom");
                popup.DoNotShowText = Views.Text(root, "DoNotShow");
                popup.HighRateButtonText = Views.Text(root, "HighText");
                popup.CheckButton = Views.Button(root, "Check", popup.gameObject, "ToggleDontShow");
                Views.Button(root, "High", popup.gameObject, "RateHigh");
                Views.Button(root, "Low", popup.gameObject, "RateLow");
                Views.Button(root, "Close", popup.gameObject, "CloseWithoutRate");
            });
            Views.Popup<Feedback>((popup, root) =>
            {
                popup.Title = Views.Text(root, "Title");
                popup.MainText = Views.Text(root, "Main");
                popup.EmailButtonText = Views.Text(root, "EmailText");
                popup.NotNowButtonText = Views.Text(root, "NotNowText");
                Views.Button(root, "Email", popup.gameObject, "Email");
                Views.Button(root, "NotNow", popup.gameObject, "CloseWithoutEmail");
            });
        }

        public override void Dispose()
        {
            PopupManager.CloseAll();
            Engine.Step();
            base.Dispose();
        }

        /// <summary>The launch number and the seconds played in this session.</summary>
        private static void Played(int launch, int seconds)
        {
            UserConfig.SetLaunchCount(launch);
            // At 60 steps a second, seconds * 60 steps give the session time that the 40-second
            // condition reads.
            Engine.Step(seconds * 60);
        }

        [Fact]
        public void AHighRateOpensTheStorePageAndStopsThePrompt()
        {
            Played(2, 40);

            RateManager.TryToShowRateMe();
            var popup = Object.FindObjectOfType<RateGP>();
            Assert.Equal("Rate the game", popup.Title.text);
            Views.Tap(popup, "High");

            // The high answer closes the prompt, opens one store URL and saves the rated state, so
            // the second TryToShowRateMe opens nothing.
            Assert.False(PopupManager.IsAnyPopupOpened);
            Assert.StartsWith("https://play.google.com/store/apps/details?id=", Assert.Single(Engine.OpenedUrls));
            Assert.True(UserConfig.RestoreRateState());
            RateManager.TryToShowRateMe();
            Assert.False(PopupManager.IsAnyPopupOpened);
        }

        [Fact]
        public void ALowRatePushesThePromptBackAndTheFeedbackMailIsSent()
        {
            Played(3, 40);
            RateManager.TryToShowRateMe();

            Views.Tap(Object.FindObjectOfType<RateGP>(), "Low");
            Views.Tap(Object.FindObjectOfType<Feedback>(), "Email");

            // A low answer leaves the rated state unset but moves the next prompt to launch 5, two
            // past launch 3, and the Email tap sends a single mail and one design event.
            Assert.Equal(5, UserConfig.RestoreRateNextSessinoNumber());
            Assert.False(UserConfig.RestoreRateState());
            Assert.Equal("support@mail.example", Assert.Single(UM_ShareUtility.SentMails).recipients);
            Assert.Equal("General:RatePopup:1-4 stars:Feedback", Assert.Single(GameAnalytics.DesignEvents).eventName);
            Assert.False(PopupManager.IsAnyPopupOpened);
        }

        /// <summary>
        /// The rows give the conditions. Launch 1 never shows. Launch 2 needs at least 40 seconds
        /// (39 is refused) and no saved rated state. With a next session number of 4, launch 3 is
        /// refused and launch 4 shows.
        /// </summary>
        [Theory]
        [InlineData(1, 40, false, 0, false)]
        [InlineData(2, 39, false, 0, false)]
        [InlineData(2, 40, true, 0, false)]
        [InlineData(3, 40, false, 4, false)]
        [InlineData(4, 40, false, 4, true)]
        public void ThePromptShowsOnlyWhenItsConditionsHold(int launch, int seconds, bool rated, int nextSession, bool shown)
        {
            UserConfig.SaveRateState(rated);
            UserConfig.SaveRateNextSessinoNumber(nextSession);
            Played(launch, seconds);
            var closed = new List<bool>();

            // The callback runs once when the prompt is refused and not while it stays open, which
            // closed.Count checks.
            RateManager.TryToShowRateMe(() => closed.Add(true));

            Assert.Equal(shown, PopupManager.IsAnyPopupOpened);
            Assert.Equal(shown ? 0 : 1, closed.Count);
        }

        [Theory]
        [InlineData(false, "Close:DontShow_Unset")]
        [InlineData(true, "Close:DontShow_Set")]
        public void ClosingWithoutRatingPushesThePromptBackAndKeepsTheTick(bool tick, string result)
        {
            Played(2, 40);
            RateManager.TryToShowRateMe();
            var popup = Object.FindObjectOfType<RateGP>();

            // Check toggles the do-not-show tick. Closing saves the tick as the rate state, moves
            // the next prompt to launch 4 (two past launch 2), and names the tick's state in the
            // event.
            if (tick)
                Views.Tap(popup, "Check");
            Views.Tap(popup, "Close");

            Assert.Equal(4, UserConfig.RestoreRateNextSessinoNumber());
            Assert.Equal(tick, UserConfig.RestoreRateState());
            Assert.Equal("General:RatePopup:" + result, Assert.Single(GameAnalytics.DesignEvents).eventName);
        }
    }
}
