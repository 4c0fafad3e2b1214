// Stand-in for the Unity engine: the host's side (not Unity API) - start over, step frames, feed input, register prefabs, read what the game asked for.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// What a host (the start program or a test) does in place of the engine's player loop. Nothing
    /// runs between calls: each Step is one frame of 1/60 s.
    /// </summary>
    public static class Engine
    {
        /// <summary>Levels passed to Application.LoadLevel, in order.</summary>
        public static IReadOnlyList<int> LoadedLevels
        {
            get { return World.LoadedLevels; }
        }

        /// <summary>URLs passed to Application.OpenURL, in order.</summary>
        public static IReadOnlyList<string> OpenedUrls
        {
            get { return World.OpenedUrls; }
        }

        /// <summary>Whether the game called Application.Quit.</summary>
        public static bool QuitRequested
        {
            get { return World.QuitRequested; }
        }

        /// <summary>
        /// A fresh world: every object is gone (OnDisable and OnDestroy sent), time is 0, no input or
        /// registered prefab, nothing recorded, default screen, no internet, PlayerPrefs read again
        /// from the current GAME_DATA_DIR, Random seeded with 0.
        /// </summary>
        public static void Reset()
        {
            World.Reset();
            Input.Reset();
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            SetInternetReachability(NetworkReachability.NotReachable);
            PlayerPrefs.Reload();
            Random.InitState(0);
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                World.Step();
        }

        /// <summary>Steps until the condition holds (checked before each frame) or maxFrames have run.</summary>
        public static bool StepUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                World.Step();
            }
            return condition();
        }

        /// <summary>
        /// What Resources.Load returns for the path. A GameObject leaves the world and becomes a prefab
        /// asset (never updated nor found; Instantiate makes live, active copies); build it inactive so
        /// that none of its messages run.
        /// </summary>
        public static void RegisterPrefab(string path, Object prefab)
        {
            var go = prefab as GameObject;
            if (!(go is null))
            {
                go.SetActive(false);
                var objects = new List<GameObject>();
                World.Collect(go, objects);
                foreach (var g in objects)
                    g._asset = true;
                World.Objects.RemoveAll(g => g._asset);
                go._activeSelf = true;
            }
            World.Assets[path] = prefab;
        }

        /// <summary>A touch seen during the next frame.</summary>
        public static void AddTouch(Touch touch)
        {
            Input.NextTouches.Add(touch);
        }

        /// <summary>A key pressed in the next frame (Input.GetKeyDown).</summary>
        public static void PressKey(KeyCode key)
        {
            Input.NextKeys.Add(key);
        }

        public static void SetInternetReachability(NetworkReachability reachability)
        {
            Application.internetReachability = reachability;
        }

        /// <summary>The app goes to the background (true) or comes back (false): OnApplicationPause.</summary>
        public static void Pause(bool paused)
        {
            World.Broadcast("OnApplicationPause", new object[] { paused });
        }

        /// <summary>The platform closes the app: OnApplicationQuit, then PlayerPrefs are saved.</summary>
        public static void Quit()
        {
            World.Quit();
        }
    }
}
