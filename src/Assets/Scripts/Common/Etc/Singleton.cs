/*
 * Gives each subclass type one lazily found scene instance: the first access searches with
 * FindObjectOfType and caches the result, and quitting clears the cache.
 */
using UnityEngine;

namespace Assets.Scripts.Common.Etc
{
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T _instance;

        public static T instance
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType(typeof(T)) as T;

                return _instance;
            }
        }

        protected virtual void OnApplicationQuit()
        {
            _instance = null;
        }
    }
}
