using System.Reflection;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Start;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The launch: the start's first scene and frames, EntryPoint's chain up to the menu scene.</summary>
    public class LaunchTests : WorldTest
    {
        /// <summary>
        /// The start as a new process runs it: the first scene and frames until the menu scene is
        /// asked for, then on until the remote config download has failed (no network here) and the
        /// A/B groups are drawn.
        /// </summary>
        private static void Launch()
        {
            NewProcess();
            FirstScene.Create();
            Assert.True(FirstScene.Run(() => FirstScene.MenuAsked));
            Assert.True(FirstScene.Run(UserConfig.IsForcedRewardedSet));
        }

        private static bool[] Groups()
        {
            return new[] { UserConfig.GetNeverShowRewarded(), UserConfig.GetAlternateRewarded(), UserConfig.GetForcedRewarded() };
        }

        [Fact]
        public void TheLaunchIsCountedTheGroupsStoredAndTheMenuAskedFor()
        {
            Launch();

            Assert.Equal(1, UserConfig.GetLaunchCount());
            // The PSDK's ready callback fades the screen before the menu scene is asked for.
            Assert.True(ModernUI.instance.isFaded);
            Assert.True(UserConfig.IsNeverShowRewardedSet());
            Assert.True(UserConfig.IsAlternateRewardedSet());
            var groups = Groups();
            // Cloud sync has started.
            Assert.Equal(1, PlayerPrefs.GetInt("Cloud"));

            // A restart in the same data folder.
            Launch();

            Assert.Equal(2, UserConfig.GetLaunchCount());
            Assert.Equal(groups, Groups());
        }
    }
}
