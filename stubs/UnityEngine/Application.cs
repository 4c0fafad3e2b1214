// Stand-in for the Unity engine API (Application, NetworkReachability, RuntimePlatform, SystemLanguage), written from the game's calls.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>The running program: data folder, language, level loads, URLs and quitting, recorded for the host.</summary>
    public sealed class Application
    {
        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>GAME_DATA_DIR when set, else a folder beside the program; created when missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(AppContext.BaseDirectory, "PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>GAME_LANGUAGE (a SystemLanguage name) when set, else English.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                SystemLanguage language;
                return Enum.TryParse(Environment.GetEnvironmentVariable("GAME_LANGUAGE"), true, out language)
                    && Enum.IsDefined(typeof(SystemLanguage), language) ? language : SystemLanguage.English;
            }
        }

        /// <summary>Set by the host; NotReachable until it says otherwise.</summary>
        public static NetworkReachability internetReachability { get; internal set; }

        /// <summary>The level is recorded; at the end of the frame the old objects go and OnLevelWasLoaded is sent.</summary>
        public static void LoadLevel(int index)
        {
            World.LoadLevel(index);
        }

        public static void OpenURL(string url)
        {
            World.OpenedUrls.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            World.QuitRequested = true;
            World.Quit();
        }
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public enum RuntimePlatform
    {
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34,
        Turkish = 37,
    }
}
