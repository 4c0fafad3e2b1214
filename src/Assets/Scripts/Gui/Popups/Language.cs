/*
 * Sets the translated title when opened; each of the twelve button handlers then passes one fixed
 * AppLang member to SetLanguage, which switches the locale and closes the popup.
 */
using System.Collections.Generic;
using Assets.Scripts.Gui.Popups.Common;
using UnityEngine;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Popup with one button for each language of AppLang. Choosing one switches the locale, which
    /// raises LocaleChangedEvent for the popups beneath, and closes this popup.
    /// </summary>
    public class Language : Popup
    {
        public TextMesh Title;

        /// <summary>
        /// The title is read once here, in the language current at opening.
        /// </summary>
        public override void Opened(Dictionary<string, object> args)
        {
            Title.text = LocaleManager.GetText("settings_popup_lang");
        }

        /// <summary>
        /// Close runs only after SetLocale returns, so an exception thrown while switching leaves
        /// the popup open.
        /// </summary>
        private void SetLanguage(AppLang lang)
        {
            LocaleManager.SetLocale(lang);
            Close();
        }

        #region buttons callbacks

        /// <summary>
        /// Each handler takes no arguments and forwards a single AppLang member.
        /// </summary>
        public void OnEnglish()
        {
            SetLanguage(AppLang.en);
        }

        public void OnRussian()
        {
            SetLanguage(AppLang.ru);
        }

        public void OnGerman()
        {
            SetLanguage(AppLang.de);
        }

        public void OnFrench()
        {
            SetLanguage(AppLang.fr);
        }

        public void OnItalian()
        {
            SetLanguage(AppLang.it);
        }

        public void OnSpanish()
        {
            SetLanguage(AppLang.es);
        }

        public void OnKorean()
        {
            SetLanguage(AppLang.ko);
        }

        /// <summary>
        /// Passes jp, the member name as it stands in AppLang.
        /// </summary>
        public void OnJapanese()
        {
            SetLanguage(AppLang.jp);
        }

        public void OnChinese()
        {
            SetLanguage(AppLang.ch);
        }

        public void OnChineseTraditional()
        {
            // Passes ch_tr, a member apart from the ch that OnChinese passes.
            SetLanguage(AppLang.ch_tr);
        }

        public void OnTurkish()
        {
            SetLanguage(AppLang.tr);
        }

        public void OnPortuguese()
        {
            SetLanguage(AppLang.pt);
        }

        #endregion
    }
}
