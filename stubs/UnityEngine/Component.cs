// Stand-in for the Unity engine API (UnityEngine.Component and UnityEngine.Behaviour), written from the game's calls.
namespace UnityEngine
{
    /// <summary>A part of a GameObject; the lookups go to its GameObject.</summary>
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return _gameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInParent<T>()
        {
            return _gameObject.GetComponentInParent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return _gameObject.GetComponentsInChildren<T>();
        }

        public void SendMessage(string methodName, object value)
        {
            _gameObject.SendMessage(methodName, new[] { value }, SendMessageOptions.RequireReceiver);
        }
    }

    /// <summary>A component that can be switched on and off; a MonoBehaviour gets OnEnable/OnDisable.</summary>
    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                (this as MonoBehaviour)?.UpdateLive();
            }
        }
    }
}
