using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Popups.Common;
using Assets.Scripts.MainMenu;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class PopupTests : WorldTest
    {
        public PopupTests()
        {
            new GameObject("Gui").AddComponent<TextMeshScallerManager>();
            // English is set so that the texts popups show can be compared with Views.En lookups.
            LocaleManager.SetLocale(AppLang.en);
            GameProgress.instance.Setup();
            SoundManager.Init();
        }

        public override void Dispose()
        {
            // Closing before the scene ends leaves no popup on PopupManager's stack for the next
            // test.
            PopupManager.CloseAll();
            Views.EndScene();
            base.Dispose();
        }

        private static bool Shown(Popup popup)
        {
            // The PopupRoot child's activeSelf is the visible state, because a covered popup keeps
            // its own GameObject active.
            return popup.transform.Find("PopupRoot").gameObject.activeSelf;
        }

        private static Settings OpenSettings()
        {
            // Views.SettingsPopups registers the prefabs before PopupManager.Open loads Settings;
            // the Reset and Restore tests then find Confirm and Info without any further
            // registration.
            Views.SettingsPopups();
            return PopupManager.Open<Settings>();
        }

        /// <summary>
        /// Taps the popup's Sound or Music button: the stored switch flips (Sound also drives
        /// SoundManager); a second tap flips it back.
        /// </summary>
        private static void AssertTogglesAndBack(Popup popup, string button)
        {
            // The Sound button reads UserConfig.IsSoundEnabled and any other name reads
            // IsMusicEnabled; the cast gives the conditional one delegate type for the two method
            // groups.
            Func<bool> stored = button == "Sound" ? (Func<bool>)UserConfig.IsSoundEnabled : UserConfig.IsMusicEnabled;
            // The starting value is read rather than assumed, so the checks hold whatever
            // UserConfig starts with.
            var before = stored();

            Views.Tap(popup, button);

            Assert.Equal(!before, stored());
            if (button == "Sound")
                Assert.Equal(!before, SoundManager.CanPlaySounds);

            // The second tap has to restore the first value, which shows the button flips the
            // switch rather than setting it.
            Views.Tap(popup, button);

            Assert.Equal(before, stored());
        }

        [Fact]
        public void Open_DisablesThePopupBeneath_Close_EnablesItAndCallsBackOffTheStack()
        {
            // Both prefabs are registered before either popup is opened.
            Views.InfoView();
            Views.Popup<Credits>();
            var stackAtCallback = new List<bool>();
            // The callback records whether any popup is still open when it runs, which shows
            // whether Info was taken off the stack before its callback fired.
            var info = PopupManager.Open<Info>(new Dictionary<string, object> { { Info.MessageLocaleKeyArgument, "internet_title" } },
                () => stackAtCallback.Add(PopupManager.IsAnyPopupOpened));
            var credits = PopupManager.Open<Credits>();

            // Opening Credits hides Info's root, but Info itself is not destroyed.
            Assert.False(Shown(info));
            Assert.True(Shown(credits));

            // Back closes only the topmost popup.
            Views.Back();

            // Assert.False on a UnityEngine.Object uses its bool conversion, which turns false
            // once the object is destroyed.
            Assert.False(credits);
            Assert.True(Shown(info));
            // Closing Credits must not run Info's callback.
            Assert.Empty(stackAtCallback);

            Views.Tap(info, "Ok");

            // The single false means the callback ran once, after the stack was already empty.
            Assert.Equal(new[] { false }, stackAtCallback);
            Assert.False(info);
            Assert.False(PopupManager.IsAnyPopupOpened);
        }

        [Fact]
        public void CloseAll_ClosesEveryPopupAndRunsEachCallback()
        {
            Views.InfoView();
            Views.Popup<Credits>();
            var closed = new List<string>();
            PopupManager.Open<Info>(new Dictionary<string, object> { { Info.MessageLocaleKeyArgument, "internet_title" } }, () => closed.Add("Info"));
            // A null argument dictionary is accepted.
            PopupManager.Open<Credits>(null, () => closed.Add("Credits"));

            PopupManager.CloseAll();
            // One frame passes so the destroyed popups are gone before FindObjectsOfType looks for
            // them.
            Engine.Step();

            // Assert.Equal checks order: the callbacks run from the bottom popup to the top, in
            // the order the popups were opened.
            Assert.Equal(new[] { "Info", "Credits" }, closed);
            Assert.False(PopupManager.IsAnyPopupOpened);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Popup>());
        }

        [Fact]
        public void Open_ReusesThePreloadedInstanceOnce_ASecondOpenLoadsItsOwn()
        {
            Views.Popup<Credits>();
            // Preloading happens before the prefab at the Credits path is replaced, so the
            // preloaded copy comes from the first prefab.
            PopupManager.Preload<Credits>();
            var other = new GameObject("Other");
            Views.Child(other.transform, "PopupRoot");
            other.AddComponent<Credits>();
            // Instance names now tell the sources apart: "Credits(Clone)" is the preloaded copy
            // and "Other(Clone)" is a fresh load.
            Engine.RegisterPrefab("Prefabs/Popups/Credits", other);

            // The preloaded instance is not among the active objects until it is opened.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Credits>());

            var credits = PopupManager.Open<Credits>();

            Assert.Equal("Credits(Clone)", credits.name);

            var nested = PopupManager.Open<Credits>();

            // The preloaded instance serves only one Open; the second Open loads the replaced
            // prefab.
            Assert.Equal("Other(Clone)", nested.name);

            Views.Back();

            // Back closes the nested copy and shows the first again, which keeps the stack
            // non-empty.
            Assert.False(nested);
            Assert.True(Shown(credits));
            Assert.True(PopupManager.IsAnyPopupOpened);
        }

        [Fact]
        public void Open_RefusesAPrefabWithoutPopup()
        {
            // The prefab has a PopupRoot but no Credits component, so Open returns null and pushes
            // nothing onto the stack.
            var prefab = new GameObject("Credits");
            Views.Child(prefab.transform, "PopupRoot");
            Engine.RegisterPrefab("Prefabs/Popups/Credits", prefab);

            Assert.Null(PopupManager.Open<Credits>());
            Assert.False(PopupManager.IsAnyPopupOpened);
        }

        [Fact]
        public void Confirm_Ok_AnswersTrueWithTheOptionAfterItsDelay()
        {
            Views.ConfirmView<Confirm>();
            var answers = new List<(bool, bool, bool)>();
            Action<bool, bool, bool> callback = (ok, option, back) => answers.Add((ok, option, back));
            // Giving an option title key makes Confirm show its option line.
            var confirm = PopupManager.Open<Confirm>(new Dictionary<string, object>
            {
                { Confirm.MessageLocaleKeyArgument, "reset_title" },
                { Confirm.OptionTitleLocaleKeyArgument, LocaleManager.NeverShow },
                { Confirm.CallbackArgument, callback }
            });
            Assert.Equal(Views.En("reset_title"), confirm.Message.text);
            Assert.Equal(Views.En(LocaleManager.NeverShow), confirm.OptionTitle.text);

            // Tapping Option before Ok makes the middle value of the answer true.
            Views.Tap(confirm, "Option");
            Views.Tap(confirm, "Ok");
            // Confirm delays its answer, so 25 frames are not enough.
            Engine.Step(25);

            Assert.Empty(answers);

            Engine.Step(10);

            // After 35 frames the answer arrives, which puts the delay between 25 and 35 frames.
            // The tuple is (ok, option, back).
            Assert.Equal(new[] { (true, true, false) }, answers);
            Assert.False(PopupManager.IsAnyPopupOpened);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Confirm_CancelAndBack_AnswerFalse(bool back)
        {
            Views.ConfirmView<Confirm>();
            var answers = new List<(bool, bool, bool)>();
            Action<bool, bool, bool> callback = (ok, option, byBack) => answers.Add((ok, option, byBack));
            var confirm = PopupManager.Open<Confirm>(new Dictionary<string, object>
            {
                { Confirm.MessageLocaleKeyArgument, "reset_title" },
                { Confirm.CallbackArgument, callback }
            });
            // Without an option title key the option line stays hidden.
            Assert.False(confirm.OptionTitle.gameObject.activeSelf);

            if (back)
                Views.Back();
            else
                Views.Tap(confirm, "Cancel");

            // Cancel and Back answer at once without stepping any frames; only the third value
            // tells which of the two closed the popup.
            Assert.Equal(new[] { (false, false, back) }, answers);
            Assert.False(PopupManager.IsAnyPopupOpened);
        }

        [Fact]
        public void Gift_ShowsTheCount()
        {
            Views.GiftView();

            // The count is passed as an int and shown as its decimal text.
            var gift = PopupManager.Open<Gift>(new Dictionary<string, object> { { Gift.CountArgument, 15 } });

            Assert.Equal("15", gift.Count.text);
            Assert.Equal(Views.En(LocaleManager.RewardedEarned), gift.Message.text);
        }

        [Theory]
        [InlineData("Sound")]
        [InlineData("Music")]
        public void Settings_Toggles_StoreTheSwitchAndDriveSoundManager(string button)
        {
            var settings = OpenSettings();

            AssertTogglesAndBack(settings, button);
        }

        [Fact]
        public void Settings_Reset_AsksThroughConfirmThenResetsProgress()
        {
            // Saves world 0, level 3 as completed with a score of 350, and the current level as
            // (0, 4). Setup then reloads progress from UserConfig, so the reset has something to
            // clear.
            UserConfig.SaveLevelResult(0, 3, new LevelResult { levelState = LevelState.Completed, score = 350 });
            UserConfig.SaveCurrentLevel(new KeyValuePair<int, int>(0, 4));
            GameProgress.instance.Setup();
            var settings = OpenSettings();

            // Reset only opens a Confirm; nothing is cleared until Ok is answered.
            Views.Tap(settings, "Reset");
            var confirm = Views.Find<Confirm>();
            Assert.Equal(Views.En("reset_title"), confirm.Message.text);
            Views.Tap(confirm, "Ok");
            // 35 frames cover Confirm's delayed answer, as in the Confirm Ok test.
            Engine.Step(35);

            Assert.Equal(LevelState.Closed, GameProgress.instance.GetWorldProgress(0)[3].levelState);
            Assert.Equal(0, UserConfig.RestoreLevelResult(0, 3).score);
            // After the reset the current level goes back to (0, 0).
            Assert.Equal(new KeyValuePair<int, int>(0, 0), UserConfig.RestoreCurrentLevel());
            Assert.Equal(Views.En("reset_success_info_title"), Views.Find<Info>().Message.text);
        }

        [Fact]
        public void Settings_Restore_WithoutInternetShowsTheInfo()
        {
            var settings = OpenSettings();

            // With internet reachability not set by this test, Restore skips the Confirm and goes
            // straight to the internet-error Info.
            Views.Tap(settings, "Restore");

            Assert.Null(Views.Find<Confirm>());
            Assert.Equal(Views.En(LocaleManager.InternetError), Views.Find<Info>().Message.text);
        }

        [Fact]
        public void Settings_Credits_OpensCredits_BackReturns()
        {
            var settings = OpenSettings();
            // Credits is registered separately, as Views.SettingsPopups does not register it.
            Views.Popup<Credits>();

            Views.Tap(settings, "Credits");

            Assert.NotNull(Views.Find<Credits>());
            // The opened Credits popup hides Settings beneath it.
            Assert.False(Shown(settings));

            Views.Back();

            Assert.True(Shown(settings));
        }

        [Fact]
        public void Settings_Achievements_ShowsTheServicesUI()
        {
            Engine.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
            UM_GameServiceManager.StandInSignIn();
            var settings = OpenSettings();

            Views.Tap(settings, "Achievement");

            Assert.Equal(new[] { "Achievements" }, UM_GameServiceManager.ShownUI);
        }

        [Fact]
        public void Language_SwitchesTheLocale_OpenSettingsTextsChange()
        {
            // Views.OtherLanguage gives a language other than English, so every switched text
            // differs from the English one.
            var other = Views.OtherLanguage();
            var settings = OpenSettings();
            Views.Popup<Language>((p, root) =>
            {
                p.Title = Views.Text(root, "Title");
                // The Language popup gets a single button, named after the other language and
                // wired to that language's handler.
                Views.Button(root, other.ToString(), p.gameObject, Views.LanguageHandler(other));
            });
            Assert.Equal(Views.En("settings_popup_header"), settings.HeaderTextMesh.text);

            Views.Tap(settings, "Language");
            var language = Views.Find<Language>();
            Assert.Equal(Views.En("settings_popup_lang"), language.Title.text);
            // The tap changes the locale while Settings is still open underneath.
            Views.Tap(language, other.ToString());

            Assert.Equal(other.ToString(), LocaleManager.CurLang);
            // Settings, already open, retranslates its texts on the switch.
            Assert.Equal(Views.Locale(other.ToString(), "settings_popup_header"), settings.HeaderTextMesh.text);
            Assert.Equal(Views.Locale(other.ToString(), "settings_popup_sound"), settings.SoundTextMesh.text);
            Assert.True(Shown(settings));
            // Picking a language closes the Language popup and shows Settings again.
            Assert.Null(Views.Find<Language>());
        }

        [Fact]
        public void Scoring_ShowsEachWorldsTwentyScores_AndPages()
        {
            // The two results land on different pages: world 0, level 2 with 350, and world 2,
            // level 19 with 420.
            UserConfig.SaveLevelResult(0, 2, new LevelResult { levelState = LevelState.Completed, score = 350 });
            UserConfig.SaveLevelResult(2, 19, new LevelResult { levelState = LevelState.Completed, score = 420 });
            GameProgress.instance.Setup();
            Views.Popup<Scoring>((p, root) =>
            {
                p.HeaderTextMesh = Views.Text(root, "Header");
                p.HeaderTextMesh.gameObject.AddComponent<MeshRenderer>();
                p.HeaderTextMesh.gameObject.AddComponent<TextMeshScaler>();
                var record = Views.Child(root, "Record");
                Views.Text(record, "Score");
                Views.Text(record, "Desc");
                p.SingleRecord = record.gameObject;
                // There are twenty slots, one per level of a world page; the record is built under
                // each position.
                p.RecordsPositions = Enumerable.Range(0, 20).Select(i => Views.Child(root, "Position" + i)).ToArray();
                Views.Button(root, "Next", p.gameObject, "OnNext");
                Views.Button(root, "Prev", p.gameObject, "OnPrev");
            });

            var scoring = PopupManager.Open<Scoring>();
            // score reads the Score text of the record placed as the first child of slot i.
            Func<int, string> score = i => scoring.RecordsPositions[i].GetChild(0).Find("Score").GetComponent<TextMesh>().text;

            // The first page is world 0, whose name key is "world_name1", one above the index.
            Assert.Equal(Views.En("world_name1") + " " + Views.En("world"), scoring.HeaderTextMesh.text);
            Assert.Equal("350", score(2));
            // Levels with no saved result show "---".
            Assert.Equal("---", score(0));
            Assert.Equal("---", score(19));
            // Slot 19 is labelled chapter 20, so the labels are one-based.
            Assert.Equal(Views.En("pause_chapter") + " 20", scoring.RecordsPositions[19].GetChild(0).Find("Desc").GetComponent<TextMesh>().text);

            // Prev from the first page wraps round to world 2, the page named by "world_name3".
            Views.Tap(scoring, "Prev");

            Assert.Equal(Views.En("world_name3") + " " + Views.En("world"), scoring.HeaderTextMesh.text);
            Assert.Equal("420", score(19));
            Assert.Equal("---", score(2));

            Views.Tap(scoring, "Next");

            // Next from there wraps back to world 0.
            Assert.Equal("350", score(2));
        }

        [Theory]
        [InlineData("Sound")]
        [InlineData("Music")]
        public void Pause_ShowsSkipsWorldAndLevel_TogglesSoundAndMusic(string button)
        {
            Views.PauseView();

            // World 1 and level 4 are zero-based; they are shown as "world_name2" and chapter 5.
            var pause = PopupManager.Open<Pause>(new Dictionary<string, object>
            {
                { Pause.WorldArgument, 1 }, { Pause.LevelArgument, 4 }, { Pause.SkipsArgument, GameProgress.instance.GetAvaliableSkips() }
            });

            // With fresh progress, the available skips are shown as 2.
            Assert.Equal("2", pause.SkipCount.text);
            // The world name in Pause is followed by the world word in lower case and a full stop.
            Assert.Equal(Views.En("world_name2") + " " + Views.En("world").ToLower() + ".", pause.WorldName.text);
            Assert.Equal(Views.En("pause_chapter") + " 5.", pause.LevelName.text);

            AssertTogglesAndBack(pause, button);
        }

        [Fact]
        public void Gallery_ShowsThePagesOfTheWorldAsked_AndPages()
        {
            var items = StoryContainer.GetPageToWorld(2);
            // Only the first page is marked as collected.
            items[0].Collected = true;
            var art = new GameObject("Art");
            // The art is looked up under Gallery/world2/ plus the page's name; the registered
            // object shows up cloned in PageHolder.
            Engine.RegisterPrefab("Gallery/world2/" + items[0].PageName, art);
            Views.GalleryView();

            // The page argument is one-based: page 1 shows the first item, as "1/" followed by the
            // item count.
            var gallery = PopupManager.Open<Gallery>(new Dictionary<string, object>
            {
                { Gallery.WorldArgument, 2 }, { Gallery.PageArgument, 1 }, { Gallery.InGameArgument, false }
            });

            Assert.Equal(Views.En("world_name2") + " " + Views.En("world"), gallery.Title.text);
            Assert.Equal("1/" + items.Count, gallery.PageNumber.text);
            Assert.Equal(Views.En("story_2_1_1"), gallery.StoryText.text);
            Assert.Equal("Art(Clone)", gallery.PageHolder.GetChild(0).name);
            Assert.False(gallery.Locked.activeSelf);
            // Showing a collected page marks it as Seen.
            Assert.True(items[0].Seen);

            Views.Tap(gallery, "Next");

            Assert.Equal("2/" + items.Count, gallery.PageNumber.text);
            // The uncollected second page shows Locked, an empty story and no art.
            Assert.True(gallery.Locked.activeSelf);
            Assert.Equal("", gallery.StoryText.text);
            Assert.Equal(0, gallery.PageHolder.childCount);

            Views.Tap(gallery, "Prev");
            // Two Prevs from page 2 go to page 1 and then wrap to the last page.
            Views.Tap(gallery, "Prev");

            Assert.Equal(items.Count + "/" + items.Count, gallery.PageNumber.text);
        }

        [Theory]
        [InlineData(3, "awards_title_excellent")]
        [InlineData(1, "awards_title_notbad")]
        public void Awards_CountsUpTheTotalShowsTheRank_ShareSharesOnline(int stars, string rank)
        {
            Engine.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
            Views.AwardsView();

            // As the level's start does (GameManager); it replaces an instance cached by an earlier level.
            PopupManager.Preload<Awards>();
            // The arguments use string keys. The time and fold scores add up to 200 + 300 = 500.
            var awards = PopupManager.Open<Awards>(new Dictionary<string, object>
            {
                { "Stars", stars }, { "TimeScore", 200 }, { "FoldScore", 300 }, { "FadeTime", 0.1f }
            });
            // As the level's end does, before the fade is over.
            awards.SetRainbow(new GameObject("Rainbow").AddComponent<ParticleSystem>());

            // StepUntil steps for up to 600 frames and returns true once the count-up reaches the
            // total title.
            Assert.True(Engine.StepUntil(() => awards.ScoresTitle.text == Views.En("awards_titleTotalScore"), 600));
            // The total is the sum 200 + 300.
            Assert.Equal("500", awards.TotalScoresValue.text);
            Assert.False(awards.ScoresValue.gameObject.activeSelf);
            // Three stars give the "excellent" rank and one star gives "notbad".
            Assert.Equal(Views.En(rank), awards.Rank.text);
            Assert.False(awards.RewardedButton.gameObject.activeSelf);

            Views.Tap(awards, "Share");

            // With the network reachable, Share posts exactly one media item, captioned with the
            // awards_fb_title text.
            Assert.Equal(Views.En("awards_fb_title"), Assert.Single(UM_ShareUtility.SharedMedia).caption);
        }
    }
}
