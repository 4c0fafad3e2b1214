/*
 * Downloads a world bundle while showing its progress. Opened starts the download and stops the
 * screen from sleeping until Closed restores it. The callback gets true on load and false on
 * error, and the popup closes either way. Cancel, also reached through Back, stops the download
 * and closes without invoking the callback.
 */
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Gui.Popups.Common;
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.Gui.Popups
{
    public class Download : Popup
    {
        public const string WorldArgument = "World";
        public const string CallbackArgument = "Callback";

        public TextMesh Title;
        public TextMesh Progress;

        private Coroutine _downloadCoroutine;

        public override void Opened(Dictionary<string, object> args)
        {
            // The argument is zero-based; world 0 is requested as world 1.
            var world = (int) args[WorldArgument] + 1;
            var callback = args[CallbackArgument] as System.Action<bool>;
            Title.text = LocaleManager.GetText("download_loading");
            
            // Closed restores the system setting on every close path, including cancel.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            BundleCallbacks bundleCallbacks = new BundleCallbacks()
            {
                OnProgress = (float value) =>
                    {
                        // Progress from 0 to 1 is truncated to a percentage, e.g. 0.457 shows "45
                        // %".
                        Progress.text = string.Format("{0} %", (int)(value * 100));
                    },
                OnLoad = (AssetBundle _) =>
                    {
                       Actions.Exec(callback, true);
                       Close();
                    },
                OnError = (string error) =>
                    {
                        Actions.Exec(callback, false);
                        Close();
                    }
            };

            _downloadCoroutine = ResourceManager.DownloadWorld(world, bundleCallbacks);
        }

        public override void Closed()
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }

        public void Cancel()
        {
            // Uses the coroutine stored in Opened to identify which download to cancel.
            ResourceManager.CancelDownloadWorld(_downloadCoroutine);
            Close();
        }

        protected override void Back()
        {
            Cancel();
        }
    }
}
