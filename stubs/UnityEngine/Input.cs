// Stand-in for the Unity engine API (Input, Touch, TouchPhase, KeyCode), written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Touches and keys that the host queued for the next frame, seen during that one frame. The host
    /// has no mouse: no button is ever down and the pointer stays at the origin.
    /// </summary>
    public sealed class Input
    {
        internal static readonly List<Touch> NextTouches = new List<Touch>();
        internal static readonly List<KeyCode> NextKeys = new List<KeyCode>();
        private static Touch[] _touches = new Touch[0];
        private static KeyCode[] _keys = new KeyCode[0];
        private static Gyroscope _gyro;

        /// <summary>When false, only the first touch of a frame is seen.</summary>
        public static bool multiTouchEnabled { get; set; } = true;

        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }

        public static Gyroscope gyro
        {
            get { return _gyro ?? (_gyro = new Gyroscope()); }
        }

        public static int touchCount
        {
            get { return _touches.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])_touches.Clone(); }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Array.IndexOf(_keys, key) >= 0;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }

        internal static void BeginFrame()
        {
            int count = multiTouchEnabled ? NextTouches.Count : Math.Min(1, NextTouches.Count);
            _touches = NextTouches.GetRange(0, count).ToArray();
            _keys = NextKeys.ToArray();
            NextTouches.Clear();
            NextKeys.Clear();
        }

        internal static void Reset()
        {
            BeginFrame();
            multiTouchEnabled = true;
            _gyro = null;
        }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public float deltaTime { get; set; }

        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public enum KeyCode
    {
        Escape = 27,
    }
}
