/*
 * Tests sync between UserConfig and the iCloudManager key store. Each test seeds cloud values with
 * setString, then runs Start, where UserConfig loads first and iCloud.Init merges the cloud in.
 * Results are read back through UserConfig and GameProgress. CloudValue reads the cloud side to
 * check that saves made after start are written through.
 */
using System;
using System.Reflection;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Config;
using Assets.Scripts.MainMenu;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 3: cloud sync through iCloud: setters reach the cloud store, cloud values merge into the local ones.</summary>
    public class CloudTests : WorldTest
    {
        public CloudTests()
        {
            NewProcess();
            GameProgress.instance.Setup();
        }

        /// <summary>The start's order: UserConfig, then the cloud.</summary>
        private static void Start()
        {
            UserConfig.Init();
            iCloud.Init();
        }

        private static string CloudValue(string key)
        {
            // The handler is removed right after the request, so only data delivered during
            // requestDataForKey is seen; otherwise the result is null.
            string value = null;
            Action<iCloudData> read = data => { if (data.key == key) value = data.stringValue; };
            iCloudManager.OnCloudDataReceivedAction += read;
            iCloudManager.Instance.requestDataForKey(key);
            iCloudManager.OnCloudDataReceivedAction -= read;
            return value;
        }

        [Fact]
        public void CloudValuesMergeInAndSavedValuesReachTheCloud()
        {
            // Another device left a better result and a purchase in the cloud.
            iCloudManager.Instance.setString(UserConfig.GetLevelResultKey(0, 1), "3,420");
            iCloudManager.Instance.setString("Shop_World2", "True");
            GameProgress.instance.CompleteLevel(Utils.GetLevelName(1, 2), 300);

            Start();

            Assert.Equal(420, UserConfig.RestoreLevelResult(0, 1).score);
            // The merged score reaches GameProgress's world progress as well as UserConfig.
            Assert.Equal(420, GameProgress.instance.GetWorldProgress(0)[1].score);
            Assert.True(UserConfig.IsPurchased("World2"));

            GameProgress.instance.CompleteLevel(Utils.GetLevelName(1, 3), 350);
            UserConfig.SaveTutorialComplete("3_1", true);
            UserConfig.SetNeverShowRewarded(true);

            // Saves made after start are written through: level 3's 350 points appear in the cloud
            // as "3,350".
            Assert.Equal("3,350", CloudValue(UserConfig.GetLevelResultKey(0, 2)));
            Assert.Equal("True", CloudValue("Tutorial-3_1"));
            Assert.Equal("True", CloudValue("NeverShowRewarded"));
        }

        /// <summary>
        /// Rows: a better local score keeps 450 over the cloud's 420. A skipped level takes the
        /// cloud's completion with 300. A "2,0" value and an unparsable one both leave a closed
        /// level closed.
        /// </summary>
        [Theory]
        [InlineData(LevelState.Completed, 450, "3,420", LevelState.Completed, 450)]
        [InlineData(LevelState.Skip, 0, "3,300", LevelState.Completed, 300)]
        [InlineData(LevelState.Closed, 0, "2,0", LevelState.Closed, 0)]
        [InlineData(LevelState.Closed, 0, "broken", LevelState.Closed, 0)]
        public void ACloudLevelResultOnlyImprovesTheLocalOne(LevelState localState, int localScore, string cloud,
            LevelState state, int score)
        {
            UserConfig.SaveLevelResult(1, 4, new LevelResult { levelState = localState, score = localScore });
            // GameProgress is set up again after the save so that it loads the seeded local result
            // before the merge.
            GameProgress.instance.Setup();
            iCloudManager.Instance.setString(UserConfig.GetLevelResultKey(1, 4), cloud);

            Start();

            Assert.Equal(state, UserConfig.RestoreLevelResult(1, 4).levelState);
            Assert.Equal(score, UserConfig.RestoreLevelResult(1, 4).score);
        }

        /// <summary>
        /// Rows: the cloud turns a purchase on; "False" from the cloud does not turn a local
        /// purchase off; "yes" is not read as true.
        /// </summary>
        [Theory]
        [InlineData(false, "True", true)]
        [InlineData(true, "False", true)]
        [InlineData(false, "yes", false)]
        public void ACloudPurchaseFlagOnlyTurnsOn(bool local, string cloud, bool purchased)
        {
            UserConfig.SetPurchased("AllWorlds", local, false);
            iCloudManager.Instance.setString("Shop_AllWorlds", cloud);

            Start();

            Assert.Equal(purchased, UserConfig.IsPurchased("AllWorlds"));
        }
    }
}
