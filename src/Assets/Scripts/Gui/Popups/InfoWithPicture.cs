using System.Collections.Generic;
using Assets.Scripts.Gui.Popups.Common;
using UnityEngine;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Information popup whose picture comes from the prefab. args need the "Message" key holding
    /// the text already translated by the caller.
    /// </summary>
    public class InfoWithPicture : Popup
    {
        public const string MessageArgument = "Message";
        public TextMesh Message;

        public override void Opened(Dictionary<string, object> args)
        {
            Message.text = args[MessageArgument] as string;
        }

        public void OnOk()
        {
            Close();
        }
    }
}
