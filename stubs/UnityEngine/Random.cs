// Stand-in for the Unity engine API (UnityEngine.Random), written from the game's calls.
namespace UnityEngine
{
    /// <summary>Seeded with a fixed number so that runs repeat; a host may reseed with InitState.</summary>
    public sealed class Random
    {
        private static System.Random _random = new System.Random(0);

        public static void InitState(int seed)
        {
            _random = new System.Random(seed);
        }

        /// <summary>A number in [0, 1].</summary>
        public static float value { get { return (float)_random.NextDouble(); } }

        /// <summary>A number in [min, max), or min when max is not above it.</summary>
        public static int Range(int min, int max)
        {
            return max > min ? _random.Next(min, max) : min;
        }
    }
}
