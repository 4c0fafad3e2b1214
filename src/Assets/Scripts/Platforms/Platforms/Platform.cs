/*
 * Sorts the device into a hardware level that other code reads to scale effects down. Init detects
 * it from processor count and memory, then calls ConfigureQuality, which is empty. SetHardwarLevel
 * can override the value afterwards.
 */
using UnityEngine;

namespace Assets.Scripts.Platforms.Platforms
{
	public static class Platform
	{
		public static bool IsEditor()
		{
			return false;
		}
        
		private static HardwareLevel _hardwareLevel;
		public static HardwareLevel hardwareLevel
		{
			get { return _hardwareLevel; }
		}
        
		public static void Init()
		{
			DetectHardwareLevel();
			ConfigureQuality();
		}
        
		private static void DetectHardwareLevel()
		{
            _hardwareLevel = HardwareLevel.HIGH;

		    // The HIGH default is always replaced by the result of this check.
		    _hardwareLevel = GetHardwareLevelAndroid();
		}

		private static HardwareLevel GetHardwareLevelAndroid()
		{
			// Example: two cores with 768 MB give MIDDLE, two cores with 400 MB or a single core
			// give LOW, and three or more cores give HIGH.
			if (SystemInfo.processorCount == 1)
			{
				return HardwareLevel.LOW;
			}

			if (SystemInfo.processorCount == 2)
			{
				if (SystemInfo.systemMemorySize < 512)
				{
					return HardwareLevel.LOW;
				}
				if (SystemInfo.systemMemorySize >= 512 && SystemInfo.systemMemorySize < 1024)
				{
					return HardwareLevel.MIDDLE;
				}
				return HardwareLevel.HIGH;
			}

			return HardwareLevel.HIGH;
		}
        
		private static void ConfigureQuality() 
		{
		}

        public static void SetHardwarLevel(HardwareLevel level)
        {
            _hardwareLevel = level;
        }
    }
}
