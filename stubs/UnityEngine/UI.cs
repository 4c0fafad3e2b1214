// Stand-in for the Unity engine API (the uGUI types the game names, and the namespace
// UnityEngine.SocialPlatforms), written from the game's calls. Only the inheritance chains are needed.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Selectable : EventSystems.UIBehaviour
    {
    }

    public abstract class Graphic : EventSystems.UIBehaviour
    {
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
    }

    public class Button : Selectable
    {
    }

    public class InputField : Selectable
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>Makes the namespace exist; the game imports it and uses nothing from it.</summary>
    internal static class Placeholder
    {
    }
}
