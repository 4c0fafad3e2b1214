using Assets.Scripts.Gui.Popups.Common;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Adds nothing to Popup; its type name selects the prefab to load.
    /// </summary>
    public class Credits : Assets.Scripts.Gui.Popups.Common.Popup
    {
    }
}
