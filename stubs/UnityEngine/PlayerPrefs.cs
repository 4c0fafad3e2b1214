// Stand-in for the Unity engine API (UnityEngine.PlayerPrefs), written from the game's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Ints, floats and strings by key, read on first use from PlayerPrefs.txt in
    /// Application.persistentDataPath and written there by Save (and at quit): one line a key,
    /// "type TAB key TAB value", key and value URI-escaped.
    /// </summary>
    public sealed class PlayerPrefs
    {
        private static Dictionary<string, object> _values;

        /// <summary>
        /// In this stub the prefs are kept in a plain text file in the data folder. Unity instead
        /// keeps them in a platform store, such as the registry on Windows or a plist file on
        /// macOS.
        /// </summary>
        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values != null)
                    return _values;
                _values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var parts = line.Split('\t');
                        var key = Uri.UnescapeDataString(parts[1]);
                        var value = Uri.UnescapeDataString(parts[2]);
                        if (parts[0] == "int")
                            _values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                        else if (parts[0] == "float")
                            _values[key] = float.Parse(value, CultureInfo.InvariantCulture);
                        else
                            _values[key] = value;
                    }
                }
                return _values;
            }
        }

        /// <summary>Drops the cache, so the next use reads the file of the current data folder.</summary>
        internal static void Reload()
        {
            _values = null;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is float ? (float)value : defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Values)
            {
                string type = pair.Value is int ? "int" : pair.Value is float ? "float" : "string";
                string value = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                lines.Add(type + "\t" + Uri.EscapeDataString(pair.Key) + "\t" + Uri.EscapeDataString(value));
            }
            // Ordinal sorting makes the same keys and values always give the same file, whatever
            // order they were set in. Unity does not write such a file.
            lines.Sort(StringComparer.Ordinal);
            File.WriteAllLines(FilePath, lines);
        }
    }
}
