using Assets.Scripts.Common.Config;
using UnityEngine;

namespace Assets.Scripts.Common.Analytics
{
    public static class Utils
    {
        // To create user_level event parameter for analytics we need to combile world and level in one parameter
        // Number 20 comes from fact that we have 20 levels in one world
        // Example, world 2, level 6: (1 * 20 + 5 + 1).ToString("d2") => 26
        public static string GetLevelId(int world, int level)
        {
            // Expects zero-based world and level; each world spans 20 ids.
            return (world * 20 + level + 1).ToString("d2");
        }

        public static string GetWorldName(int world)
        {
            if (world < 0 || world >= LocalConfig.Info.WorldNames.Length)
            {
                Debug.LogError("Invalid world");
                return null;
            }

            return LocalConfig.Info.WorldNames[world];
        }

        public static string GetLevelNo(int level)
        {
            // Turns a zero-based index into a one-based label.
            return (level + 1).ToString();
        }
    }
}
