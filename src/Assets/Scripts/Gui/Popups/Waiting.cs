using System.Collections.Generic;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Popup for showing message about nessesary internet connection.
    /// </summary>
    public class Waiting : Info
    {
        /// <summary>
        /// Only the message is set; the base Info opening logic is replaced, not called.
        /// </summary>
        public override void Opened(Dictionary<string, object> args)
        {
            Message.text = LocaleManager.GetText("waiting_title");
        }

    }
}
