// Stand-in for the Unity engine API (the enums TextAnchor and PrimitiveType), written from the game's calls.
namespace UnityEngine
{
    public enum TextAnchor
    {
        MiddleCenter = 4,
    }

    public enum PrimitiveType
    {
        Sphere = 0,
    }
}
