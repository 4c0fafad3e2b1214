/*
 * Popup asking the player to rate the game. Opened fills its texts from locale keys. Declining or
 * rating low pushes the next prompt to a later session, and a low rating also opens the feedback
 * popup. A high rating saves the rated state and opens the app's store page by bundle identifier.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Analytics.Events;
using Assets.Scripts.Common.Config;
using UnityEngine;

using Assets.Scripts.Gui.Popups.Common;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Popup for requesting rate.
    /// </summary>
    public class Rate : Popup
    {
        public TextMesh Title;

        /// <summary>
        /// Main request text.
        /// </summary>
        public TextMesh MainText;

        /// <summary>
        /// Top extra text.
        /// </summary>
        public TextMesh TopText;

        /// <summary>
        /// Bottom extra text.
        /// </summary>
        public TextMesh BottomText;

        /// <summary>
        /// Text near toggle button.
        /// </summary>
        public TextMesh DoNotShowText;

        /// <summary>
        /// Button text for non high rate option.
        /// </summary>
        public TextMesh LowRateButtonText;

        /// <summary>
        /// Button text for high (likely 5 stars) rate option.
        /// </summary>
        public TextMesh HighRateButtonText;

        public Eon.Gui.Button CheckButton;

        /// <summary>
        /// Checkbox state, false on a new instance; ToggleDontShow flips and saves it, and
        /// CloseWithoutRate reports it to analytics.
        /// </summary>
        private bool _checked;


        public override void Opened(Dictionary<string, object> args)
        {
            Title.text = LocaleManager.GetText("rate_popup_tittle");
            MainText.text = LocaleManager.GetText("rate_popup_main");
            TopText.text = LocaleManager.GetText("rate_popup_desc1");
            BottomText.text = LocaleManager.GetText("rate_popup_desc2");
            DoNotShowText.text = LocaleManager.GetText("rate_popup_ask");

            // The low-rate label is optional, so layouts without that button still open.
            if (LowRateButtonText != null)
            {
                LowRateButtonText.text = LocaleManager.GetText("rate_popup_low");
            }
            HighRateButtonText.text = LocaleManager.GetText("rate_popup_android_button");
        }

        public void CloseWithoutRate()
        {
            Close();
            RateManager.UpdateNextSessionNumber();
            General.RateClosedWithoutStar(_checked);
        }

        public void RateHigh()
        {
            Close();
            // A high rating saves the rate state as true and, unlike the other exits, does not
            // update the next session number.
            UserConfig.SaveRateState(true);
            Application.OpenURL("https://play.google.com/store/apps/details?id=" + PsdkSerializedData.Instance.bundleIdentifier);
        }

        public void RateLow()
        {
            Close();
            RateManager.UpdateNextSessionNumber();
            PopupManager.Open<Feedback>();
        }

        public void ToggleDontShow()
        {
            _checked = !_checked;
            CheckButton.SetCheckBoxState(_checked);
            // The checkbox writes through the same rate state setter as a high rating.
            UserConfig.SaveRateState(_checked);
        }
    }
}
