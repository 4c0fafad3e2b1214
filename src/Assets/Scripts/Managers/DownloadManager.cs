/*
 * Downloads a URL's bytes in a coroutine on the singleton and reports through DataCallbacks:
 * progress about once a second while waiting, then either an error or the loaded data. Download
 * returns the coroutine so that CancelDownload can stop it.
 */
using System.Collections;
using UnityEngine;
using Assets.Scripts.Common.Etc;

namespace Assets.Scripts.Managers
{
    public class DownloadManager : Singleton<DownloadManager> 
    {
	    public Coroutine Download(string url, DataCallbacks callbacks) 
        {
            return StartCoroutine(LoadBundle(url, callbacks));
        }

        public void CancelDownload(Coroutine coroutine)
        {
            StopCoroutine(coroutine);
        }

        private static IEnumerator LoadBundle(string url, DataCallbacks callbacks)
        {
            using (var www = new WWW(url))
            {
                while (!www.isDone)
                {
                    callbacks.Progress(www.progress);
                    // Progress is polled at one-second intervals, so completion is noticed up to a
                    // second late.
                    yield return new WaitForSeconds(1.0f);
                }

                if (!string.IsNullOrEmpty(www.error))
                {
                    callbacks.Error(www.error);
                    yield break;
                }

                var data = www.bytes;
                if (data == null)
                {
                    callbacks.Error("Empty data");
                    yield break;
                }
                
                callbacks.DataLoaded(data);
            }
        }
    }
}
