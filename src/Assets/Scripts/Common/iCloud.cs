/*
 * Wraps the iCloudManager key/value store in static calls and mirrors saved progress between it
 * and UserConfig. Init first subscribes to the manager's events, then enables the cloud, which
 * saves that choice and starts the manager's own init. When the manager reports a successful init,
 * every known level result, story page and tutorial key is requested and Initialized is raised.
 * Each non-empty value that comes back is routed by key prefix into UserConfig and then passed on
 * through DataReceived. Until both enabled and inited, all Set and Request calls are silently
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using UnityEngine;

namespace Assets.Scripts.Common
{
    public class iCloud : Singleton<iCloud>
    {
        #region Private Variables

        /// <summary>
        /// Set by Enable and saved through UserConfig.SaveCloudState; it starts false, so the first
        /// Enable(true) always goes through.
        /// </summary>
        private static bool _enabled;
        /// <summary>
        /// True only after the manager's init callback reports success; a failed init leaves it
        /// false, which keeps IsActive false.
        /// </summary>
        private static bool _inited;

        #endregion


        #region Public & Internal Methods

        public static event Action Initialized;
        public static event Action<string, string> DataReceived;

        /// <summary>
        /// Subscribing must come first: Enable can start the manager's init, and its callback would
        /// be missed if the handlers were not yet attached.
        /// </summary>
        public static void Init()
        {
            Subscribe();
            Enable(true);
        }

        public static void Set(string key, string value)
        {
            if (!IsActive())
                return;

            iCloudManager.Instance.setString(key, value);
        }

        public static void Set(string key, int value)
        {
            if (!IsActive())
                return;

            // Ints and bools are stored as strings, so readers get them back through stringValue;
            // a bool is stored as "True" or "False", which bool.TryParse in ParseBool accepts.
            iCloudManager.Instance.setString(key, value.ToString());
        }

        public static void Set(string key, bool value)
        {
            if (!IsActive())
                return;

            iCloudManager.Instance.setString(key, value.ToString());
        }

        public static void Set(string key, float value)
        {
            if (!IsActive())
                return;

            iCloudManager.Instance.setFloat(key, value);
        }

        public static void Set(string key, byte[] value)
        {
            if (!IsActive())
                return;

            iCloudManager.Instance.setData(key, value);
        }

        public static void Request(string key)
        {
            if (!IsActive())
                return;

            iCloudManager.Instance.requestDataForKey(key);
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// A repeat call with the current state returns before saving. The manager's init is
        /// started only when enabling and not yet inited, so re-enabling after a successful init
        /// does not start it again.
        /// </summary>
        private static void Enable(bool state)
        {
            if (_enabled == state)
                return;

            _enabled = state;
            UserConfig.SaveCloudState(_enabled);

            if (!_enabled || _inited)
                return;

            iCloudManager.Instance.init();
        }

        private static bool IsActive()
        {
            return _enabled && _inited;
        }

        private static void Subscribe()
        {
            iCloudManager.OnCloundInitAction += OnCloundInitAction;
            iCloudManager.OnCloudDataReceivedAction += OnCloudDataReceivedAction;
        }

        private static void Unsubscribe()
        {
            iCloudManager.OnCloundInitAction -= OnCloundInitAction;
            iCloudManager.OnCloudDataReceivedAction -= OnCloudDataReceivedAction;
        }

        /// <summary>
        /// _inited is set before the requests are sent because each Request goes through IsActive;
        /// in the reverse order, every request would be dropped.
        /// </summary>
        private static void OnCloundInitAction(ISN_Result result)
        {
            _inited = result.IsSucceeded;
            if (!_inited)
                return;

            RequestAllDataFromCloud();
            CallInitialized();
        }

        /// <summary>
        /// The handler processes stringValue only, so values written with the float or byte[]
        /// overloads of Set reach ProcessCloudData only as their string form.
        /// </summary>
        private static void OnCloudDataReceivedAction(iCloudData data)
        {
            if (data.IsEmpty)
                return;

            ProcessCloudData(data.key, data.stringValue);
            CalldataReceived(data.key, data.stringValue);
        }

        private static void RequestAllDataFromCloud()
        {
            RequestLevelResults();
            RequestStories();
            RequestTutorials();
        }

        /// <summary>
        /// The prefixes are checked in order. A key matching none of them is not restored, but it
        /// is still raised through DataReceived.
        /// </summary>
        private static void ProcessCloudData(string key, string data)
        {
            if (key.StartsWith("LevelResult"))
                RestoreLevelResults(key, data);
            else if (key.StartsWith("Story"))
                RestoreStories(key, data);
            else if (key.StartsWith("Tutorial"))
                RestoreTutorial(key, data);
        }

        private static void RequestLevelResults()
        {
            // Worlds 0 to 2 and levels 0 to 19 give 3 × 20 = 60 requests, one for each key built
            // by UserConfig.GetLevelResultKey.
            for (var worldNo = 0; worldNo < 3; worldNo++)
            {
                for (var levelNo = 0; levelNo < 20; levelNo++)
                {
                    string key = UserConfig.GetLevelResultKey(worldNo, levelNo);
                    Request(key);
                }
            }
        }

        private static void RequestStories()
        {
            IEnumerable<string> storyPageNames = GetStoryKeys();
            foreach (string pageName in storyPageNames)
                Request(pageName);
        }

        private static void RequestTutorials()
        {
            IEnumerable<string> keys = GetTutorialKeys();
            foreach (string key in keys)
                Request(key);
        }

        private static void RestoreLevelResults(string key, string data)
        {
            string levelResultKey = UserConfig.KeyWithoutPrefix(key);
            UserConfig.MergeLevelResults(levelResultKey, data);
        }

        private static void RestoreStories(string key, string data)
        {
            bool value;
            // An unparsable value is logged by ParseBool and skipped, so the local story state
            // stays unchanged.
            if (!ParseBool(data, out value))
                return;

            string pageName = UserConfig.KeyWithoutPrefix(key);
            UserConfig.SaveStoryPageState(pageName, value, false);
        }

        private static void RestoreTutorial(string key, string data)
        {
            bool value;
            if (!ParseBool(data, out value))
                return;

            string tutorialName = UserConfig.KeyWithoutPrefix(key);
            UserConfig.SaveTutorialComplete(tutorialName, value, false);
        }

        private static IEnumerable<string> GetStoryKeys()
        {
            // Story worlds are counted from 1 to 3, unlike the 0-based world numbers in
            // RequestLevelResults. The query is lazy, so StoryContainer is read when
            // RequestStories enumerates it.
            return Enumerable.Range(1, 3)
                             .SelectMany(worldNo => StoryContainer.GetPageToWorld(worldNo))
                             .Select(page => page.PageName)
                             .Select(pageName => UserConfig.GetStoryKey(pageName));
        }

        private static IEnumerable<string> GetTutorialKeys()
        {
            var tutorialNames = new[]
                                    {
                                        "3_1",
                                        "3_2"
                                    };

            return tutorialNames.Select(name => UserConfig.GetTutorialKey(name));
        }

        /// <summary>
        /// On failure, TryParse leaves result false. The callers return before using it.
        /// </summary>
        private static bool ParseBool(string data, out bool result)
        {
            if (bool.TryParse(data, out result))
                return true;

            Debug.LogError("iCloud: invalid bool value");
            return false;
        }

        private static void CallInitialized()
        {
            // The null check covers the case where no handler is attached; raising a null event
            // would throw.
            if (Initialized == null)
                return;

            Initialized();
        }

        private static void CalldataReceived(string key, string value)
        {
            if (DataReceived == null)
                return;

            DataReceived(key, value);
        }

        private void OnDestroy()
        {
            // This is an instance callback that removes the static handlers. It skips
            // unsubscribing when iCloudManager reports no instance.
            if (!iCloudManager.HasInstance)
                return;

            Unsubscribe();
        }

        #endregion
    }
}
