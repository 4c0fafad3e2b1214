using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Shop;
using UnityEngine;
using Assets.Scripts.Gui.Popups.Common;
using Assets.Scripts.MainMenu;
using Assets.Scripts.Common.Etc;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Popup with settings and some options to change them.
    /// </summary>
    public class Settings : Popup
    {
        /// <summary>
        /// Button for enabling / disabling sound.
        /// </summary>
        public Eon.Gui.Button SoundButton;
        /// <summary>
        /// Button for enabling / disabling music.
        /// </summary>
        public Eon.Gui.Button MusicButton;
        /// <summary>
        /// Button to restore purchases.
        /// </summary>
        public Eon.Gui.Button RestoreButton;
        public Eon.Gui.Button CreditsButton;

        /// <summary>
        /// Whether sound enabled.
        /// </summary>
        private bool _sound;
        /// <summary>
        /// Whether music is enabled.
        /// </summary>
        private bool _music;

        /// <summary>
        /// Text for packup header.
        /// </summary>
        public TextMesh HeaderTextMesh;
        /// <summary>
        /// Text on acievments button.
        /// </summary>
        public TextMesh AchButtonTextMesh;

        /// <summary>
        /// Restore button text.
        /// </summary>
        public TextMesh RestoreTextMesh;

        /// <summary>
        /// Reset purchases button text.
        /// </summary>
        public TextMesh ResetTextMesh;

        /// <summary>
        /// Credits button text.
        /// </summary>
        public TextMesh CreditsTextMesh;

        /// <summary>
        /// Language switch button text.
        /// </summary>
        public TextMesh LangTextMesh;

        /// <summary>
        /// Sound toggle button text.
        /// </summary>
        public TextMesh SoundTextMesh;

        /// <summary>
        /// Music toggle button text.
        /// </summary>
        public TextMesh MusicTextMesh;

        /// <summary>
        /// Game scoring buttin text.
        /// </summary>
        public TextMesh ScoresTextMesh;

        public override void Opened(Dictionary<string, object> args)
        {
            // Texts are refreshed when the language changes while open; the handler is removed in
            // Closed.
            LocaleManager.LocaleChangedEvent += UpdateTexts;

            _sound = UserConfig.IsSoundEnabled();
            _music = UserConfig.IsMusicEnabled();

            SoundButton.SetupToggle(_sound);
            MusicButton.SetupToggle(_music);
            // The restore button is always hidden and the credits button moved into its place.
            UpdatePositions();
            UpdateTexts();
        }

        public override void Closed()
        {
            LocaleManager.LocaleChangedEvent -= UpdateTexts;
        }

        public override void Enable()
        {
            base.Enable();
            UpdateTexts();
            // Text sizes are recalculated after re-enable because texts may have changed while
            // hidden.
            Singleton<TextMeshScallerManager>.instance.UpdateTextSizeMulti();
        }

        #region buttons callbacks

        /// <summary>
        /// Called by event when sound on / off button is pressed.
        /// </summary>
        public void OnSound()
        {
            _sound = !_sound;
            SoundManager.SetSoundsEnabled(_sound);
            UserConfig.SetSoundEnabled(_sound);
        }

        /// <summary>
        /// Called by event when music on / off button is pressed.
        /// </summary>
        public void OnMusic()
        {
            _music = !_music;
            SoundManager.SetMusicEnabled(_music);
            UserConfig.SetMusicEnabled(_music);
        }

        private void UpdatePositions()
        {
            CreditsButton.transform.localPosition = new Vector3(-10f, -83.82f, 0f);
            RestoreButton.gameObject.SetActive(false);
        }

        private void UpdateTexts()
        {
            HeaderTextMesh.text = LocaleManager.GetText("settings_popup_header");
            AchButtonTextMesh.text = LocaleManager.GetText("settings_popup_playservices");
            RestoreTextMesh.text = LocaleManager.GetText("settings_popup_restore");
            ResetTextMesh.text = LocaleManager.GetText("settings_popup_reset");
            CreditsTextMesh.text = LocaleManager.GetText("settings_popup_credits");
            LangTextMesh.text = LocaleManager.GetText("settings_popup_lang");
            SoundTextMesh.text = LocaleManager.GetText("settings_popup_sound");
            MusicTextMesh.text = LocaleManager.GetText("settings_popup_music");
            ScoresTextMesh.text = LocaleManager.GetText("settings_popup_score");
        }

        /// <summary>
        /// Called by event. Ask to restore purchases.
        /// </summary>
        public void OnRestore()
        {
            // With no connection the confirm dialog is never shown.
            if (!Utils.HasInternet(true))
                return;

            // Only the confirmation matters; the option and back arguments are ignored.
            System.Action<bool, bool, bool> callback = delegate(bool confirmed, bool option, bool back)
            {
                if (!confirmed)
                    return;
                Seller.RestorePurchases(delegate(bool success)
                {
                    // The menu and progress are refreshed only on success, but a result popup is
                    // shown either way.
                    if (success)
                    {
                        Singleton<MainMenuManager>.instance.UpdateProgress();
                        Singleton<MenuScreen>.instance.UpdateMenuElements();
                        Assets.Scripts.Common.Analytics.Events.Monetization.PurchasesRestored();
                    }

                    var title = success
                        ? "restore_success_title"
                        : "restore_failed_title";
                    Utils.ShowInfoPopop(title);
                });
            };
            PopupManager.Open<Confirm>(new Dictionary<string, object>
            {
                { "Message", "restore_title" },
                { "Callback", callback }
            });
        }

        /// <summary>
        /// Called by event. Ask to reset game progress.
        /// </summary>
        public void OnReset()
        {
            System.Action<bool, bool, bool> callback = delegate(bool confirmed, bool option, bool back)
            {
                if (!confirmed)
                    return;
                NonScriptableSingleton<GameProgress>.instance.Reset();
                // Downloads are reset only when running in the editor; on devices only progress is
                // reset.
                if (Application.isEditor)
                {
                    UserConfig.ResetAllDownloads();
                }
                Utils.ShowInfoPopop("reset_success_info_title");
            };
            PopupManager.Open<Confirm>(new Dictionary<string, object>
            {
                { "Message", "reset_title" },
                { "Callback", callback }
            });
        }

        /// <summary>
        /// Called by event. Show info how to reset progress.
        /// </summary>
        public void OnResetInfo()
        {
            Utils.ShowInfoPopop("reset_info_title");
        }

        /// <summary>
        /// Called by event. Show popup to change language.
        /// </summary>
        public void OnLanguage()
        {
            PopupManager.Open<Language>();
        }

        /// <summary>
        /// Called by event. Show credits popup.
        /// </summary>
        public void OnCredits()
        {
            PopupManager.Open<Credits>();
        }

        /// <summary>
        /// Called by event. Show achievement popup in google services if possible.
        /// </summary>
        public void OnAchievement()
        {
            if (!Utils.HasInternet(true))
                return;
            Eon.GameServices.ShowAchievements();
        }

        /// <summary>
        /// Called by event. Show scoring popup.
        /// </summary>
        public void OnScoring()
        {
            PopupManager.Open<Scoring>();
        }

        #endregion
    }
}
