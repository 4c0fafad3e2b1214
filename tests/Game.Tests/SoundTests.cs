/*
 * Checks that SoundManager follows the sound and music switches stored in UserConfig: each test
 * stores both switches before Init, requests a sound and the menu music, then flips the switches
 * and looks for the helper objects that play them.
 */
using System.Linq;
using Assets.Scripts.Common.Config;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 10: sounds and music play only while their stored switch is on; turning one off stops what plays.</summary>
    public class SoundTests : WorldTest
    {
        /// <summary>
        /// Runs after WorldTest's constructor resets the engine, so each test's fresh world gets
        /// the container.
        /// </summary>
        public SoundTests()
        {
            // The scene's resource container holds the music clips.
            new GameObject("ResourceContainer").AddComponent<ResourceContainer>().MenuTheme = Resources.Load<AudioClip>("Sounds/menu_theme");
        }

        /// <summary>
        /// Returns the first playing AudioSource among T helpers whose name is an underscore plus
        /// the key at the end, or null when none plays.
        /// </summary>
        private static AudioSource Playing<T>(string key) where T : Component
        {
            return Object.FindObjectsOfType<T>().Where(h => h.name.EndsWith("_" + key))
                .Select(h => h.GetComponent<AudioSource>()).FirstOrDefault(a => a.isPlaying);
        }

        [Fact]
        public void SoundAndMusicPlayWhileTheirSwitchIsOnAndStopWhenTurnedOff()
        {
            UserConfig.SetSoundEnabled(true);
            UserConfig.SetMusicEnabled(true);
            SoundManager.Init();

            SoundManager.PlaySound("door_open", true);
            SoundManager.PlayMusic("MenuTheme", true, true);
            Assert.NotNull(Playing<SoundHelper>("door_open"));
            Assert.NotNull(Playing<MusicHelper>("MenuTheme"));

            SoundManager.SetSoundsEnabled(false);
            SoundManager.SetMusicEnabled(false);
            // The helpers need only be gone after this one step.
            Engine.Step();

            Assert.Empty(Object.FindObjectsOfType<SoundHelper>());
            Assert.Empty(Object.FindObjectsOfType<MusicHelper>());
        }

        [Fact]
        public void WithTheStoredSwitchesOffNothingPlaysAndMusicComesBackWhenTurnedOn()
        {
            UserConfig.SetSoundEnabled(false);
            UserConfig.SetMusicEnabled(false);
            SoundManager.Init();

            SoundManager.PlaySound("door_open", true);
            SoundManager.PlayMusic("MenuTheme", true, true);
            Assert.Empty(Object.FindObjectsOfType<SoundHelper>());
            Assert.Empty(Object.FindObjectsOfType<MusicHelper>());

            // No step runs before the check, so switching music on must start the menu theme at
            // once.
            SoundManager.SetMusicEnabled(true);

            Assert.NotNull(Playing<MusicHelper>("MenuTheme"));
        }
    }
}
