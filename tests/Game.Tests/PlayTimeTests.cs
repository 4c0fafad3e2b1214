/*
 * Tests TimeCounter: each frame counts toward the session and toward every active consumer,
 * deactivating a consumer saves its time and zeroes it, and quitting saves the session under
 * "Game" for the next launch's global total. A return from the background after more than a minute
 * starts a new session. Only Engine steps and pauses drive the counter.
 */
using System;
using System.Reflection;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Eon;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 6: play time counted per consumer, saved, and sessions split by long stays in the background.</summary>
    public class PlayTimeTests : WorldTest
    {
        private static TimeCounter CreateCounter()
        {
            new GameObject("TimeCounter").AddComponent<TimeCounter>();
            return Singleton<TimeCounter>.instance;
        }

        [Fact]
        public void FrameTimeGoesToTheActiveConsumersAndIsSaved()
        {
            var counter = CreateCounter();
            // The assertions take a step as a sixtieth of a second: 60 + 120 + 60 steps make the
            // 4-second session, and the 120 steps with Menu active make its 2 seconds.
            Engine.Step(60);
            counter.ActivateConsumer("Menu");
            Engine.Step(120);
            counter.ActivateConsumer("Menu", false);
            Engine.Step(60);

            Assert.Equal(4m, Math.Round(counter.PlayTimeSession(), 3));
            Assert.Equal(2m, Math.Round(UserConfig.RestoreTimeConsumer("Menu"), 3));
            Assert.Equal(0, counter.GetTime("Menu"));

            Engine.Quit();
            Assert.Equal(4m, Math.Round(UserConfig.RestoreTimeConsumer("Game"), 3));
            Engine.Reset();
            counter = CreateCounter();
            Engine.Step(60);
            // The 4 saved seconds plus the 1 second of this launch give 5.
            Assert.Equal(5m, Math.Round(counter.PlayTimeGlobal(), 3));
            Assert.Equal(1m, Math.Round(counter.PlayTimeSession(), 3));
        }

        [Theory]
        [InlineData(30, 2)]
        [InlineData(61, 1)]
        public void MoreThanAMinuteInTheBackgroundStartsANewSession(int secondsAway, int sessionSeconds)
        {
            var counter = CreateCounter();
            Engine.Step(60);

            Engine.Pause(true);
            // Stands for the time away: the background began secondsAway seconds ago.
            var field = typeof(TimeCounter).GetField("_backgroundTime", BindingFlags.NonPublic | BindingFlags.Instance);
            // GetField returns null if the private name changes, and SetValue then throws.
            // Backdated 30 seconds, the session goes on to 1 + 1 = 2 seconds; backdated 61, it
            // restarts at 1.
            field.SetValue(counter, DateTime.Now.AddSeconds(-secondsAway));
            Engine.Pause(false);
            Engine.Step(60);

            Assert.Equal(sessionSeconds, Math.Round(counter.PlayTimeSession(), 3));
            Assert.Equal(2m, Math.Round(counter.PlayTimeGlobal(), 3));
        }
    }
}
