// Stand-in for the Unity engine API (UnityEngine.MonoBehaviour), written from the game's calls.
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// A game script. The engine calls its messages (Awake, OnEnable, Start, Update, ...) by name,
    /// private ones included; see World for the frame order.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;
        /// <summary>OnEnable was called and OnDisable not yet.</summary>
        internal bool _live;

        /// <summary>Runs the routine at once up to its first yield, then once a frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return World.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var method = World.FindMethod(GetType(), methodName, 0);
            if (method is null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return World.StartCoroutine(this, (IEnumerator)method.Invoke(this, null), methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            World.StopCoroutines(this, co => co._routine == routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            World.StopCoroutines(this, co => co == routine);
        }

        public void StopCoroutine(string methodName)
        {
            World.StopCoroutines(this, co => co._methodName == methodName);
        }

        public void StopAllCoroutines()
        {
            World.StopCoroutines(this, null);
        }

        /// <summary>Calls the method by name once the time has passed.</summary>
        public void Invoke(string methodName, float time)
        {
            World.Invokes.Add((this, methodName, Time.time + time));
        }

        /// <summary>Awake the first time its object is active, then OnEnable if enabled.</summary>
        internal void Wake()
        {
            if (!_gameObject.activeInHierarchy)
                return;
            if (!_awoken)
            {
                _awoken = true;
                World.Send(this, "Awake", null);
            }
            UpdateLive();
        }

        /// <summary>Sends OnEnable or OnDisable when enabled-and-active changed.</summary>
        internal void UpdateLive()
        {
            bool live = _enabled && _awoken && !_destroyed && !_gameObject._asset && _gameObject.activeInHierarchy;
            if (live == _live)
                return;
            _live = live;
            World.Send(this, live ? "OnEnable" : "OnDisable", null);
        }
    }
}
