/*
 * Sends console messages to Unity's Debug.Log; the format overload first builds the text with
 * string.Format.
 */
using UnityEngine;

namespace Eon
{
    /// <summary>
    /// Log of the developer console.
    /// </summary>
    public static class DevConsole
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }

        public static void Log(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }
    }
}
