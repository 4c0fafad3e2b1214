// Stand-in for the Unity engine API (WWW, AssetBundle), written from the game's calls.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Fetches a URL on a background task from the constructor on: http(s) through HttpClient,
    /// file:// from disk. A coroutine waits on isDone; a failure leaves its message in error.
    /// </summary>
    public sealed class WWW : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient();

        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly Task<byte[]> _task;
        private volatile float _progress;

        public WWW(string url)
        {
            _task = Task.Run(() => url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
                ? File.ReadAllBytesAsync(new Uri(url).LocalPath, _cancel.Token)
                : Download(url));
        }

        public bool isDone { get { return _task.IsCompleted; } }

        public float progress { get { return isDone ? 1f : _progress; } }

        /// <summary>The body once done without error, else null.</summary>
        public byte[] bytes { get { return _task.Status == TaskStatus.RanToCompletion ? _task.Result : null; } }

        /// <summary>Null while loading and on success.</summary>
        public string error
        {
            get
            {
                if (_task.IsCanceled)
                    return "aborted";
                return _task.IsFaulted ? _task.Exception.GetBaseException().Message : null;
            }
        }

        private async Task<byte[]> Download(string url)
        {
            using (var response = await Client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, _cancel.Token))
            {
                response.EnsureSuccessStatusCode();
                long? total = response.Content.Headers.ContentLength;
                using (var stream = await response.Content.ReadAsStreamAsync(_cancel.Token))
                using (var memory = new MemoryStream())
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, _cancel.Token)) > 0)
                    {
                        memory.Write(buffer, 0, read);
                        if (total > 0)
                            _progress = (float)memory.Length / total.Value;
                    }
                    return memory.ToArray();
                }
            }
        }

        /// <summary>Aborts a request still running.</summary>
        public void Dispose()
        {
            _cancel.Cancel();
        }
    }

    /// <summary>No real bundles exist here: a bundle made from any bytes holds no assets.</summary>
    public sealed class AssetBundle : Object
    {
        private AssetBundle()
        {
        }

        public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
        {
            return new AssetBundle();
        }

        /// <summary>The named asset of the type, or null when the bundle lacks it.</summary>
        public Object Load(string name, Type type)
        {
            return null;
        }
    }
}
