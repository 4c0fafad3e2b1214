// Stand-in for the Unity engine API (UnityEngine.SendMessageOptions), written from the game's calls.
namespace UnityEngine
{
    /// <summary>Whether SendMessage logs an error when no method of the name is found.</summary>
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }
}
