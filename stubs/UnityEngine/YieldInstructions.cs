// Stand-in for the Unity engine API (YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation), written from the game's calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A value a coroutine yields to wait for something.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>Waits until Time.time has passed the given seconds from the yield.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    /// <summary>Resumes at the end of the frame, after LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>An engine job; a coroutine that yields it waits until it is done.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    /// <summary>A running routine; yielding it waits until it has finished.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal string _methodName;
        /// <summary>The routine and the nested IEnumerators it yielded, innermost on top.</summary>
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done;
        internal object _wait;
        /// <summary>The frame of the yield (for WaitForEndOfFrame: the frame whose end it waits for).</summary>
        internal int _waitFrame;
        internal float _waitUntil;
    }
}
