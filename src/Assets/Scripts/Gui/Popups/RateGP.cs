using Assets.Scripts.Common;
using Assets.Scripts.Common.Analytics.Events;
using Assets.Scripts.Common.Config;
using UnityEngine;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Popup for requesting rate.
    /// </summary>
    public class RateGP : Rate
    {
        // Left to make play market and popup prefab names seem connected better.
    }
}
