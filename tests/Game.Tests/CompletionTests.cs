using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Popups.Common;
using Assets.Scripts.Gui.Screens;
using Assets.Scripts.Level;
using Assets.Scripts.MainMenu;
using Assets.Scripts.Tutorial.Common;
using TabTale.Plugins.PSDK;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// What the jobs at a level's end need beside LevelBuilder's level: the scene's fader and
    /// tutorial camera, the Awards popup's view, and the progress and balance the start sets up.
    /// Also the layouts, waypoint lookups and hint taps that the level's tests share.
    /// </summary>
    internal static class LevelJobs
    {
        /// <summary>Two pages side by side; a path runs across both (first_0..2 then second_0..2).</summary>
        public static Spline[] TwoPages(LevelBuilder level, string first = "waypoint1", string second = "waypoint2", int points = 3)
        {
            var left = level.Page("Paperpart1", Rect.MinMaxRect(-200, -100, -5, 100));
            var right = level.Page("Paperpart2", Rect.MinMaxRect(5, -100, 200, 100));
            var a = level.Spline(first, left, Enumerable.Range(0, points).Select(i => new Vector2(-190 + 180f * i / (points - 1), 0)).ToArray());
            var b = level.Spline(second, right, new Vector2(50, 0), new Vector2(100, 0), new Vector2(150, 0));
            LevelBuilder.Link(a.Waypoints.Last(), b.Waypoints.First());
            a.Next = b;
            return new[] { a, b };
        }

        /// <summary>Two pages side by side with a path on each that does not lead on to the other, so a hint has a next spline to point to.</summary>
        public static Spline[] PathsApart(LevelBuilder level)
        {
            var left = level.Page("Paperpart1", Rect.MinMaxRect(-200, -100, -5, 100));
            var right = level.Page("Paperpart2", Rect.MinMaxRect(5, -100, 200, 100));
            var a = level.Spline("waypoint1", left, new Vector2(-150, 0), new Vector2(-100, 0), new Vector2(-50, 0));
            var b = level.Spline("waypoint2", right, new Vector2(50, 0), new Vector2(100, 0), new Vector2(150, 0));
            a.Next = b;
            return new[] { a, b };
        }

        /// <summary>The level scene's fader and tutorial camera, the progress and balance the start loads; then the level starts.</summary>
        public static void Start(LevelBuilder level, Spline[] splines, bool recorded = true)
        {
            var fader = new GameObject("ModernUI");
            fader.SetActive(false);
            fader.AddComponent<ModernUI>().fadeRenderer = LevelBuilder.Child(fader, "Fade").AddComponent<MeshRenderer>();
            fader.SetActive(true);
            new GameObject("AdsManager").AddComponent<AdsManager>();
            new GameObject("TextMeshScallerManager").AddComponent<TextMeshScallerManager>();
            new GameObject("TutorialCamera").AddComponent<Camera>().gameObject.AddComponent<TutorialCamera>();
            var balance = (IDictionary)typeof(Balance).GetField("_levelBalance", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Balance.instance);
            if (balance.Count == 0)
                Balance.instance.Setup();
            NonScriptableSingleton<GameProgress>.instance.Setup();
            NonScriptableSingleton<GameProgress>.instance.SetCurrentLevel(LevelBuilder.World - 1, LevelBuilder.LevelNo - 1);
            level.Start(splines, recorded);
            // The gem counter's text (the screen's own view is not this area's).
            GameScreen.instance.GemCounter.countText = LevelBuilder.Child(GameScreen.instance.GemCounter.gameObject, "Count").AddComponent<TextMesh>();
            Views.Popup<Awards>(LevelBuilder.FillViews);
            PopupManager.Preload<Awards>();
            Engine.Step(30);
        }

        public static Level Current
        {
            get { return GameManager.instance.CurrentLevel; }
        }

        public static Vector3 At(float x, float z)
        {
            return new Vector3(x, 0, z);
        }

        /// <summary>The live level's waypoint of the name.</summary>
        public static Waypoint Wp(string name)
        {
            return Current.WaypointList.Find(w => w.name == name);
        }

        /// <summary>Whether the live level's waypoint of the (prefab's) waypoint's name shows its hint indicator.</summary>
        public static bool Lit(Waypoint prefabWaypoint)
        {
            var waypoint = Wp(prefabWaypoint.name);
            return waypoint.GetComponentsInChildren<ParticleSystem>().Any(p => p.gameObject != waypoint.gameObject && p.gameObject.activeSelf && p.name.Contains("Indicator") && !p.name.Contains("Disable"));
        }

        /// <summary>The game screen's handler of hint button 1 or 2 runs (as a tap on the button runs it), then a frame.</summary>
        public static void Hint(int number)
        {
            typeof(GameScreen).GetMethod("OnHint" + number, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GameScreen.instance, null);
            Engine.Step();
        }

        /// <summary>Drags the player from the level's start to the world point and lets it walk.</summary>
        public static void Walk(float x, float z = 0)
        {
            LevelBuilder.Drag(Player.instance.transform.position, At(x, z));
            Engine.Step(90);
        }

        public static LevelResult Result()
        {
            return UserConfig.RestoreLevelResult(LevelBuilder.World - 1, LevelBuilder.LevelNo - 1);
        }

        public static void End(LevelBuilder level)
        {
            PopupManager.CloseAll();
            Views.EndScene();
            level.Remove();
        }
    }

    /// <summary>
    /// The end of a level: completion with its score and stars, skip with no skips left, next level.
    /// (Restart, the main menu and skip from the pause are in HudTests; restart and next level from
    /// the awards in AwardsTests.)
    /// </summary>
    public class CompletionTests : WorldTest
    {
        readonly LevelBuilder _level;
        readonly List<GameState> _completeEvents = new List<GameState>();

        public CompletionTests()
        {
            _level = new LevelBuilder();
            GameManager.LevelCompleteEvent += _completeEvents.Add;
        }

        public override void Dispose()
        {
            GameManager.LevelCompleteEvent -= _completeEvents.Add;
            LevelJobs.End(_level);
            base.Dispose();
        }

        [Fact]
        public void PassingTheFinishCompletesTheLevelWithItsScoreAndStars()
        {
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));
            var counter = UnityEngine.Object.FindObjectOfType<ScoreCounter>();

            LevelJobs.Walk(195);

            Assert.Equal(new[] { GameState.Completed }, _completeEvents);
            var result = LevelJobs.Result();
            Assert.Equal(LevelState.Completed, result.levelState);
            // Data/BalanceDB's goals for the level against the time played and the one move made.
            var goal = Balance.instance.GetBalanceItem(LevelBuilder.Name);
            Assert.Equal((int)(400 * Mathf.Sqrt(goal.foldGoals)), counter.LevelResultFoldScore);
            Assert.True(counter.LevelResultTimeScore > 0);
            Assert.Equal(counter.LevelResultTotalScore, result.score);
            var awards = UnityEngine.Object.FindObjectOfType<Awards>();
            Assert.NotNull(awards);
            Assert.Equal(GameProgress.StarCount(result.score), (int)typeof(Awards).GetField("_stars", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(awards));
        }

        [Fact]
        public void SkipWithNoSkipsLeftOnlyShowsTheInfo()
        {
            var info = false;
            Views.Popup<Info>((popup, root) => { info = true; popup.Message = Views.Text(root); });
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));
            var progress = NonScriptableSingleton<GameProgress>.instance;
            foreach (var level in new[] { 0, 1 })
            {
                progress.SetCurrentLevel(0, level);
                progress.CompleteCurrentLevel(0, true);
            }
            progress.SetCurrentLevel(LevelBuilder.World - 1, LevelBuilder.LevelNo - 1);

            GameManager.instance.SkipLevel();
            Engine.Step();

            Assert.True(info);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Info>());
            Assert.Equal(LevelState.Closed, LevelJobs.Result().levelState);
        }

        /// <summary>A buyer of any store item gets no ad between levels.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NextLevelAsksForTheAdThenLoadsTheFollowingLevel(bool buyer)
        {
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));
            LevelJobs.Walk(195);
            UserConfig.SetAnyStorePurchase(buyer);

            GameManager.instance.OnNextLevel();
            Engine.Step(60);

            Assert.Equal(!buyer, PSDKMgr.RequestedAds.Any());
            Assert.Equal(LevelBuilder.LevelNo + 1, LocalConfig.LevelNo);
            Assert.Equal(new KeyValuePair<int, int>(LevelBuilder.World - 1, LevelBuilder.LevelNo), NonScriptableSingleton<GameProgress>.instance.CurrentLevelNum);
            Assert.Equal(SceneType.LEVEL, SceneLoader.sceneType);
            Assert.Equal(1, Engine.LoadedLevels.Last());
        }

        [Fact]
        public void NextLevelAfterAWorldsLastLevelGoesToTheMenu()
        {
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));
            NonScriptableSingleton<GameProgress>.instance.SetCurrentLevel(LevelBuilder.World - 1, 19);

            GameManager.instance.OnNextLevel();
            Engine.Step(60);

            Assert.Equal(SceneType.MENU, SceneLoader.sceneType);
            Assert.Equal(LevelBuilder.LevelNo, LocalConfig.LevelNo);
        }
    }
}
