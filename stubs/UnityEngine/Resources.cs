// Stand-in for the Unity engine API (Resources and TextAsset), written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Assets by path: what the host registered, else a text file under the program's Resources folder
    /// (any extension), else a blank placeholder of an asked art type; prefabs only when registered.
    /// </summary>
    public sealed class Resources
    {
        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        /// <summary>The registered assets of the type in the folder, by path.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var prefix = path.TrimEnd('/') + "/";
            var paths = new List<string>(World.Assets.Keys);
            paths.Sort(StringComparer.Ordinal);
            var found = new List<T>();
            foreach (var key in paths)
                if (key.StartsWith(prefix, StringComparison.Ordinal) && World.Assets[key] is T asset)
                    found.Add(asset);
            return found.ToArray();
        }

        /// <summary>Nothing is held beyond what the game references, so the operation is done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true };
        }

        private static Object Load(string path, Type type)
        {
            Object asset;
            if (World.Assets.TryGetValue(path, out asset))
                return type.IsInstanceOfType(asset) ? asset : null;
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                var file = FindFile(path);
                if (!(file is null))
                    return new TextAsset(File.ReadAllBytes(file)) { _name = Path.GetFileName(path) };
            }
            if (type == typeof(Object) || type == typeof(GameObject) || type == typeof(TextAsset) || type.IsAbstract || typeof(Component).IsAssignableFrom(type))
                return null;
            var art = (Object)Activator.CreateInstance(type, true);
            art._name = Path.GetFileName(path);
            return art;
        }

        private static string FindFile(string path)
        {
            var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var folder = Path.GetDirectoryName(full);
            if (!Directory.Exists(folder))
                return null;
            var name = Path.GetFileName(full);
            var files = Directory.GetFiles(folder, name + ".*");
            Array.Sort(files, StringComparer.Ordinal);
            return Array.Find(files, f => Path.GetFileNameWithoutExtension(f) == name);
        }
    }

    /// <summary>A text file from Resources.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes;
        }

        /// <summary>The bytes as UTF-8, without a byte order mark.</summary>
        public string text
        {
            get { return Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF'); }
        }

        public byte[] bytes
        {
            get { return _bytes; }
        }
    }
}
