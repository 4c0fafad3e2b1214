using UnityEngine;

namespace Assets.Scripts.Platforms
{
    /// <summary>
    /// Share is a no-op here.
    /// </summary>
    public static class Ios
    {
        public static void Share(string title, string text, Texture2D image)
        {
        }
    }
}
