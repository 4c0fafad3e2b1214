using System.Collections.Generic;
using Assets.Scripts.Gui.Popups.Common;
using UnityEngine;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Popup showing the gems earned by a rewarded video. args need the "Count" key as a boxed int.
    /// </summary>
    public class Gift : Popup
    {
        public const string CountArgument = "Count";
        public TextMesh Message;
        public TextMesh Count;

        public override void Opened(Dictionary<string, object> args)
        {
            var count = (int) args[CountArgument];
            Message.text = LocaleManager.GetText(LocaleManager.RewardedEarned);
            Count.text = count.ToString();
        }

        public void OnOk()
        {
            Close();
        }
    }
}
