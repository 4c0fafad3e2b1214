// Stand-in for the Unity engine API (UnityEngine.Time), written from the game's calls.
namespace UnityEngine
{
    /// <summary>Frame time with a fixed step of 1/60 s, so that runs repeat exactly.</summary>
    public class Time
    {
        internal const float Step = 1f / 60f;

        public static float time
        {
            get { return World.Frame / 60f; }
        }

        public static float deltaTime
        {
            get { return Step; }
        }

        public static float smoothDeltaTime
        {
            get { return Step; }
        }

        /// <summary>The same clock as time: the stand-in does not wait between frames.</summary>
        public static float realtimeSinceStartup
        {
            get { return time; }
        }
    }
}
