/*
 * Tests GameProgress: level results and the current level are written through UserConfig into
 * PlayerPrefs and parsed back by Setup. Two results for one level are merged so the better state
 * and score survive. Reset clears results, tutorials, rating and scroll flags. Each test runs
 * Setup from the constructor, changes progress, and checks either the stored values or what a
 * second Setup reads back.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.MainMenu;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 1: level progress saved through UserConfig into PlayerPrefs and read back after a restart.</summary>
    public class ProgressTests : WorldTest
    {
        public ProgressTests()
        {
            // xUnit builds a new instance for each test, so every test runs this Setup before its
            // body.
            GameProgress.instance.Setup();
        }

        [Fact]
        public void ProgressIsSavedAndReadBackAfterARestart()
        {
            var progress = GameProgress.instance;
            // Levels 0 to 2 complete with 250, 350 and 450 points, so level 2 holds 250 + 2 * 100
            // = 450. Level 3 passes with the skip flag and is stored as Skip, and the test expects
            // 1 available skip afterwards. Level 4 becomes current.
            for (int level = 0; level < 3; level++)
            {
                progress.SetCurrentLevel(0, level);
                progress.CompleteCurrentLevel(250 + level * 100);
            }
            progress.SetCurrentLevel(0, 3);
            progress.CompleteCurrentLevel(0, true);
            progress.SetCurrentLevel(0, 4);

            // After NewProcess, the second Setup's values can only come from what the first run
            // saved.
            NewProcess();
            GameProgress.instance.Setup();

            var world = GameProgress.instance.GetWorldProgress(0);
            Assert.Equal(LevelState.Completed, world[2].levelState);
            Assert.Equal(450, world[2].score);
            Assert.Equal(LevelState.Skip, world[3].levelState);
            Assert.Equal(new KeyValuePair<int, int>(0, 4), GameProgress.instance.CurrentLevelNum);
            Assert.Equal(4, GameProgress.instance.GetOpenLevelForWorld(0));
            Assert.Equal(1, GameProgress.instance.GetAvaliableSkips());
        }

        [Theory]
        [InlineData(LevelState.Completed, 350, LevelState.Completed, 200, LevelState.Completed, 350, false)]
        [InlineData(LevelState.Completed, 200, LevelState.Completed, 350, LevelState.Completed, 350, false)]
        [InlineData(LevelState.Skip, 0, LevelState.Completed, 300, LevelState.Completed, 300, false)]
        [InlineData(LevelState.Completed, 300, LevelState.Skip, 0, LevelState.Completed, 300, false)]
        [InlineData(LevelState.Opened, 0, LevelState.Skip, 0, LevelState.Skip, 0, true)]
        [InlineData(LevelState.Completed, 100, LevelState.Opened, 500, LevelState.Completed, 100, false)]
        public void MergeKeepsTheBetterStateAndScore(LevelState oldState, int oldScore, LevelState newState, int newScore,
            LevelState state, int score, bool skip)
        {
            // The rows give the merge rule: Completed beats Skip and Skip beats Opened, whatever
            // the scores, so Completed 100 beats Opened 500. Between two Completed results the
            // higher score stays, 350 over 200 in either order. In these rows the skip flag is set
            // only when Skip wins over Opened.
            var merged = GameProgress.instance.MergeLevelResults(
                new LevelResult { levelState = oldState, score = oldScore },
                new LevelResult { levelState = newState, score = newScore });

            Assert.Equal(state, merged.levelState);
            Assert.Equal(score, merged.score);
            Assert.Equal(skip, merged.skip);
        }

        [Fact]
        public void ReplayingACompletedLevelKeepsItsBestScoreAndTheCurrentLevel()
        {
            // GetLevelName takes one-based numbers: (1, 2) is read back as world 0, level 1, and
            // (2, 1) further down as world 1, level 0.
            var name = Utils.GetLevelName(1, 2);
            GameProgress.instance.CompleteLevel(name, 420);
            GameProgress.instance.SetCurrentLevel(0, 5);

            // Replaying with 210 keeps the best score of 420, and completing by name leaves the
            // current level at (0, 5).
            GameProgress.instance.CompleteLevel(name, 210);

            Assert.Equal(420, UserConfig.RestoreLevelResult(0, 1).score);
            Assert.Equal(new KeyValuePair<int, int>(0, 5), UserConfig.RestoreCurrentLevel());
        }

        [Fact]
        public void ResetClearsResultsCurrentLevelTutorialsAndRating()
        {
            GameProgress.instance.CompleteLevel(Utils.GetLevelName(2, 1), 300);
            GameProgress.instance.CompleteLevel(Utils.GetLevelName(1, 1), 0, true);
            UserConfig.SaveTutorialComplete("3_2", true);
            UserConfig.SaveTutorialComplete("4_1", true);
            UserConfig.SaveRateState(true);
            UserConfig.SaveScrollShow(true);

            GameProgress.instance.Reset();

            Assert.Equal(LevelState.Closed, UserConfig.RestoreLevelResult(1, 0).levelState);
            Assert.Equal(0, GameProgress.Score);
            Assert.Equal(2, GameProgress.instance.GetAvaliableSkips());
            Assert.Equal(new KeyValuePair<int, int>(0, 0), UserConfig.RestoreCurrentLevel());
            Assert.False(UserConfig.RestoreTutorialComplete("3_2"));
            Assert.False(UserConfig.RestoreTutorialComplete("4_1"));
            Assert.False(UserConfig.RestoreRateState());
            Assert.False(UserConfig.RestoreScrollShow());
        }

        [Theory]
        [InlineData("2,350", LevelState.Skip, 350)]
        [InlineData("3", LevelState.Closed, 0)]
        [InlineData("x,120", LevelState.Closed, 120)]
        public void AStoredResultIsParsedFieldByField(string stored, LevelState state, int score)
        {
            // Setup parses this raw string. The rows show a first field of 2 read as Skip, a
            // string without a second field giving Closed and 0, and an unreadable first field
            // giving Closed while its score of 120 is still read.
            PlayerPrefs.SetString(UserConfig.GetLevelResultKey(0, 7), stored);

            GameProgress.instance.Setup();

            Assert.Equal(state, GameProgress.instance.GetWorldProgress(0)[7].levelState);
            Assert.Equal(score, GameProgress.instance.GetWorldProgress(0)[7].score);
        }
    }
}
