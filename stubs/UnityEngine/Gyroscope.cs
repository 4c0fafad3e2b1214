// Stand-in for the Unity engine API (UnityEngine.Gyroscope), written from the game's calls.
namespace UnityEngine
{
    /// <summary>The device's gyroscope; there is none, so it reads as still unless a host sets a rate.</summary>
    public class Gyroscope
    {
        internal Gyroscope()
        {
        }

        /// <summary>Radians per second about each axis.</summary>
        public Vector3 rotationRate { get; internal set; }
    }
}
