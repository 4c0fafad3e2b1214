using Assets.Scripts.Common.PSDK;
using UnityEngine;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Behaves as Confirm, but opens its own prefab by type name.
    /// </summary>
    public class ConfirmRewarded : Confirm
    {
    }
}
