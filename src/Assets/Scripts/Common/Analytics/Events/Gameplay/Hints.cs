using Assets.Scripts.Common.Config;

namespace Assets.Scripts.Common.Analytics.Events.Gameplay
{
    /// <summary>
    /// Hint events for the current level. Use: "Gameplay:HintUsed:&lt;hint&gt;:&lt;level id&gt;".
    /// Helpfulness, with the seconds since the lighting hint: "Gameplay:TypeHelpful:&lt;outcome&gt;:&lt;level id&gt;",
    /// where the outcome is reaching the next path or switching to the teleport hint.
    /// </summary>
    public static class Hints
    {
        public static void LightingUsed()
        {
            Create(EventNames.Gameplay.Hint.TypeUse, EventNames.Gameplay.Hint.Lighting)
                .Send();
        }

        public static void TeleportUsed()
        {
            Create(EventNames.Gameplay.Hint.TypeUse, EventNames.Gameplay.Hint.Teleport)
                .Send();
        }

        public static void SwitchedToTeleport(float spent)
        {
            Create(EventNames.Gameplay.Hint.TypeHelpful, EventNames.Gameplay.Hint.SwitchedToTeleport)
                .Send(spent);
        }

        public static void NextPathReached(float spent)
        {
            Create(EventNames.Gameplay.Hint.TypeHelpful, EventNames.Gameplay.Hint.NextPathReached)
                .Send(spent);
        }

        /// <summary>
        /// Config numbers are one-based, GetLevelId takes zero-based indices.
        /// </summary>
        private static DesignEvent Create(string type, string hint)
        {
            var levelId = Utils.GetLevelId(LocalConfig.WorldNo - 1, LocalConfig.LevelNo - 1);

            return DesignEvent.Create(EventNames.Gameplay.Group, type)
                .Add(hint, levelId);
        }
    }
}
