using System.Linq;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Screens;
using Assets.Scripts.Level;
using Assets.Scripts.Tutorial.Common;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tutorials on LevelBuilder's level: TutorialManager.Setup is called again with the level number
    /// of the tutorial (as a level of that number sets it up), and the steps react to the player.
    /// </summary>
    public class TutorialTests : WorldTest
    {
        readonly LevelBuilder _level;

        public TutorialTests()
        {
            _level = new LevelBuilder();
        }

        public override void Dispose()
        {
            LevelJobs.End(_level);
            base.Dispose();
        }

        /// <summary>The hand (its animated child first), the bubble with its text, corners and bones, and the fades.</summary>
        static void Prefabs()
        {
            var hand = Prefab("TutorialHand");
            LevelBuilder.Child(hand, "Hand").AddComponent<Animator>();
            var bubbleGo = Prefab("TutorBubble");
            bubbleGo.layer = LayerMask.NameToLayer("Tutorial");
            bubbleGo.AddComponent<BoxCollider>();
            var bubble = bubbleGo.AddComponent<TutorialBubble>();
            foreach (var field in typeof(TutorialBubble).GetFields().Where(f => f.FieldType == typeof(Transform)))
                field.SetValue(bubble, LevelBuilder.Child(bubbleGo, field.Name).transform);
            bubble.Text = LevelBuilder.Child(bubbleGo, "Text").AddComponent<TextMesh>();
            bubble.Text.gameObject.AddComponent<MeshRenderer>();
            bubble.BubbleRenderrers = new Renderer[0];
            foreach (var fade in new[] { "FadeTutorial_1_2", "FadeTutorial_1_3", "FadeTutorial_1_4" })
                Prefab(fade).AddComponent<Animator>();
        }

        static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            Engine.RegisterPrefab("Tutorials/Objects/" + name, go);
            return go;
        }

        /// <summary>Starts the level, then sets up and starts the tutorial of the world's level as that level would.</summary>
        void Start(int levelNo, Spline[] splines, int starts = 1, int world = 1)
        {
            Prefabs();
            LevelJobs.Start(_level, splines);
            Engine.Step(60);
            // The scene's GUI camera, by which its buttons are placed.
            var gui = new GameObject("GuiCamera");
            gui.AddComponent<Camera>();
            gui.AddComponent<GuiCameraHolder>();
            LocalConfig.WorldNo = world;
            LocalConfig.LevelNo = levelNo;
            TutorialManager.instance.Setup(LevelJobs.Current.WaypointList, LevelJobs.Current.InteractiveItemList);
            Engine.Step();
            for (int i = 0; i < starts; i++)
                TutorialManager.instance.StartTutorial();
        }

        /// <summary>The fold that a drag of the right page over the left makes: an item move the steps see.</summary>
        void FoldTheRightPageOverTheLeft()
        {
            _level.Fold((Segment)_level.Level.InteractiveItemList[1], MoveDirection.HORIZONTAL, MoveOrientation.NEGATIVE, Rect.MinMaxRect(-200, -100, -5, 100));
        }

        static string Bubble()
        {
            var bubble = TutorialManager.instance.OpenedBubbles().SingleOrDefault();
            return bubble == null ? null : bubble.Text.text;
        }

        [Fact]
        public void TheSolutionStepBlocksInputGrantsAFreeHintAndStoresItsCompletionOnTheHintedPath()
        {
            // The puzzle step of the level was done before.
            UserConfig.SaveTutorialComplete("3_1", true);
            Views.Popup<Pause>();
            var splines = LevelJobs.TwoPages(_level, "waypoint5_b", "waypoint6");
            // The finish lies on a path apart, which the hint points to.
            var apart = _level.Spline("waypoint7", _level.Level.InteractiveItemList[1], new Vector2(50, 80), new Vector2(150, 80));
            splines[1].Next = apart;
            Start(3, new[] { splines[0], splines[1], apart });
            var gems = Seller.GetGems();

            LevelJobs.Walk(-60);

            Assert.Equal(LocaleManager.GetText("rainbow_tutorial2"), Bubble());
            Assert.False(InputManager.instance.IsActive);
            GameManager.instance.OnPause();
            Assert.Null(Object.FindObjectOfType<Pause>());
            Engine.Step(120);
            Assert.True(InputManager.instance.IsActive);

            LevelJobs.Hint(1);
            Engine.Step(5);

            Assert.Equal(gems, Seller.GetGems());
            Assert.False(TutorialManager.instance.TutorialBlockPause);
            Assert.Equal(LocaleManager.GetText("tSolution_2"), Bubble());
            Assert.False(UserConfig.RestoreTutorialComplete("3_2"));

            LevelJobs.Walk(100);

            Assert.True(UserConfig.RestoreTutorialComplete("3_2"));
            Assert.Null(Bubble());
        }

        [Fact]
        public void ThePuzzleStepStopsThePlayerOnThePuzzleShowsItsBubbleAndStoresTheKeyTheManagerReads()
        {
            // The level's solution step was done before.
            UserConfig.SaveTutorialComplete("3_2", true);
            Start(3, LevelJobs.TwoPages(_level, "waypoint3", points: 12));

            LevelJobs.Walk(-30);

            Assert.Equal(LocaleManager.GetText("rainbow_tutorial1"), Bubble());
            Assert.Equal(LevelJobs.Wp("waypoint3_2").transform.position.x, Player.instance.transform.position.x, 0);

            LevelJobs.Walk(-30);

            Assert.Null(Bubble());
            Assert.True(UserConfig.NeedToShowPuzzleCollectInfo);
            Assert.True(UserConfig.RestoreTutorialComplete("3_1"));
        }

        /// <summary>Five still seconds on a star's path of levels 3-5 show the star hint, however often the tutorial is started.</summary>
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void StandingStillOnAStarsPathShowsTheStarHintAfterFiveSeconds(int starts)
        {
            UserConfig.SaveTutorialComplete("4_1", true);
            Start(4, LevelJobs.TwoPages(_level, "waypoint2", "waypoint3", points: 13), starts);

            LevelJobs.Walk(-10);
            Assert.Equal("waypoint2_12", Player.instance.NearWaypoint().name);
            Engine.Step(60 * 3);

            Assert.Null(Bubble());
            Engine.Step(60 * 3);
            Assert.Equal(LocaleManager.GetText("tStarCollector_1"), Bubble());
        }

        [Fact]
        public void ATappedStarHintShowsAgainAfterAMove()
        {
            UserConfig.SaveTutorialComplete("4_1", true);
            var splines = LevelJobs.TwoPages(_level, "waypoint2", "waypoint3", points: 13);
            FoldTheRightPageOverTheLeft();
            Start(4, splines);
            LevelJobs.Walk(-10);
            Engine.Step(60 * 6);
            var bubble = TutorialManager.instance.OpenedBubbles().Single();

            LevelBuilder.Tap(bubble.transform.position);
            Assert.Null(Bubble());
            LevelBuilder.Drag(LevelJobs.At(150, 50), LevelJobs.At(-150, 50));
            Engine.Step(60 * 6);

            Assert.Equal(LocaleManager.GetText("tStarCollector_1"), Bubble());
        }

        [Fact]
        public void TheDeadEndHintIsNeitherShownNorReportedWhileTheSheetsLieAsAtTheStart()
        {
            UserConfig.SaveTutorialComplete("4_1", true);
            Start(4, LevelJobs.TwoPages(_level, "waypoint8", points: 2));

            LevelJobs.Walk(-10);

            Assert.Equal("waypoint8_1", Player.instance.NearWaypoint().name);
            Assert.Null(Bubble());
            Assert.DoesNotContain(GameAnalytics.DesignEvents, e => e.eventName == "Gameplay:Tutorial:Started:04:2");
        }

        [Fact]
        public void ReachingTheEndBeforePressingTheHintEndsThePortalStepAndItsFade()
        {
            Start(4, LevelJobs.TwoPages(_level));
            Engine.Step(120);
            Assert.True(TutorialManager.instance.TutorialBlockPause);

            LevelJobs.Walk(100);

            Assert.True(UserConfig.RestoreTutorialComplete("4_1"));
            Assert.False(TutorialManager.instance.TutorialBlockPause);
            Assert.Equal(Seller.GetGems().ToString(), GameScreen.instance.GemCounter.countText.text);
        }

        [Fact]
        public void TheInkMessageStaysWhenTheFirstMoveClosesTheFirstMessage()
        {
            var splines = LevelJobs.TwoPages(_level, "waypoint21-22", "waypoint23", 5);
            FoldTheRightPageOverTheLeft();
            Start(15, splines, world: 3);
            Assert.Equal(LocaleManager.GetText("tInk_1"), Bubble());

            LevelJobs.Walk(-10);
            Assert.Equal(LocaleManager.GetText("tInk_2"), Bubble());
            LevelBuilder.Drag(LevelJobs.At(150, 50), LevelJobs.At(-150, 50));
            Engine.Step(30);

            Assert.Equal(1, LevelJobs.Current.InteractiveItemList[1].CurrentState);
            Assert.Equal(LocaleManager.GetText("tInk_2"), Bubble());
        }

        [Fact]
        public void TheFirstTouchClosesTheStarCollectorsFade()
        {
            Start(2, LevelJobs.TwoPages(_level));

            LevelBuilder.Tap(LevelJobs.At(100, 50));

            // CompletePart puts the tutorial camera back under the fade's depth.
            Assert.Equal(1, Object.FindObjectsOfType<Camera>().Single(c => c.name == "TutorialCamera").depth);
        }
    }
}
