using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Common;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 5: reminders scheduled in the background, inside the day window, and cancelled on return.</summary>
    public class RemindersTests : WorldTest
    {
        public RemindersTests()
        {
            LocaleManager.SetLocale(AppLang.en);
            Notifications.Init();
        }

        [Fact]
        public void PausingSchedules64LocalizedRemindersInTheDayWindowAndResumingCancelsThem()
        {
            var now = DateTime.Now;
            Engine.Pause(true);

            var scheduled = UM_NotificationController.ScheduledNotifications;
            Assert.Equal(64, scheduled.Count);
            var texts = new[] { 1, 2, 3 }.Select(i => Views.En("LocalNotification" + i)).ToArray();
            Assert.All(scheduled, n => Assert.Contains(n.message, texts));
            Assert.All(scheduled, n => Assert.Equal("Fold the World", n.title));
            for (int i = 1; i < scheduled.Count; i++)
                Assert.InRange(scheduled[i].seconds - scheduled[i - 1].seconds, 259199, 259201);
            // Within a second or two of 10:00-22:00 (the seconds are whole, the clock moves on).
            Assert.All(scheduled, n => Assert.InRange(now.AddSeconds(n.seconds).TimeOfDay,
                new TimeSpan(9, 59, 58), new TimeSpan(22, 0, 2)));

            Engine.Pause(false);

            Assert.Empty(UM_NotificationController.ScheduledNotifications);
        }

        /// <summary>
        /// LimitHours decides the time of day of every reminder from the clock at the moment of the
        /// pause; the clock cannot be set, so its rule is checked directly.
        /// </summary>
        [Theory]
        [InlineData(23, 30, 0, 21, 30)]
        [InlineData(22, 0, 0, 21, 0)]
        [InlineData(3, 0, -1, 21, 0)]
        [InlineData(0, 15, -1, 21, 15)]
        [InlineData(5, 59, -1, 21, 59)]
        [InlineData(7, 0, 0, 10, 0)]
        [InlineData(15, 45, 0, 15, 45)]
        public void NightTimesMoveIntoTheWindow(int hour, int minute, int days, int newHour, int newMinute)
        {
            var limitHours = typeof(Notifications).GetMethod("LimitHours", BindingFlags.NonPublic | BindingFlags.Static);
            var date = new DateTime(2026, 3, 10, hour, minute, 0);

            var limited = (DateTime)limitHours.Invoke(null, new object[] { date });

            Assert.Equal(new DateTime(2026, 3, 10 + days, newHour, newMinute, 0), limited);
        }
    }
}
