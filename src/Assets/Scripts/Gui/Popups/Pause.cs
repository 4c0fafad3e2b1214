using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using UnityEngine;
using Assets.Scripts.Gui.Popups.Common;
using Assets.Scripts.Common.Etc;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Popup with skip count, controls for music and sound on/off.
    /// </summary>
    public class Pause : Popup
    {
        /// <summary>
        /// Kay for dictionary from "Open" function.
        /// </summary>
        public const string SkipsArgument = "Skips";

        /// <summary>
        /// Key for dictionary from "Open" function.
        /// </summary>
        public const string WorldArgument = "World";

        /// <summary>
        /// Key for dictionary from "Open" function.
        /// </summary>
        public const string LevelArgument = "Level";

        /// <summary>
        /// Name of world for display.
        /// </summary>
        public TextMesh WorldName;
        /// <summary>
        /// Name of level for display.
        /// </summary>
        public TextMesh LevelName;
        /// <summary>
        /// Label for skip status.
        /// </summary>
        public TextMesh SkipTitle;
        /// <summary>
        /// Count of skips for display.
        /// </summary>
        public TextMesh SkipCount;

        /// <summary>
        /// Button for setting sound to on or off.
        /// </summary>
        public Eon.Gui.Button SoundButton;
        /// <summary>
        /// Button for setting music to on or off.
        /// </summary>
        public Eon.Gui.Button MusicButton;

        private bool _sound;
        private bool _music;


        public override void Opened(Dictionary<string, object> args)
        {
            // All three arguments are required and must be boxed ints; a missing key throws
            // KeyNotFoundException and any other type throws InvalidCastException.
            var skips = (int)args[SkipsArgument];
            var world = (int)args[WorldArgument];
            var level = (int)args[LevelArgument];

            // The toggle state is read from saved config on every open, so the buttons show what
            // was persisted, not what was last toggled on a previous instance.
            _sound = UserConfig.IsSoundEnabled();
            _music = UserConfig.IsMusicEnabled();

            SoundButton.SetupToggle(_sound);
            MusicButton.SetupToggle(_music);

            SkipTitle.text = LocaleManager.GetText("pause_skip");
            SkipCount.text = skips.ToString();

            // World and level indices are zero-based here while locale keys and shown numbers are
            // one-based, so world 0 reads "world_name1" and level 4 shows as 5.
            var worldKey = string.Format("world_name{0}", world + 1);
            var worldName = LocaleManager.GetText(worldKey);
            // Lower-cased so the word follows the world name mid-sentence, e.g. "Forest world.".
            var worldText = LocaleManager.GetText("world").ToLower();
            WorldName.text = string.Format("{0} {1}.", worldName, worldText);

            var levelText = LocaleManager.GetText("pause_chapter");
            LevelName.text = string.Format("{0} {1}.", levelText, level + 1);
        }

        /// <summary>
        /// Called by event when resume button is pressed.
        /// </summary>
        private void Resume()
        {
            // The popup is closed before the game manager is told to act, so any popup that call
            // opens is not closed by this one.
            Close();
            Singleton<GameManager>.instance.OnResume();
        }

        /// <summary>
        /// Called by event when restart button is pressed.
        /// </summary>
        private void Restart()
        {
            Close();
            Singleton<GameManager>.instance.OnRestart();
        }

        /// <summary>
        /// Called by event when menu button is pressed.
        /// </summary>
        private void ShowMenu()
        {
            Close();
            Singleton<GameManager>.instance.OnMainMenu();
        }

        /// <summary>
        /// Called by event when sound on / off button is pressed.
        /// </summary>
        private void ToggleSound()
        {
            // Flip the cached flag, apply it to playback at once, then persist it so the next open
            // reads the same value.
            _sound = !_sound;
            SoundManager.SetSoundsEnabled(_sound);
            UserConfig.SetSoundEnabled(_sound);
        }

        /// <summary>
        /// Called by event when music on / off button is pressed.
        /// </summary>
        private void ToggleMusic()
        {
            _music = !_music;
            SoundManager.SetMusicEnabled(_music);
            UserConfig.SetMusicEnabled(_music);
        }

        /// <summary>
        /// Called by event when level skip button is pressed.
        /// </summary>
        private void SkipLevel()
        {
            Singleton<GameManager>.instance.SkipLevel();
        }
    }
}
