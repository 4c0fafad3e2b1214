using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.Gui.Screens;
using Assets.Scripts.Level;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>Hints from the game screen's buttons: paid or free, the shop when short of gems, the idle reminder.</summary>
    public class HintTests : WorldTest
    {
        readonly LevelBuilder _level;

        public HintTests()
        {
            _level = new LevelBuilder();
        }

        public override void Dispose()
        {
            LevelJobs.End(_level);
            base.Dispose();
        }

        /// <summary>The player's path ends before the next spline, which a hint points to.</summary>
        Spline[] TwoPathsApart()
        {
            var left = _level.Page("Paperpart1", Rect.MinMaxRect(-200, -100, -5, 100));
            var right = _level.Page("Paperpart2", Rect.MinMaxRect(5, -100, 200, 100));
            var a = _level.Spline("waypoint1", left, new Vector2(-150, 0), new Vector2(-100, 0), new Vector2(-50, 0));
            var b = _level.Spline("waypoint2", right, new Vector2(50, 0), new Vector2(100, 0), new Vector2(150, 0));
            a.Next = b;
            return new[] { a, b };
        }

        static void Hint1()
        {
            typeof(GameScreen).GetMethod("OnHint1", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GameScreen.instance, null);
            Engine.Step();
        }

        /// <summary>Whether the live level's waypoint of the (prefab's) waypoint's name shows its hint indicator.</summary>
        static bool Lit(Waypoint prefabWaypoint)
        {
            var waypoint = LevelJobs.Current.WaypointList.Find(w => w.name == prefabWaypoint.name);
            return waypoint.GetComponentsInChildren<ParticleSystem>().Any(p => p.gameObject != waypoint.gameObject && p.gameObject.activeSelf && p.name.Contains("Indicator") && !p.name.Contains("Disable"));
        }

        static int Price
        {
            get { return int.Parse(Seller.GetPrice(Product.Hint1, Currency.Gems)); }
        }

        [Fact]
        public void Hint1LightsTheNextSplineChargesItsPriceAndCountsTheHint()
        {
            var splines = TwoPathsApart();
            LevelJobs.Start(_level, splines);
            UserConfig.SetGems(Price + 5);

            Hint1();

            Assert.Equal(5, Seller.GetGems());
            Assert.Equal(1, LevelJobs.Current.Stats.HintUsed);
            Assert.All(splines[1].Waypoints, w => Assert.True(Lit(w)));
            Assert.DoesNotContain(splines[0].Waypoints, Lit);
        }

        [Fact]
        public void AFreeTutorialHintIsUsedBeforeGems()
        {
            var splines = TwoPathsApart();
            LevelJobs.Start(_level, splines);
            UserConfig.SetGems(Price);
            SolutionManager.instance.GiveFreeTutorialHint(Product.Hint1);

            Hint1();

            Assert.True(Lit(splines[1].Waypoints[0]));
            Assert.Equal(Price, Seller.GetGems());
            Assert.Equal(1, LevelJobs.Current.Stats.HintUsed);
        }

        [Fact]
        public void AnIdlePlayerIsRemindedOfTheHintsEveryThirtySeconds()
        {
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));
            int reminders = 0;
            Action count = () => reminders++;
            SolutionManager.HintReminderEvent += count;
            try
            {
                LevelJobs.Walk(75);
                Engine.Step(60 * 28);
                Assert.Equal(0, reminders);
                Engine.Step(60 * 32);
                Assert.Equal(2, reminders);
            }
            finally
            {
                SolutionManager.HintReminderEvent -= count;
            }
        }

        /// <summary>The hint teleport and its mark, which the level scene's SolutionManager loads.</summary>
        static void TeleportHintPrefabs()
        {
            var hint = new GameObject("TeleportHint");
            hint.SetActive(false);
            var teleport = hint.AddComponent<Teleport>();
            teleport.PointsLeftSide = new System.Collections.Generic.List<Waypoint>();
            teleport.PointsRightSide = new System.Collections.Generic.List<Waypoint>();
            Engine.RegisterPrefab("Solutions/Objects/TeleportHint", hint);
            var mark = new GameObject("Teleport");
            mark.SetActive(false);
            LevelBuilder.Child(mark, "Sign");
            LevelBuilder.Child(mark, "Disc").AddComponent<ParticleSystem>();
            Engine.RegisterPrefab("Solutions/Objects/Teleport", mark);
        }

        [Fact]
        public void Hint2BuildsATeleportThatTakesThePlayerToTheNextSplineAndChargesItsPrice()
        {
            TeleportHintPrefabs();
            var splines = TwoPathsApart();
            LevelJobs.Start(_level, splines);
            UserConfig.SetGems(int.Parse(Seller.GetPrice(Product.Hint2, Currency.Gems)) + 5);

            typeof(GameScreen).GetMethod("OnHint2", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GameScreen.instance, null);
            Engine.Step(180);

            Assert.Equal(5, Seller.GetGems());
            Assert.Equal(1, LevelJobs.Current.Stats.HintUsed);
            Assert.Equal(50, Player.instance.transform.position.x, 0);
        }

        [Fact]
        public void AHintWithTooFewGemsOpensTheShopInstead()
        {
            Views.PurchaseView();
            var splines = TwoPathsApart();
            LevelJobs.Start(_level, splines);
            UserConfig.SetGems(Price - 1);

            Hint1();

            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Purchase>());
            Assert.Equal(Price - 1, Seller.GetGems());
            Assert.False(Lit(splines[1].Waypoints[0]));
            Assert.Equal(0, LevelJobs.Current.Stats.HintUsed);
        }
    }
}
