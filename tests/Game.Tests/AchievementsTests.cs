/*
 * Tests that gameplay calls drive achievement progress and score submission through to
 * UM_GameServiceManager, whose lists of unlocked achievements, submitted scores and shown UI the
 * assertions read. The constructor sets up the services and GameProgress. Each test chooses when
 * UM_GameServiceManager.StandInSignIn runs, so calls made before it show the signed-out behaviour.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Eon;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 8: achievements counted through UserConfig and unlocked, and the total score submitted, through the game services.</summary>
    public class AchievementsTests : WorldTest
    {
        public AchievementsTests()
        {
            // The global services object, set up as the menu does.
            var services = new GameObject("GameServices");
            services.AddComponent<GameServices>();
            services.AddComponent<Achievements>();
            Singleton<GameServices>.instance.Setup();
            GameProgress.instance.Setup();
        }

        [Fact]
        public void CompletingAWorldUnlocksItsAchievementAndSubmitsTheTotalScore()
        {
            UM_GameServiceManager.StandInSignIn();

            // Twenty levels of world 1 at 300 points each give one score submission per
            // completion, each holding the running total. The twentieth is therefore 20 × 300 =
            // 6000, and the world's achievement unlocks once.
            for (int level = 1; level <= 20; level++)
                GameProgress.instance.CompleteLevel(Utils.GetLevelName(1, level), 300);

            Assert.Equal(new[] { "ach_world_opened_0" }, UM_GameServiceManager.UnlockedAchievements);
            Assert.Equal(20, UM_GameServiceManager.SubmittedScores.Count);
            Assert.Equal(6000, UM_GameServiceManager.SubmittedScores[19]);
        }

        [Fact]
        public void ACountedAchievementUnlocksOnceAtItsGoal()
        {
            UM_GameServiceManager.StandInSignIn();
            var achievements = Singleton<Achievements>.instance;

            // Nineteen taps stay one below the goal of 20: the progress is stored but nothing
            // unlocks.
            for (int i = 0; i < 19; i++)
                achievements.UpdateTapOnPlayer();
            Assert.Empty(UM_GameServiceManager.UnlockedAchievements);
            Assert.Equal(19, UserConfig.GetAchievmentProgress("ach_tap_on_player"));

            achievements.UpdateTapOnPlayer();
            // A twenty-first tap past the goal adds no second unlock and leaves progress at 20. A
            // distance of 250000 unlocks its achievement but is stored as 100000, so recorded
            // progress stops at the goal.
            achievements.UpdateTapOnPlayer();
            achievements.UpdateDistanceAchievment(250000);

            Assert.Equal(new[] { "ach_tap_on_player", "ach_distance" }, UM_GameServiceManager.UnlockedAchievements);
            Assert.Equal(20, UserConfig.GetAchievmentProgress("ach_tap_on_player"));
            Assert.Equal(100000, UserConfig.GetAchievmentProgress("ach_distance"));
        }

        [Fact]
        public void OfflineTheProgressCountsButNothingIsSent()
        {
            // After these calls folding progress reads 1 and nothing is unlocked or submitted.
            // Signing in does not resend the score of the completion made before it.
            Singleton<Achievements>.instance.TakeFolding();
            GameProgress.instance.CompleteLevel(Utils.GetLevelName(1, 1), 300);
            UM_GameServiceManager.StandInSignIn();
            Singleton<Achievements>.instance.TakeFolding();

            Assert.Equal(1, UserConfig.GetAchievmentProgress("ach_folding"));
            Assert.Empty(UM_GameServiceManager.UnlockedAchievements);
            Assert.Empty(UM_GameServiceManager.SubmittedScores);
        }

        [Fact]
        public void AchievementsAskedForOfflineAreShownOnceSignedIn()
        {
            // Asked for while signed out, the achievements UI is not shown; the request is held
            // and shown when sign-in happens.
            GameServices.ShowAchievements();
            Assert.Empty(UM_GameServiceManager.ShownUI);

            UM_GameServiceManager.StandInSignIn();

            Assert.Equal(new[] { "Achievements" }, UM_GameServiceManager.ShownUI);
        }
    }
}
