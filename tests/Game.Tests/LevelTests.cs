using System;
using System.IO;
using System.Linq;
using Assets.Scripts.Common.Config;
using GameAnalyticsSDK;
using Assets.Scripts.Level;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The jobs of a level, each on the smallest level it needs, started as the level scene starts it.
    /// </summary>
    public class LevelTests : WorldTest
    {
        readonly LevelBuilder _level;
        readonly StringWriter _log = new StringWriter();
        readonly TextWriter _err = Console.Error;

        public LevelTests()
        {
            _level = new LevelBuilder();
            Console.SetError(_log);
        }

        public override void Dispose()
        {
            // The level's objects are destroyed so that static events let go of them.
            Views.EndScene();
            Console.SetError(_err);
            _err.Write(_log.ToString());
            _level.Remove();
            base.Dispose();
        }

        /// <summary>Two pages side by side (left x -200..-5, right 5..200); a path runs across both.</summary>
        Spline[] TwoPages()
        {
            var left = _level.Page("Paperpart1", Rect.MinMaxRect(-200, -100, -5, 100));
            var right = _level.Page("Paperpart2", Rect.MinMaxRect(5, -100, 200, 100));
            var a = _level.Spline("waypoint1", left, new Vector2(-150, 0), new Vector2(-100, 0), new Vector2(-50, 0));
            var b = _level.Spline("waypoint2", right, new Vector2(50, 0), new Vector2(100, 0), new Vector2(150, 0));
            LevelBuilder.Link(a.Waypoints.Last(), b.Waypoints.First());
            a.Next = b;
            return new[] { a, b };
        }

        static Vector3 At(float x, float z)
        {
            return new Vector3(x, 0, z);
        }

        static Level Current
        {
            get { return GameManager.instance.CurrentLevel; }
        }

        static Waypoint Wp(string name)
        {
            return Current.WaypointList.Find(w => w.name == name);
        }

        /// <summary>Moves counted so far (the score counter starts at 1).</summary>
        static int Moves()
        {
            var counter = UnityEngine.Object.FindObjectOfType<ScoreCounter>();
            return (int)typeof(ScoreCounter).GetField("playerFoldCount", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(counter) - 1;
        }

        [Fact]
        public void LevelLoadsAndStarts()
        {
            var splines = TwoPages();
            _level.Start(splines[0].Waypoints[0], splines[1].Waypoints.Last());
            Engine.Step(10);

            Assert.Equal(LevelBuilder.Name + "(Clone)", Current.name);
            Assert.Equal(Wp("waypoint1_0").transform.position, Player.instance.transform.position);
            Assert.Equal(1, UserConfig.RestoreLaunchLevelCount(LevelBuilder.Name));
            Assert.Contains(GameAnalytics.ProgressionEvents, e => e.status == GAProgressionStatus.Start);
            Assert.True(Eon.TimeCounter.instance.GetTime(LevelBuilder.Name) > 0);
            Assert.DoesNotContain(Current.WaypointList, w => w.isBlocked);
        }

        [Fact]
        public void DragFromThePlayerWalksAlongThePathAcrossSplines()
        {
            var splines = TwoPages();
            _level.Start(splines[0].Waypoints[0], splines[1].Waypoints.Last());
            var passed = new System.Collections.Generic.List<string>();
            foreach (var wp in Current.WaypointList)
                wp.Passed_Event += w => passed.Add(w.name);

            LevelBuilder.Drag(At(-150, 0), At(125, 0));
            Engine.Step(60);

            Assert.Equal(125f, Player.instance.transform.position.x, 0);
            Assert.Equal(new[] { "waypoint1_1", "waypoint1_2", "waypoint2_0", "waypoint2_1" }, passed.Distinct());
            // GameManager.HandleSplineChange closed the way back.
            Assert.False(Current.GetSplineByName("waypoint1").IsEnabled);
        }

        [Fact]
        public void DraggingAPageFoldsItOnceAndCountsOneMove()
        {
            var splines = TwoPages();
            var right = (Segment)_level.Level.InteractiveItemList[1];
            _level.Fold(right, MoveDirection.HORIZONTAL, MoveOrientation.NEGATIVE, Rect.MinMaxRect(-200, -100, -5, 100));
            _level.Start(splines[0].Waypoints[0], splines[1].Waypoints.Last());

            LevelBuilder.Drag(At(150, 50), At(-150, 50));
            Engine.Step(30);

            Assert.Equal(1, Current.InteractiveItemList[1].CurrentState);
            Assert.Equal(1, Moves());
            // The folded page now lies over the left page's path.
            Assert.True(Wp("waypoint1_1").isBlocked);
        }

        [Fact]
        public void PlayerUnderAFoldingPageIsSquashedNoFurtherThanFully()
        {
            var splines = TwoPages();
            var right = (Segment)_level.Level.InteractiveItemList[1];
            _level.Fold(right, MoveDirection.HORIZONTAL, MoveOrientation.NEGATIVE, Rect.MinMaxRect(-200, -100, -5, 100));
            _level.Start(splines[0].Waypoints[0], splines[1].Waypoints.Last());

            LevelBuilder.Drag(At(150, 50), At(-150, 50));
            Engine.Step(30);

            Assert.True(FlattenController.instance.Flatten);
            // The squash is capped at 1 however near the fold's origin the player stands.
            var squash = (float)typeof(FlattenController).GetField("_progressFlatten", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(FlattenController.instance);
            Assert.Equal(1f, squash);
        }

        [Fact]
        public void ALevelThatIsGoneNoLongerHandlesHintTeleports()
        {
            var splines = TwoPages();
            var handlers = typeof(Teleport).GetField("HintTeleportCreateEvent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            int before = ((Delegate)handlers.GetValue(null)).GetInvocationList().Length;
            _level.Start(splines[0].Waypoints[0], splines[1].Waypoints.Last());

            UnityEngine.Object.Destroy(Current.gameObject);
            Engine.Step();

            Assert.Equal(before, ((Delegate)handlers.GetValue(null)).GetInvocationList().Length);
        }

        [Theory]
        [InlineData(false, 150)]
        [InlineData(true, 50)]
        public void AClosedDoorStopsTheWalkUntilEveryKeyIsPassed(bool aKeyBeyondTheDoor, float end)
        {
            var splines = TwoPages();
            var keys = aKeyBeyondTheDoor ? new[] { splines[0].Waypoints[1], splines[1].Waypoints[2] } : new[] { splines[0].Waypoints[1] };
            _level.Door(splines[1].Waypoints[1], keys);
            _level.Start(splines[0].Waypoints[0], splines[1].Waypoints.Last());

            LevelBuilder.Drag(At(-150, 0), At(150, 0));
            Engine.Step(60);

            Assert.Equal(end, Player.instance.transform.position.x, 0);
            Assert.Equal(aKeyBeyondTheDoor, Current.DoorOnLevel.IsLocked);
        }

        [Fact]
        public void PassingATeleportsPointMovesThePlayerToTheOtherSide()
        {
            var left = _level.Page("Paperpart1", Rect.MinMaxRect(-200, -100, -5, 100));
            var right = _level.Page("Paperpart2", Rect.MinMaxRect(5, -100, 200, 100));
            var a = _level.Spline("waypoint1", left, new Vector2(-150, 0), new Vector2(-100, 0), new Vector2(-50, 0));
            var b = _level.Spline("waypoint2", right, new Vector2(50, 50), new Vector2(100, 50), new Vector2(150, 50));
            _level.Teleport(a.Waypoints[1], b.Waypoints[1]);
            _level.Start(a.Waypoints[0], b.Waypoints.Last());

            LevelBuilder.Drag(At(-150, 0), At(0, 0));
            Engine.Step(90);

            Assert.Equal(Wp("waypoint2_1").transform.position, Player.instance.transform.position);
        }

        [Fact]
        public void SteppingOntoANightPathSwitchesTheLevelToNight()
        {
            var splines = TwoPages();
            var night = splines[1];
            night.SplineLevelMode = LevelMode.Night;
            night.SplineMeshRenderer = night.gameObject.AddComponent<MeshRenderer>();
            _level.Ink(night.Waypoints[1]);
            _level.Start(splines[0].Waypoints[0], night.Waypoints.Last());
            var nightPath = Current.GetSplineByName("waypoint2").SplineMeshRenderer;
            Assert.False(nightPath.enabled);

            LevelBuilder.Drag(At(-150, 0), At(100, 0));
            Engine.Step(60);

            Assert.Equal(LevelMode.Night, Current.CurrentLevelMode);
            Assert.True(Assets.Scripts.Level.Objects.InkBottle.IsInk);
            Assert.True(nightPath.enabled);
            Assert.True(Wp("waypoint2_1").transform.Find("Ink(Clone)/Night").gameObject.activeSelf);
            Assert.Equal("Night", Current.InteractiveItemList[0].GetComponent<Renderer>().sharedMaterial.name);
            Assert.Equal("Ink", Player.instance.RenderObject.sharedMaterial.name);
            Assert.Equal("Night", InteractiveTable.instance.GetComponent<Renderer>().sharedMaterial.name);
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 0)]
        public void APageUnderAnotherRefusesToFoldAndTheCoverBlinks(bool covered, int state)
        {
            var splines = TwoPages();
            var left = (Segment)_level.Level.InteractiveItemList[0];
            if (covered)
                _level.Page("Paperpart3", Rect.MinMaxRect(-120, 40, -80, 90), 1);
            _level.Fold(left, MoveDirection.HORIZONTAL, MoveOrientation.POSITIVE, Rect.MinMaxRect(5, -100, 200, 100));
            _level.Start(splines[0].Waypoints[0], splines[1].Waypoints.Last());

            LevelBuilder.Drag(At(-150, -50), At(150, -50));
            Engine.Step(30);

            Assert.Equal(state, Current.InteractiveItemList[0].CurrentState);
            Assert.Equal(state, Moves());
            // A blink plays on a copy of the cover's material; the refused page does not blink.
            Assert.Null(Current.InteractiveItemList[0].GetComponent<Renderer>().sharedMaterial);
            if (covered)
                Assert.NotNull(Current.InteractiveItemList[2].GetComponent<Renderer>().sharedMaterial);
        }
    }
}
