using GameAnalyticsSDK;

namespace Assets.Scripts.Common.Analytics.Events.Gameplay
{
    /// <summary>
    /// Level progression events, named by world and one-based level number, e.g. "Forest", "6".
    /// </summary>
    public static class Level
    {
        private static string _world;
        private static string _level;

        /// <summary>
        /// Takes zero-based indices and remembers the level for Completed.
        /// </summary>
        public static void Started(int world, int level)
        {
            _world = Utils.GetWorldName(world);
            _level = Utils.GetLevelNo(level);

            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, _world, _level);
        }

        /// <summary>
        /// Completes the level last started, with the number of hints used as its score.
        /// </summary>
        public static void Completed(int hintUsed)
        {
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, _world, _level, hintUsed);
        }
    }
}
