namespace Assets.Scripts.Common.Analytics.Events.Gameplay
{
    /// <summary>
    /// Tutorial step events: "Gameplay:Tutorial:Started:&lt;level id&gt;:&lt;step&gt;", and the same
    /// with Completed carrying the step's time in seconds.
    /// </summary>
    public static class Tutorial
    {
        /// <summary>
        /// World and level are zero-based.
        /// </summary>
        public static void Started(int world, int level, int step)
        {
            Create(EventNames.Gameplay.Tutorial.ActionStarted, world, level, step)
                .Send();
        }

        public static void Completed(int world, int level, int step, int time)
        {
            Create(EventNames.Gameplay.Tutorial.ActionCompleted, world, level, step)
                .Send(time);
        }

        private static DesignEvent Create(string action, int world, int level, int step)
        {
            return DesignEvent.Create(EventNames.Gameplay.Group, EventNames.Gameplay.Tutorial.Type)
                .Add(action, Utils.GetLevelId(world, level), step);
        }
    }
}
