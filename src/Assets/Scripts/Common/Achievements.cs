using System.Collections.Generic;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Eon;
using UnityEngine;

namespace Assets.Scripts.Common
{
    /// <summary>
    /// Counts progress toward each achievement in UserConfig and unlocks it through GameServices
    /// once its goal from Data/AchievementsDB is reached. A reached achievement is not sent again,
    /// so an unlock made while offline is lost, as GameServices drops it.
    /// </summary>
    public class Achievements : Singleton<Achievements>
    {
        public struct AchievementProxy
        {
            public string id;
            public float goal;
        }

        private readonly Dictionary<string, float> _goals = new Dictionary<string, float>();

        /// <summary>
        /// Loads the goals; every id used below needs an entry in the database.
        /// </summary>
        public void Setup()
        {
            var file = Resources.Load<TextAsset>(LocalConfig.Achivements.Database);
            foreach (var item in FileEditor.LoadFromXml<List<AchievementProxy>>(file))
            {
                _goals[item.id] = item.goal;
            }
        }

        public void TakeFolding()
        {
            AddProgress("ach_folding", 1);
        }

        public void TakeBookmarkMoved()
        {
            AddProgress("ach_bookmark_moved", 1);
        }

        public void TakeSkeletonKey()
        {
            AddProgress("ach_skeleton_key", 1);
        }

        public void TakeTutorialComplete()
        {
            AddProgress("ach_tutorial_complete", 1);
        }

        /// <summary>
        /// The world is the zero-based index the callers pass, e.g. 0 gives "ach_world_opened_0".
        /// </summary>
        public void TakeWorldOpened(int world)
        {
            AddProgress("ach_world_opened_" + world, 1);
        }

        public void TakeBagOfPoints()
        {
            AddProgress("ach_bag_of_points", 1);
        }

        public void UpdateDistanceAchievment(int distance)
        {
            AddProgress("ach_distance", distance);
        }

        public void UpdateNightVisionAchievement()
        {
            AddProgress("ach_night_vision", 1);
        }

        public void UpdatePaperPress()
        {
            AddProgress("ach_paper_press", 1);
        }

        public void UpdateStickAchievement()
        {
            AddProgress("ach_stick", 1);
        }

        public void UpdateTeleportAchievment()
        {
            AddProgress("ach_teleport", 1);
        }

        public void UpdateTapOnPlayer()
        {
            AddProgress("ach_tap_on_player", 1);
        }

        /// <summary>
        /// Called once the world's story is fully collected; the world is passed as the callers
        /// number it.
        /// </summary>
        public void UpdateStoryCompleteAchievement(int world)
        {
            AddProgress("ach_story_complete_" + world, 1);
        }

        private void AddProgress(string id, float amount)
        {
            var goal = _goals[id];
            var progress = UserConfig.GetAchievmentProgress(id);
            if (progress >= goal)
                return;

            progress = System.Math.Min(progress + amount, goal);
            UserConfig.SetAchievmentProgress(id, progress);

            if (progress >= goal)
                GameServices.SendAchievement(id);
        }
    }
}
