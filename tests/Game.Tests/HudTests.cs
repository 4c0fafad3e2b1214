/*
 * Drives the level HUD end to end. Each test registers the popup views it needs, builds and starts
 * a level through LevelJobs, then taps buttons or presses back. It then checks which popup is
 * found, which GameScreen buttons are active, and the game state. GameManager's state is read by
 * reflection, and each test's level is ended in Dispose before WorldTest cleans up.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Screens;
using Assets.Scripts.Level;
using Assets.Scripts.MainMenu;
using Eon.Gui;
using TabTale.Plugins.PSDK;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The level's HUD (GameScreen) and the popups it opens: hints and their prices, the gem
    /// counter's shop, pause with resume, restart, menu and skip, the gallery, the hint reminder.
    /// </summary>
    public class HudTests : WorldTest
    {
        readonly LevelBuilder _level;

        /// <summary>
        /// xUnit makes a new instance per test, so every test gets its own LevelBuilder and Dispose
        /// ends exactly that level.
        /// </summary>
        public HudTests()
        {
            _level = new LevelBuilder();
        }

        public override void Dispose()
        {
            LevelJobs.End(_level);
            base.Dispose();
        }

        static GameScreen Screen
        {
            get { return GameScreen.instance; }
        }

        /// <summary>The game's state, kept by GameManager.</summary>
        static GameState State
        {
            // The property is non-public, so it is fetched by reflection. If it is renamed,
            // GetProperty returns null and the GetValue call throws.
            get { return (GameState)typeof(GameManager).GetProperty("GameState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameManager.instance); }
        }

        /// <summary>The screen's button, wired to its handler as the scene wires it, is tapped.</summary>
        static void Press(Button button, string handler)
        {
            // The scene's wiring is rebuilt here, so a tap calls the named handler on the screen's
            // object on touch-up.
            button.action = new ActionSetup { target = Screen.gameObject, invokeMethod = handler, actionType = ActionType.TOUCH_UP };
            Views.Tap(button);
        }

        static bool Shown(Button button)
        {
            // activeSelf is the button's own flag, so a button hidden under an inactive parent
            // still counts as shown.
            return button.gameObject.activeSelf;
        }

        [Theory]
        [InlineData("hint1Button", "OnHint1")]
        [InlineData("hint2Button", "OnHint2")]
        public void HintButtons_ShowSellersPrices_WithoutGemsOpenTheShop_ClosingItResumes(string button, string handler)
        {
            Views.PurchaseView();
            var splines = LevelJobs.PathsApart(_level);
            LevelJobs.Start(_level, splines);
            // Gems are set to zero after the start, so neither hint can be paid for.
            UserConfig.SetGems(0);

            // RemoteConfigValues' gem prices of the two hints.
            Assert.Equal("1", Screen.hint1Price.text);
            Assert.Equal("3", Screen.hint2Price.text);

            // The button field named by the case is read by reflection, so one test body covers
            // both hints.
            Press((Button)typeof(GameScreen).GetField(button).GetValue(Screen), handler);

            Assert.NotNull(Views.Find<Purchase>());
            // No hint is given: nothing is charged, counted or lit.
            Assert.Equal(0, Seller.GetGems());
            Assert.Equal(0, LevelJobs.Current.Stats.HintUsed);
            Assert.False(LevelJobs.Lit(splines[1].Waypoints[0]));
            // The shop pauses the game and hides the pause button while it is open.
            Assert.Equal(GameState.Pause, State);
            Assert.False(Shown(Screen.pauseButton));

            // Back closes the shop, and the state, pause button and hint button must all come
            // back.
            Views.Back();

            Assert.Null(Views.Find<Purchase>());
            Assert.Equal(GameState.Game, State);
            Assert.True(Shown(Screen.pauseButton));
            Assert.True(Shown(Screen.hint2Button));
        }

        [Fact]
        public void GemCounterPlus_OpensTheShopAndPausesTheGame()
        {
            Views.PurchaseView();
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));
            // A plus button named "Add" is made under the gem counter and wired to the counter's
            // OnAddButton handler.
            var plus = Views.Button(Screen.GemCounter.transform, "Add", Screen.GemCounter.gameObject, "OnAddButton");

            Views.Tap(plus);

            Assert.NotNull(Views.Find<Purchase>());
            Assert.Equal(GameState.Pause, State);
            // The gem counter itself hides while the shop is open.
            Assert.False(Screen.GemCounter.gameObject.activeSelf);
        }

        [Fact]
        public void PauseButton_OpensPauseWithTheWorldLevelAndSkips_ResumeGoesOn()
        {
            Views.PauseView();
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));

            Press(Screen.pauseButton, "OnPause");

            var pause = Views.Find<Pause>();
            Assert.Equal(GameState.Pause, State);
            // World 1 gives key "world_name1". The title is that text, a space, the lowercased
            // "world" text and a full stop.
            Assert.Equal(Views.Locale("en", "world_name" + LevelBuilder.World) + " " + Views.Locale("en", "world").ToLower() + ".", pause.WorldName.text);
            // LevelNo is 6, so the expected line is the "pause_chapter" text followed by " 6.".
            Assert.Equal(Views.Locale("en", "pause_chapter") + " " + LevelBuilder.LevelNo + ".", pause.LevelName.text);
            // Two skips are available here; the skip test expects one left after using one.
            Assert.Equal("2", pause.SkipCount.text);
            Assert.False(Shown(Screen.pauseButton));

            Views.Tap(pause, "Resume");

            Assert.Null(Views.Find<Pause>());
            Assert.Equal(GameState.Game, State);
            Assert.True(Shown(Screen.pauseButton));
        }

        /// <summary>Restart loads the same level again; the way to the menu shows no ad.</summary>
        [Theory]
        [InlineData("Restart", SceneType.LEVEL)]
        [InlineData("ShowMenu", SceneType.MENU)]
        public void Pause_RestartAndMenu_LoadTheirSceneThroughTheLoader(string button, SceneType scene)
        {
            Views.PauseView();
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));
            Press(Screen.pauseButton, "OnPause");

            Views.Tap(Views.Find<Pause>(), button);
            // Sixty frames give the loader time to finish before the checks.
            Engine.Step(60);

            Assert.Null(Views.Find<Pause>());
            // Both buttons are expected to load scene index 1 exactly once. They differ only in
            // the scene type the loader was given.
            Assert.Equal(new[] { 1 }, Engine.LoadedLevels);
            Assert.Equal(scene, SceneLoader.sceneType);
            if (scene == SceneType.LEVEL)
                Assert.Equal(LevelBuilder.LevelNo, LocalConfig.LevelNo);
            else
                Assert.Empty(PSDKMgr.RequestedAds);
        }

        /// <summary>Skip uses up one of the skips and ends the level as skipped with score zero, not as completed.</summary>
        [Fact]
        public void Pause_Skip_EndsTheLevelAsSkippedWithScoreZero()
        {
            Views.PauseView();
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));
            Press(Screen.pauseButton, "OnPause");
            var completeEvents = new List<GameState>();
            // The handler is removed in finally because the event is static and would otherwise
            // reach later tests.
            GameManager.LevelCompleteEvent += completeEvents.Add;
            try
            {
                Views.Tap(Views.Find<Pause>(), "SkipLevel");
                Engine.Step();
            }
            finally
            {
                GameManager.LevelCompleteEvent -= completeEvents.Add;
            }

            Assert.Null(Views.Find<Pause>());
            // A skip must not raise the completion event at all.
            Assert.Empty(completeEvents);
            var result = LevelJobs.Result();
            Assert.Equal(LevelState.Skip, result.levelState);
            Assert.Equal(0, result.score);
            // The available skips drop from two to one.
            Assert.Equal(1, NonScriptableSingleton<GameProgress>.instance.GetAvaliableSkips());
            Assert.Equal(GameState.Skipped, State);
        }

        [Fact]
        public void Back_PausesTheGame_BackAgainResumes()
        {
            Views.PauseView();
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));

            // Back with no popup open opens Pause, and a second Back closes it.
            Views.Back();

            Assert.NotNull(Views.Find<Pause>());
            Assert.Equal(GameState.Pause, State);

            Views.Back();

            Assert.Null(Views.Find<Pause>());
            Assert.Equal(GameState.Game, State);
        }

        [Fact]
        public void GalleryButton_FadesThenOpensTheWorldsGalleryInGame_ClosingResumes()
        {
            Views.GalleryView();
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));

            Press(Screen.galleryButton, "OnGallery");

            Assert.Equal(GameState.Pause, State);
            Assert.False(Shown(Screen.galleryButton));
            // Right after the tap the game is paused but the gallery is not open yet. It appears
            // within 60 frames, after the fade.
            Assert.Null(Views.Find<Gallery>());
            Assert.True(Engine.StepUntil(() => Views.Find<Gallery>() != null, 60));
            // Unlike the pause title, the gallery title keeps the "world" text's case and has no
            // full stop.
            Assert.Equal(Views.Locale("en", "world_name" + LevelBuilder.World) + " " + Views.Locale("en", "world"), Views.Find<Gallery>().Title.text);

            Views.Back();

            // Closing also takes frames before the state returns to Game.
            Assert.True(Engine.StepUntil(() => State == GameState.Game, 60));
            Assert.Null(Views.Find<Gallery>());
            Assert.True(Shown(Screen.galleryButton));
        }

        [Fact]
        public void AnIdlePlayer_GetsTheHintButtonsFlashing_AHintTapBreaksIt()
        {
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));
            var hint1 = Screen.hint1Button.GetComponent<Animator>();
            var hint2 = Screen.hint2Button.GetComponent<Animator>();
            LevelJobs.Walk(75);

            Assert.False(hint1.GetBool("flashing"));

            // 1860 frames with no input are expected to set both hint buttons flashing.
            Engine.Step(60 * 31);

            Assert.True(hint1.GetBool("flashing"));
            Assert.True(hint2.GetBool("flashing"));
            Assert.False(hint1.GetBool("restart"));

            Press(Screen.hint1Button, "OnHint1");

            // A hint tap sets "restart" on both animators, not just the tapped one.
            Assert.True(hint1.GetBool("restart"));
            Assert.True(hint2.GetBool("restart"));
        }
    }
}
