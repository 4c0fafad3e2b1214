using System;
using System.Linq;
using Assets.Scripts.Common.Config;
using GameAnalyticsSDK;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Controllers;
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

        public LevelTests()
        {
            _level = new LevelBuilder();
        }

        public override void Dispose()
        {
            // The level's objects are destroyed so that static events let go of them.
            Views.EndScene();
            _level.Remove();
            base.Dispose();
        }

        /// <summary>Two pages side by side (left x -200..-5, right 5..200); a path runs across both.</summary>
        Spline[] TwoPages()
        {
            var splines = LevelJobs.PathsApart(_level);
            LevelBuilder.Link(splines[0].Waypoints.Last(), splines[1].Waypoints.First());
            return splines;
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
            _level.Start(splines);
            Engine.Step(10);

            Assert.Equal(LevelBuilder.Name + "(Clone)", LevelJobs.Current.name);
            Assert.Equal(LevelJobs.Wp("waypoint1_0").transform.position, Player.instance.transform.position);
            Assert.Equal(1, UserConfig.RestoreLaunchLevelCount(LevelBuilder.Name));
            Assert.Contains(GameAnalytics.ProgressionEvents, e => e.status == GAProgressionStatus.Start);
            Assert.True(Eon.TimeCounter.instance.GetTime(LevelBuilder.Name) > 0);
            Assert.DoesNotContain(LevelJobs.Current.WaypointList, w => w.isBlocked);
        }

        /// <summary>A scrap of 3 by 3 on the right page, whose corners all merge into one outline point.</summary>
        [Fact]
        public void AScrapTooSmallForAnOutlineLetsTheLevelStart()
        {
            var splines = TwoPages();
            _level.Page("Paperpart3", Rect.MinMaxRect(150, 60, 153, 63), 1);
            _level.Start(splines);
            Engine.Step(10);

            Assert.Equal(1, UserConfig.RestoreLaunchLevelCount(LevelBuilder.Name));
        }

        /// <summary>With underBlockedGui a GUI collider lies over the player while the GUI is blocked, as a tutorial blocks it.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DragFromThePlayerWalksAlongThePathAcrossSplines(bool underBlockedGui)
        {
            var splines = TwoPages();
            _level.Start(splines);
            if (underBlockedGui)
            {
                var gui = new GameObject("GuiPanel");
                gui.layer = LayerMask.NameToLayer("GUI");
                gui.transform.position = new Vector3(-150, 10, 0);
                gui.AddComponent<BoxCollider>().size = new Vector3(60, 1, 60);
                InputManager.instance.BlockGUI(true);
            }
            var passed = new System.Collections.Generic.List<string>();
            foreach (var wp in LevelJobs.Current.WaypointList)
                wp.Passed_Event += w => passed.Add(w.name);

            LevelBuilder.Drag(LevelJobs.At(-150, 0), LevelJobs.At(125, 0));
            Engine.Step(60);

            Assert.Equal(125f, Player.instance.transform.position.x, 0);
            Assert.Equal(new[] { "waypoint1_1", "waypoint1_2", "waypoint2_0", "waypoint2_1" }, passed.Distinct());
            // GameManager.HandleSplineChange closed the way back.
            Assert.False(LevelJobs.Current.GetSplineByName("waypoint1").IsEnabled);
        }

        /// <summary>Two pages with the player on the left one; the right page is dragged over it and folds (if its need is met).</summary>
        void DragTheRightPageOverTheLeft(NeededInteractiveItem need = null)
        {
            var splines = TwoPages();
            var right = (Segment)_level.Level.InteractiveItemList[1];
            var fold = _level.Fold(right, MoveDirection.HORIZONTAL, MoveOrientation.NEGATIVE, Rect.MinMaxRect(-200, -100, -5, 100));
            if (need != null)
                fold._needStateItem.Add(need);
            _level.Start(splines);

            LevelBuilder.Drag(LevelJobs.At(150, 50), LevelJobs.At(-150, 50));
            Engine.Step(30);
        }

        [Fact]
        public void DraggingAPageFoldsItOnceAndCountsOneMove()
        {
            DragTheRightPageOverTheLeft();

            Assert.Equal(1, LevelJobs.Current.InteractiveItemList[1].CurrentState);
            Assert.Equal(1, Moves());
            // The folded page now lies over the left page's path.
            Assert.True(LevelJobs.Wp("waypoint1_1").isBlocked);
        }

        /// <summary>The fold needs the left page (flat, state 0) out of the state: out of 1 it is, out of 0 it is not.</summary>
        [Theory]
        [InlineData(1, 1)]
        [InlineData(0, 0)]
        public void AFoldThatNeedsAPageOutOfAStateIsMadeOnlyWhileItIsOut(int leftPageNotIn, int state)
        {
            DragTheRightPageOverTheLeft(new NeededInteractiveItem { nameItem = "Paperpart1", desiredState = leftPageNotIn, negative = true });

            Assert.Equal(state, LevelJobs.Current.InteractiveItemList[1].CurrentState);
        }

        [Fact]
        public void PlayerUnderAFoldingPageIsSquashedNoFurtherThanFully()
        {
            DragTheRightPageOverTheLeft();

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
            _level.Start(splines);

            UnityEngine.Object.Destroy(LevelJobs.Current.gameObject);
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
            _level.Start(splines);

            LevelBuilder.Drag(LevelJobs.At(-150, 0), LevelJobs.At(150, 0));
            Engine.Step(60);

            Assert.Equal(end, Player.instance.transform.position.x, 0);
            Assert.Equal(aKeyBeyondTheDoor, LevelJobs.Current.DoorOnLevel.IsLocked);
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

            LevelBuilder.Drag(LevelJobs.At(-150, 0), LevelJobs.At(0, 0));
            Engine.Step(90);

            Assert.Equal(LevelJobs.Wp("waypoint2_1").transform.position, Player.instance.transform.position);
        }

        /// <summary>
        /// A teleport joins a path at z 60 on the left page (leading into waypoint1) to one on the right;
        /// the walk on to waypoint2 closes waypoint1 behind the player, and with it the left one.
        /// </summary>
        [Fact]
        public void ATeleportStaysOnWhileOnlyOneOfItsPathsIsClosed()
        {
            var splines = TwoPages();
            var a = _level.Spline("waypoint3", _level.Level.InteractiveItemList[0], new Vector2(-150, 60), new Vector2(-100, 60));
            var b = _level.Spline("waypoint4", _level.Level.InteractiveItemList[1], new Vector2(100, 60), new Vector2(150, 60));
            a.Next = splines[0];
            _level.Teleport(a.Waypoints[0], b.Waypoints[0]);
            _level.Start(splines);

            LevelBuilder.Drag(LevelJobs.At(-150, 0), LevelJobs.At(100, 0));
            Engine.Step(60);

            Assert.False(LevelJobs.Current.GetSplineByName("waypoint3").IsEnabled);
            Assert.True(LevelJobs.Current.GetSplineByName("waypoint4").IsEnabled);
            Assert.True(LevelJobs.Wp("waypoint4_0").transform.Find("Teleport(Clone)/Sign").gameObject.activeSelf);
        }

        [Fact]
        public void SteppingOntoANightPathSwitchesTheLevelToNight()
        {
            var splines = TwoPages();
            var night = splines[1];
            night.SplineLevelMode = LevelMode.Night;
            night.SplineMeshRenderer = night.gameObject.AddComponent<MeshRenderer>();
            _level.Ink(night.Waypoints[1]);
            _level.Start(splines);
            var nightPath = LevelJobs.Current.GetSplineByName("waypoint2").SplineMeshRenderer;
            Assert.False(nightPath.enabled);

            LevelBuilder.Drag(LevelJobs.At(-150, 0), LevelJobs.At(100, 0));
            Engine.Step(60);

            Assert.Equal(LevelMode.Night, LevelJobs.Current.CurrentLevelMode);
            Assert.True(Assets.Scripts.Level.Objects.InkBottle.IsInk);
            Assert.True(nightPath.enabled);
            Assert.True(LevelJobs.Wp("waypoint2_1").transform.Find("Ink(Clone)/Night").gameObject.activeSelf);
            Assert.Equal("Night", LevelJobs.Current.InteractiveItemList[0].GetComponent<Renderer>().sharedMaterial.name);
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
            _level.Start(splines);

            LevelBuilder.Drag(LevelJobs.At(-150, -50), LevelJobs.At(150, -50));
            Engine.Step(30);

            Assert.Equal(state, LevelJobs.Current.InteractiveItemList[0].CurrentState);
            Assert.Equal(state, Moves());
            // A blink plays on a copy of the cover's material; the refused page does not blink.
            Assert.Null(LevelJobs.Current.InteractiveItemList[0].GetComponent<Renderer>().sharedMaterial);
            if (covered)
                Assert.NotNull(LevelJobs.Current.InteractiveItemList[2].GetComponent<Renderer>().sharedMaterial);
        }

        [Fact]
        public void ADraggedBookmarkSnapsToTheNearestPlaceAndATapCyclesOn()
        {
            var splines = TwoPages();
            // A bookmark of 40 by 40 on the right page; its middle place (100, 0) covers waypoint2_1.
            _level.Bookmark("Bookmark1", BookmarkType.Moving, new Vector2(40, 40), LevelJobs.At(100, -60), LevelJobs.At(100, 0), LevelJobs.At(100, 60));
            _level.Start(splines);
            var bookmark = (Bookmark)LevelJobs.Current.InteractiveItemList[2];

            LevelBuilder.Drag(LevelJobs.At(100, -60), LevelJobs.At(100, -15));
            Engine.Step(10);

            Assert.Equal(1, bookmark.CurrentPosition);
            // Snapped onto its place a level above the page under it.
            Assert.Equal(new Vector3(100, 3, 0), bookmark.GetPosition());
            Assert.True(LevelJobs.Wp("waypoint2_1").isBlocked);

            LevelBuilder.Tap(LevelJobs.At(100, 0));
            Engine.Step(10);

            Assert.Equal(2, bookmark.CurrentPosition);
            Assert.Equal(new Vector3(100, 3, 60), bookmark.GetPosition());
            Assert.False(LevelJobs.Wp("waypoint2_1").isBlocked);
            Assert.Equal(2, Moves());
        }

        /// <summary>
        /// A moving bookmark (40 by 40) on the right page whose places turn a corner: (40, -80),
        /// (40, 60), (180, 60); its stretches are longer than a tap's reach. Dragged from the first
        /// place just past the corner and on, or tapped on to the last place and dragged back.
        /// </summary>
        [Theory]
        [InlineData(false, 2, 180)]
        [InlineData(true, 1, 40)]
        public void ABookmarkDraggedRoundACornerMovesAlongTheStretchItIsOn(bool tappedToTheEnd, int place, float x)
        {
            var splines = TwoPages();
            _level.Bookmark("Bookmark1", BookmarkType.Moving, new Vector2(40, 40), LevelJobs.At(40, -80), LevelJobs.At(40, 60), LevelJobs.At(180, 60));
            _level.Start(splines);
            var bookmark = (Bookmark)LevelJobs.Current.InteractiveItemList[2];

            if (tappedToTheEnd)
            {
                LevelBuilder.Tap(LevelJobs.At(40, -80));
                Engine.Step(10);
                LevelBuilder.Tap(LevelJobs.At(40, 60));
                Engine.Step(10);
                LevelBuilder.Drag(LevelJobs.At(180, 60), LevelJobs.At(30, 60));
            }
            else
                LevelBuilder.Drag(LevelJobs.At(40, -80), LevelJobs.At(40, 64), LevelJobs.At(180, 64));
            Engine.Step(10);

            Assert.Equal(place, bookmark.CurrentPosition);
            Assert.Equal(new Vector3(x, 3, 60), bookmark.GetPosition());
        }

        [Fact]
        public void ABookmarkUnderAPageRefusesToMoveAndTheCoverBlinks()
        {
            var splines = TwoPages();
            _level.Bookmark("Bookmark1", BookmarkType.Moving, new Vector2(40, 40), LevelJobs.At(100, -60), LevelJobs.At(100, 0));
            // A flap two levels up over the bookmark's first place (a fold's part, as covers are).
            var cover = _level.Page("Paperpart3", Rect.MinMaxRect(110, -90, 190, -30), 2);
            _level.Fold(cover, MoveDirection.VERTICAL, MoveOrientation.POSITIVE, Rect.MinMaxRect(110, 30, 190, 90));
            _level.Start(splines);

            LevelBuilder.Drag(LevelJobs.At(95, -60), LevelJobs.At(95, 80));
            Engine.Step(10);

            Assert.Equal(0, LevelJobs.Current.InteractiveItemList[2].CurrentState);
            Assert.Equal(new Vector3(100, 3, -60), ((Bookmark)LevelJobs.Current.InteractiveItemList[2]).GetPosition());
            Assert.False(LevelJobs.Wp("waypoint2_1").isBlocked);
            Assert.NotNull(LevelJobs.Current.InteractiveItemList[3].GetComponent<Renderer>().sharedMaterial);
        }

        /// <summary>
        /// A rotating bookmark: a tab of 140 by 20 turning about (50, -70); along +x it lies clear of
        /// the path, along +z it covers waypoint2_0 at (50, 0).
        /// </summary>
        Bookmark Tab()
        {
            var splines = TwoPages();
            _level.Bookmark("Bookmark1", LevelJobs.At(50, -70), new Vector2(140, 20), Vector3.right, Vector3.forward);
            _level.Start(splines);
            return (Bookmark)LevelJobs.Current.InteractiveItemList[2];
        }

        [Fact]
        public void ARotatedBookmarkSnapsToTheNearestDirectionAndATapTurnsItBack()
        {
            var bookmark = Tab();

            LevelBuilder.Drag(LevelJobs.At(180, -70), LevelJobs.At(60, 50));
            Engine.Step(10);

            Assert.Equal(1, bookmark.CurrentPosition);
            Assert.True(Vector3.Angle(Vector3.forward, bookmark.Bone.GetLookDir()) < 0.1f);
            Assert.Equal(3f, bookmark.GetPosition().y);
            Assert.True(LevelJobs.Wp("waypoint2_0").isBlocked);

            LevelBuilder.Tap(LevelJobs.At(50, 40));
            Engine.Step(10);

            Assert.Equal(0, bookmark.CurrentPosition);
            Assert.True(Vector3.Angle(Vector3.right, bookmark.Bone.GetLookDir()) < 0.1f);
            Assert.False(LevelJobs.Wp("waypoint2_0").isBlocked);
        }

        [Fact]
        public void ARotatingBookmarkGrabbedNearItsPivotKeepsPointingAtTheFinger()
        {
            var bookmark = Tab();

            // Grabbed on its line 20 from the pivot and drawn on along that line, out of a tap's reach.
            foreach (var (x, phase) in new[] { (70f, TouchPhase.Began), (195f, TouchPhase.Moved), (200f, TouchPhase.Moved) })
            {
                Engine.AddTouch(new Touch { position = LevelBuilder.Screen(LevelJobs.At(x, -70)), phase = phase });
                Engine.Step();
            }

            Assert.True(Vector3.Angle(Vector3.right, bookmark.Bone.GetLookDir()) < 2f);
        }

        /// <summary>
        /// The player walks to the sticky end of the left path; the right page folds over it, bringing
        /// its own sticky point (where the stand-in's still paper leaves it: above the player's).
        /// </summary>
        [Theory]
        [InlineData(true, 20, false, true)]
        [InlineData(false, 20, false, false)]
        [InlineData(true, 80, false, false)]
        [InlineData(true, 20, true, false)]
        public void AfterAFoldThePlayerJumpsToAFacingStickyPointInReach(bool facing, float height, bool covered, bool jumps)
        {
            var left = _level.Page("Paperpart1", Rect.MinMaxRect(-200, -100, -5, 100));
            var right = _level.Page("Paperpart2", Rect.MinMaxRect(5, -100, 200, 100));
            var a = _level.Spline("waypoint1", left, new Vector2(-150, 0), new Vector2(-100, 0), new Vector2(-50, 0));
            var b = _level.Spline("waypoint2", right, new Vector2(-100, 0), new Vector2(-45, 0));
            // A scrap high over the other point alone makes it unreachable.
            if (covered)
                _level.Page("Paperpart3", Rect.MinMaxRect(-48, -10, -40, 10), 5);
            var other = b.Waypoints[1].transform;
            other.localPosition += new Vector3(0, height, 0);
            other.localRotation = Quaternion.Euler(facing ? 90 : -90, 0, 0);
            _level.StickyPoint(a.Waypoints[2]);
            _level.StickyPoint(b.Waypoints[1]);
            _level.Fold(right, MoveDirection.HORIZONTAL, MoveOrientation.NEGATIVE, Rect.MinMaxRect(-200, -100, -5, 100));
            _level.Start(a.Waypoints[0], b.Waypoints[0]);

            // The walk stops at the path's sticky end.
            LevelBuilder.Drag(LevelJobs.At(-150, 0), LevelJobs.At(0, 0));
            Engine.Step(60);

            LevelBuilder.Drag(LevelJobs.At(150, 50), LevelJobs.At(-150, 50));
            Engine.Step(30);

            Assert.Equal(jumps ? LevelJobs.Wp("waypoint2_1").transform.position : LevelJobs.Wp("waypoint1_2").transform.position, Player.instance.transform.position);
        }

        /// <summary>
        /// The left path ends in a connector at (-40, 0); a bookmark (40 by 20) carries a path whose
        /// connector sits 25 from it once the bookmark moves from (0, -60) to (0, 0).
        /// </summary>
        [Theory]
        [InlineData(false, -40)]
        [InlineData(true, 15)]
        public void ABookmarkMovedBesideAPathJoinsItAndTheWalkGoesOn(bool moved, float end)
        {
            var left = _level.Page("Paperpart1", Rect.MinMaxRect(-200, -100, -5, 100));
            var right = _level.Page("Paperpart2", Rect.MinMaxRect(5, -100, 200, 100));
            var a = _level.Spline("waypoint1", left, new Vector2(-150, 0), new Vector2(-100, 0), new Vector2(-40, 0));
            var c = _level.Spline("waypoint3", right, new Vector2(100, 0), new Vector2(150, 0));
            var bookmark = _level.Bookmark("Bookmark1", BookmarkType.Moving, new Vector2(40, 20), LevelJobs.At(0, -60), LevelJobs.At(0, 0));
            var b = _level.Spline("waypoint2", bookmark, new Vector2(-15, 0), new Vector2(15, 0));
            _level.Connector(a.Waypoints[2]);
            _level.Connector(b.Waypoints[0]);
            _level.Start(a.Waypoints[0], c.Waypoints[1]);
            Assert.Null(LevelJobs.Wp("waypoint1_2").nextWp);

            if (moved)
                LevelBuilder.Drag(LevelJobs.At(0, -60), LevelJobs.At(0, -5));
            Engine.Step(10);
            LevelBuilder.Drag(LevelJobs.At(-150, 0), LevelJobs.At(50, 0));
            Engine.Step(90);

            Assert.Equal(moved, LevelJobs.Wp("waypoint1_2").nextWp == LevelJobs.Wp("waypoint2_0"));
            Assert.Equal(moved, UnityEngine.Object.FindObjectOfType<Binder>() != null);
            Assert.Equal(end, Player.instance.transform.position.x, 0);
        }

        /// <summary>Paths whose connector ends lie 25 apart across the gap are joined; a fold over one end parts them.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AFoldOverAJoinedEndPartsThePaths(bool folded)
        {
            var left = _level.Page("Paperpart1", Rect.MinMaxRect(-200, -100, -5, 100));
            var right = _level.Page("Paperpart2", Rect.MinMaxRect(5, -100, 200, 100));
            var a = _level.Spline("waypoint1", left, new Vector2(-150, 0), new Vector2(-15, 0));
            var b = _level.Spline("waypoint2", right, new Vector2(10, 0), new Vector2(150, 0));
            _level.Connector(a.Waypoints[1]);
            _level.Connector(b.Waypoints[0]);
            _level.Fold(right, MoveDirection.HORIZONTAL, MoveOrientation.NEGATIVE, Rect.MinMaxRect(-200, -100, -5, 100));
            _level.Start(a.Waypoints[0], b.Waypoints[1]);

            if (folded)
                LevelBuilder.Drag(LevelJobs.At(150, 50), LevelJobs.At(-150, 50));
            Engine.Step(30);

            Assert.Equal(!folded, LevelJobs.Wp("waypoint1_1").nextWp == LevelJobs.Wp("waypoint2_0"));
            Assert.Equal(!folded, LevelJobs.Wp("waypoint2_0").prevWp == LevelJobs.Wp("waypoint1_1"));
        }

        /// <summary>
        /// With a third connector (on a path of its own) gone, the two joined ends still report their
        /// joining once for each update of the paths, when both have joined.
        /// </summary>
        [Fact]
        public void AfterOneConnectorIsGoneTheOthersReportTheirJoiningOncePerUpdate()
        {
            var left = _level.Page("Paperpart1", Rect.MinMaxRect(-200, -100, -5, 100));
            var right = _level.Page("Paperpart2", Rect.MinMaxRect(5, -100, 200, 100));
            var a = _level.Spline("waypoint1", left, new Vector2(-150, 0), new Vector2(-15, 0));
            var b = _level.Spline("waypoint2", right, new Vector2(10, 0), new Vector2(150, 0));
            var c = _level.Spline("waypoint3", left, new Vector2(-150, 60), new Vector2(-100, 60));
            _level.Connector(a.Waypoints[1]);
            _level.Connector(b.Waypoints[0]);
            _level.Connector(c.Waypoints[1]);
            _level.Fold(right, MoveDirection.HORIZONTAL, MoveOrientation.NEGATIVE, Rect.MinMaxRect(-200, -100, -5, 100));
            _level.Start(a.Waypoints[0], b.Waypoints[1]);
            UnityEngine.Object.Destroy(LevelJobs.Current.ConnectorList[2]);
            Engine.Step();
            int updates = 0, reports = 0;
            Action<LevelMode> updated = mode => updates++;
            Action<Assets.Scripts.Level.Objects.Event, System.Collections.Generic.Dictionary<string, object>> reported = (e, args) => reports++;
            Waypoint.CompleteUpdateStateEvent += updated;
            Connector.ConnectCompleteEvent += reported;
            try
            {
                LevelBuilder.Drag(LevelJobs.At(150, 50), LevelJobs.At(-150, 50));
                Engine.Step(30);
            }
            finally
            {
                Waypoint.CompleteUpdateStateEvent -= updated;
                Connector.ConnectCompleteEvent -= reported;
            }

            Assert.NotEqual(0, updates);
            Assert.Equal(updates, reports);
        }

        /// <summary>
        /// On Level_Rutherfordium a move fold (index 1) that carries the part the player stands under
        /// (Paperpart1, the player upside down beneath it) frees an involved part over the player
        /// where the fold's end area holds the player's point in depth too (x, z): here (-100, 50),
        /// inside the end area's z 20..100 while (-100, 0) lies outside it.
        /// </summary>
        [Fact]
        public void OnRutherfordiumAMoveFoldFreesThePlayerByItsPointInDepth()
        {
            var level = new LevelBuilder(1, 14);
            try
            {
                var moved = level.Page("Paperpart1", Rect.MinMaxRect(-200, 20, -5, 100));
                var stable = level.Page("Paperpart2", Rect.MinMaxRect(5, -100, 200, 100));
                var involved = level.Page("Paperpart3", Rect.MinMaxRect(-150, 30, -50, 100), 1);
                var under = level.Spline("waypoint1", moved, new Vector2(-150, 50), new Vector2(-100, 50));
                foreach (var wp in under.Waypoints)
                    wp.transform.localRotation = Quaternion.Euler(90, 0, 0);
                var finish = level.Spline("waypoint2", stable, new Vector2(100, 0), new Vector2(150, 0));
                // Another fold first, so that the move fold is index 1.
                level.Fold(stable, MoveDirection.VERTICAL, MoveOrientation.POSITIVE, Rect.MinMaxRect(5, -100, 200, 100));
                var move = level.Fold(stable, MoveDirection.HORIZONTAL, MoveOrientation.NEGATIVE, Rect.MinMaxRect(-200, 20, -5, 100), involved);
                level.Carry(move, moved);
                level.Start(under.Waypoints[1], finish.Waypoints[1]);
                Assert.True(FlattenController.instance.Flatten);

                LevelBuilder.Drag(LevelJobs.At(150, -50), LevelJobs.At(-150, -50));
                Engine.Step(30);

                Assert.Equal(1, LevelJobs.Current.InteractiveItemList[1].CurrentState);
                Assert.False(FlattenController.instance.Flatten);
            }
            finally
            {
                level.Remove();
            }
        }
    }
}
