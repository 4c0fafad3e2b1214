/*
 * Sends sharing analytics when a level or world is completed or shared. Level events are tagged
 * with the current level id, and world events with the world's configured name.
 */
using Assets.Scripts.Common.Config;

namespace Assets.Scripts.Common.Analytics.Events
{
    public static class Sharing
    {
        private const string Group = "Sharing";

        public static void LevelComplete()
        {
            LevelResult("Complete");
        }

        public static void LevelShare()
        {
            LevelResult("Share");
        }

        public static void WorldComplete(int world)
        {
            WorldResult(world, "Complete");
        }

        public static void WorldShare(int world)
        {
            WorldResult(world, "Share");
        }

        private static void LevelResult(string result)
        {
            // Config numbers are 1-based, while GetLevelId expects a 0-based world and level.
            var world = LocalConfig.WorldNo - 1;
            var level = LocalConfig.LevelNo - 1;
            var levelId = Utils.GetLevelId(world, level);

            DesignEvent.Create(Group, "LevelCompleted")
                .Add(levelId, result)
                .Send();
        }

        private static void WorldResult(int world, string result)
        {
            // A world index outside WorldNames gives null after an error log.
            var worldName = Utils.GetWorldName(world);

            DesignEvent.Create(Group, "WorldCompleted")
                .Add(worldName, result)
                .Send();
        }
    }
}
