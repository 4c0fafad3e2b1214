/*
 * Tests what LevelJobs.Hint(1) and Hint(2) do on a level built by LevelBuilder. They cover gem
 * charging through Seller and UserConfig, the HintUsed stat, which spline waypoints are lit, the
 * free tutorial hint, the idle reminder event and the teleport's move. Most tests lay out two
 * separate splines with PathsApart and start the level on them. They give the player the hint's
 * price plus 5 gems, so a charged hint must leave exactly 5.
 */
using System;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Level;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>Hints from the game screen's buttons: paid or free, the idle reminder. (Short of gems a hint opens the shop: HudTests.)</summary>
    public class HintTests : WorldTest
    {
        readonly LevelBuilder _level;

        public HintTests()
        {
            _level = new LevelBuilder();
        }

        /// <summary>
        /// The level is ended before the base cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            LevelJobs.End(_level);
            base.Dispose();
        }

        static int Price
        {
            // Reads the current Hint1 price in gems as text and parses it, so the tests follow
            // whatever price the config holds; a price that is not a number throws here.
            get { return int.Parse(Seller.GetPrice(Product.Hint1, Currency.Gems)); }
        }

        [Fact]
        public void Hint1LightsTheNextSplineChargesItsPriceAndCountsTheHint()
        {
            var splines = LevelJobs.PathsApart(_level);
            LevelJobs.Start(_level, splines);
            // Price + 5 leaves exactly 5 after one paid hint. For example, a price of 4 gives 9
            // gems before the hint and 5 after.
            UserConfig.SetGems(Price + 5);

            LevelJobs.Hint(1);

            Assert.Equal(5, Seller.GetGems());
            Assert.Equal(1, LevelJobs.Current.Stats.HintUsed);
            // Every waypoint of the next spline, index 1, is lit, and none of spline 0, where the
            // player stands.
            Assert.All(splines[1].Waypoints, w => Assert.True(LevelJobs.Lit(w)));
            Assert.DoesNotContain(splines[0].Waypoints, LevelJobs.Lit);
        }

        [Fact]
        public void AFreeTutorialHintIsUsedBeforeGems()
        {
            var splines = LevelJobs.PathsApart(_level);
            LevelJobs.Start(_level, splines);
            UserConfig.SetGems(Price);
            // The player holds just the price, so a charged hint would leave 0. Keeping Price
            // shows the free hint was spent instead, though the hint still counts in HintUsed.
            SolutionManager.instance.GiveFreeTutorialHint(Product.Hint1);

            LevelJobs.Hint(1);

            Assert.True(LevelJobs.Lit(splines[1].Waypoints[0]));
            Assert.Equal(Price, Seller.GetGems());
            Assert.Equal(1, LevelJobs.Current.Stats.HintUsed);
        }

        /// <summary>The level's start point is on no spline: it hangs straight under the left page's bone.</summary>
        [Fact]
        public void AHintWithThePlayerOnNoSplineLightsAndChargesNothing()
        {
            var splines = LevelJobs.PathsApart(_level);
            // The reparenting happens before Start, so the player is placed on a waypoint outside
            // every spline.
            splines[0].Waypoints[0].transform.parent = splines[0].transform.parent;
            LevelJobs.Start(_level, splines);
            UserConfig.SetGems(Price + 5);

            LevelJobs.Hint(1);

            // With no spline to hint from, nothing is charged, counted or lit.
            Assert.Equal(Price + 5, Seller.GetGems());
            Assert.Equal(0, LevelJobs.Current.Stats.HintUsed);
            Assert.DoesNotContain(splines[1].Waypoints, LevelJobs.Lit);
        }

        [Fact]
        public void AnIdlePlayerIsRemindedOfTheHintsEveryThirtySeconds()
        {
            LevelJobs.Start(_level, LevelJobs.TwoPages(_level));
            int reminders = 0;
            // The handler only counts events. It is removed in finally so that a failed assert
            // cannot leave it attached to the static event for later tests.
            Action count = () => reminders++;
            SolutionManager.HintReminderEvent += count;
            try
            {
                LevelJobs.Walk(75);
                // 28 s at 60 frames a second after the walk is still short of 30 s idle, so no
                // reminder has come yet.
                Engine.Step(60 * 28);
                Assert.Equal(0, reminders);
                // Another 32 s brings the idle time to 60 s, with reminders at 30 s and 60 s,
                // which makes two.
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
            // Each prefab is built inactive so its components do not wake while being set up; the
            // teleport's side lists start empty.
            var hint = new GameObject("TeleportHint");
            hint.SetActive(false);
            var teleport = hint.AddComponent<Teleport>();
            teleport.PointsLeftSide = new System.Collections.Generic.List<Waypoint>();
            teleport.PointsRightSide = new System.Collections.Generic.List<Waypoint>();
            // It is registered under the resource path the level's SolutionManager loads, so no
            // asset file is needed.
            Engine.RegisterPrefab("Solutions/Objects/TeleportHint", hint);
            var mark = new GameObject("Teleport");
            mark.SetActive(false);
            LevelBuilder.Child(mark, "Sign");
            // The mark gets a Sign child and a Disc child carrying a ParticleSystem.
            LevelBuilder.Child(mark, "Disc").AddComponent<ParticleSystem>();
            Engine.RegisterPrefab("Solutions/Objects/Teleport", mark);
        }

        [Fact]
        public void Hint2BuildsATeleportThatTakesThePlayerToTheNextSplineAndChargesItsPrice()
        {
            TeleportHintPrefabs();
            var splines = LevelJobs.PathsApart(_level);
            LevelJobs.Start(_level, splines);
            // Hint2 has its own price; adding 5 leaves 5 gems after the charge.
            UserConfig.SetGems(int.Parse(Seller.GetPrice(Product.Hint2, Currency.Gems)) + 5);

            LevelJobs.Hint(2);
            // 180 frames, 3 s, let the teleport carry the player.
            Engine.Step(180);

            Assert.Equal(5, Seller.GetGems());
            Assert.Equal(1, LevelJobs.Current.Stats.HintUsed);
            // The player's x must round to 50 at zero decimal places, the point on the next spline
            // the teleport leads to.
            Assert.Equal(50, Player.instance.transform.position.x, 0);
        }
    }
}
