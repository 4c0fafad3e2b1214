using System.Linq;
using System.Reflection;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Gui.Screens;
using Assets.Scripts.Level;
using Assets.Scripts.Tutorial.Common;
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
            bubbleGo.AddComponent<BoxCollider>();
            var bubble = bubbleGo.AddComponent<TutorialBubble>();
            foreach (var field in typeof(TutorialBubble).GetFields().Where(f => f.FieldType == typeof(Transform)))
                field.SetValue(bubble, LevelBuilder.Child(bubbleGo, field.Name).transform);
            bubble.Text = LevelBuilder.Child(bubbleGo, "Text").AddComponent<TextMesh>();
            bubble.Text.gameObject.AddComponent<MeshRenderer>();
            bubble.BubbleRenderrers = new Renderer[0];
            foreach (var fade in new[] { "FadeTutorial_1_2", "FadeTutorial_1_3" })
                Prefab(fade).AddComponent<Animator>();
        }

        static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            Engine.RegisterPrefab("Tutorials/Objects/" + name, go);
            return go;
        }

        /// <summary>Starts the level, then sets up and starts the tutorial of world 1's level as that level would.</summary>
        void Start(int levelNo, Spline[] splines, int starts = 1)
        {
            Prefabs();
            LevelJobs.Start(_level, splines);
            Engine.Step(60);
            // The scene's GUI camera, by which its buttons (unanchored here) are placed.
            foreach (var button in Object.FindObjectsOfType<Eon.Gui.Button>())
                button.anchor = new Eon.Gui.AnchorSetup();
            var gui = new GameObject("GuiCamera");
            gui.AddComponent<Camera>();
            gui.AddComponent<GuiCameraHolder>();
            LocalConfig.LevelNo = levelNo;
            TutorialManager.instance.Setup(LevelJobs.Current.WaypointList, LevelJobs.Current.InteractiveItemList);
            Engine.Step();
            for (int i = 0; i < starts; i++)
                TutorialManager.instance.StartTutorial();
        }

        static string Bubble()
        {
            var bubble = TutorialManager.instance.OpenedBubbles().SingleOrDefault();
            return bubble == null ? null : bubble.Text.text;
        }

        static void Hint1()
        {
            typeof(GameScreen).GetMethod("OnHint1", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GameScreen.instance, null);
            Engine.Step();
        }

        [Fact]
        public void TheSolutionStepBlocksInputGrantsAFreeHintAndStoresItsCompletionOnTheHintedPath()
        {
            // The puzzle step of the level was done before.
            UserConfig.SaveTutorialComplete("3_1", true);
            Prefabs();
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level, "waypoint5_b", "waypoint6"));
            var gems = Seller.GetGems();

            LevelJobs.Walk(-100);
            System.Console.WriteLine("DBG " + Player.instance.transform.position.x + " near " + Player.instance.NearWaypoint() + " steps " + TutorialManager.instance.GetComponentsInChildren<Tutorial>().Length + " " + string.Join(",", TutorialManager.instance.GetComponentsInChildren<Tutorial>().Select(t => t.name)));

            Assert.Equal(LocaleManager.GetText("rainbow_tutorial2"), Bubble());
            Assert.False(InputManager.instance.IsActive);
            GameManager.instance.OnPause();
            Assert.True(TutorialManager.instance.TutorialBlockPause);
            Engine.Step(120);
            Assert.True(InputManager.instance.IsActive);

            Hint1();
            Engine.Step(5);

            Assert.Equal(gems, Seller.GetGems());
            Assert.False(TutorialManager.instance.TutorialBlockPause);
            Assert.Equal(LocaleManager.GetText("tSolution_2"), Bubble());
            Assert.False(UserConfig.RestoreTutorialComplete("3_2"));

            LevelJobs.Walk(100);

            Assert.True(UserConfig.RestoreTutorialComplete("3_2"));
            Assert.Null(Bubble());
        }
    }
}
