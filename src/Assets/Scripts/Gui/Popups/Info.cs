using System.Collections.Generic;
using Assets.Scripts.Gui.Popups.Common;
using UnityEngine;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Popup with a single message and an ok button. args need the "Message" key holding the
    /// locale key of the text.
    /// </summary>
    public class Info : Popup
    {
        public const string MessageLocaleKeyArgument = "Message";
        public TextMesh Message;

        public override void Opened(Dictionary<string, object> args)
        {
            string messageKey = args[MessageLocaleKeyArgument] as string;
            Message.text = LocaleManager.GetText(messageKey);
        }

        public void OnOk()
        {
            Close();
        }
    }
}
