/*
 * Tests which language is picked and kept. Each test starts as a new process in an empty data
 * folder, and GAME_LANGUAGE supplies the system language. Checks cover LocaleManager's current
 * language and texts and the language UserConfig restores.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Config;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 4: the language picked on the first run, its texts, switching and keeping it.</summary>
    public class LanguageTests : WorldTest
    {
        public LanguageTests()
        {
            // Each test is a first run in an empty data folder.
            NewProcess();
        }

        [Fact]
        public void TheSystemLanguageIsPickedOnTheFirstRunAndTheChosenOneKeptOnTheNext()
        {
            // A Russian system language gives Russian texts and is stored as "ru".
            Environment.SetEnvironmentVariable("GAME_LANGUAGE", "Russian");
            Assert.Equal("Мир", LocaleManager.GetText("world"));
            Assert.Equal("ru", UserConfig.RestoreLanguage());
            Notifications.Init();
            Engine.Pause(true);
            // Sixty-four notifications are expected whose text was found, leaving out any carrying
            // the "not found" message that a missing key yields.
            Assert.Equal(64, UM_NotificationController.ScheduledNotifications.Count(n => !n.message.Contains("not found")));

            var raised = 0;
            Action changed = () => raised++;
            // The handler is removed in finally because the event is static; the switch must raise
            // it exactly once.
            LocaleManager.LocaleChangedEvent += changed;
            try
            {
                LocaleManager.SetLocale("en");
            }
            finally
            {
                LocaleManager.LocaleChangedEvent -= changed;
            }
            Assert.Equal(1, raised);
            Assert.Equal("World", LocaleManager.GetText("world"));

            // After a restart the stored "en" wins, though GAME_LANGUAGE still says Russian.
            NewProcess();

            Assert.Equal("en", LocaleManager.CurLang);
            Assert.Equal("World", LocaleManager.GetText("world"));
        }

        [Theory]
        [InlineData("German")]
        [InlineData("Welsh")]
        public void ASystemLanguageWithoutTextsFallsBackToEnglish(string system)
        {
            // Neither language has texts, so the first run is expected to pick English and store
            // it.
            Environment.SetEnvironmentVariable("GAME_LANGUAGE", system);

            Assert.Equal("en", LocaleManager.CurLang);
            Assert.Equal("en", UserConfig.RestoreLanguage());
        }

        [Fact]
        public void AMissingLocaleSwitchesToEnglishAndAnUnknownKeyShowsTheGap()
        {
            Environment.SetEnvironmentVariable("GAME_LANGUAGE", "Russian");
            Assert.Equal("ru", LocaleManager.CurLang);

            // "zh" has no locale, so the switch falls back to English and stores "en" in place of
            // "ru".
            LocaleManager.SetLocale("zh");

            Assert.Equal("en", LocaleManager.CurLang);
            Assert.Equal("en", UserConfig.RestoreLanguage());
            // An unknown key yields a message naming the key rather than an empty string.
            Assert.Equal("String for key \"no_such_key\" not found!", LocaleManager.GetText("no_such_key"));
        }
    }
}
