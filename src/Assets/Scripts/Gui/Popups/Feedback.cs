/*
 * Asks the player for feedback and fills its texts from locale keys. Both buttons close the popup
 * first and then report an analytics event. The email button also opens a mail composer with a
 * fixed subject and support address.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Analytics.Events;
using Assets.Scripts.Common.PSDK;
using Assets.Scripts.Gui.Popups.Common;
using UnityEngine;

namespace Assets.Scripts.Gui.Popups
{
    public class Feedback : Popup
    {
        public TextMesh Title;
        public TextMesh MainText;
        public TextMesh EmailButtonText;
        public TextMesh NotNowButtonText;

        public override void Opened(Dictionary<string, object> args)
        {
            Title.text = LocaleManager.GetText("feedback_popup_tittle");
            MainText.text = LocaleManager.GetText("feedback_popup_main");
            EmailButtonText.text = LocaleManager.GetText("feedback_popup_email");
            NotNowButtonText.text = LocaleManager.GetText("feedback_popup_notnow");
        }

        private void CloseWithoutEmail()
        {
            Close();
            General.RateClosedAfter14Stars();
        }

        private void Email()
        {
            Close();
            General.RateFeedback();
            UM_ShareUtility.SendMail("Fold the World", string.Empty, "support@mail.example");
        }
    }
}
