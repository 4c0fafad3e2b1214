using System.Diagnostics;
using System.Linq;
using System.Threading;
using Assets.Scripts;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Managers;
using Eon;
using UnityEngine;
using UnityEngine.StandIn;

namespace Start
{
    /// <summary>
    /// The engine's part of opening the game: the first scene's objects, then the frames.
    /// </summary>
    public static class FirstScene
    {
        /// <summary>Ten seconds of frames.</summary>
        public const int MaxFrames = 600;

        public static bool MenuAsked
        {
            get { return Engine.LoadedLevels.Contains((int) SceneID.Menu); }
        }

        /// <summary>
        /// One object kept across scenes with the services that EntryPoint's chain looks up
        /// (GlobalTimeLogger first, so it starts before EntryPoint), and the EntryPoint.
        /// </summary>
        public static void Create()
        {
            var global = new GameObject("Global");
            global.AddComponent<GlobalObject>();
            global.AddComponent<GlobalTimeLogger>();
            global.AddComponent<UnityEventGeneration>();
            global.AddComponent<DownloadManager>();
            var fade = new GameObject("Fade");
            fade.transform.parent = global.transform;
            fade.SetActive(false);
            global.AddComponent<ModernUI>().fadeRenderer = fade.AddComponent<MeshRenderer>();

            new GameObject("EntryPoint").AddComponent<EntryPoint>();
        }

        /// <summary>
        /// Steps frames at 60 a second of real time, as a device does, so that a download (which
        /// runs in the background) has the time it would have there, until the condition holds or
        /// maxFrames have run.
        /// </summary>
        public static bool Run(System.Func<bool> until, int maxFrames = MaxFrames)
        {
            var clock = Stopwatch.StartNew();
            for (int frame = 1; frame <= maxFrames && !until(); frame++)
            {
                Engine.Step();
                int ahead = frame * 1000 / 60 - (int) clock.ElapsedMilliseconds;
                if (ahead > 0)
                    Thread.Sleep(ahead);
            }
            return until();
        }
    }
}
