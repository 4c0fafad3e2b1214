namespace Assets.Scripts.Common.Etc
{
    /// <summary>
    /// Singleton for plain classes (not components): the instance is created on the first lookup
    /// and kept for the rest of the run.
    /// </summary>
    public abstract class NonScriptableSingleton<T> where T : class, new()
    {
        private static T _instance;

        public static T instance
        {
            get
            {
                if (_instance == null)
                    _instance = new T();

                return _instance;
            }
        }
    }
}
