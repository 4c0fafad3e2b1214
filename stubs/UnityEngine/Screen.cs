// Stand-in for the Unity engine API (Screen, SleepTimeout, SystemInfo), written from the game's calls.
using System;

namespace UnityEngine
{
    /// <summary>A 1280 x 720 screen at 320 dpi.</summary>
    public sealed class Screen
    {
        public static int width { get; } = 1280;

        public static int height { get; } = 720;

        public static float dpi { get; } = 320f;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>The machine the program runs on.</summary>
    public sealed class SystemInfo
    {
        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        /// <summary>In megabytes.</summary>
        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }
    }
}
