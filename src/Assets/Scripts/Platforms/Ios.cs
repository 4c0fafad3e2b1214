using UnityEngine;

namespace Assets.Scripts.Platforms
{
    /// <summary>
    /// Shares the title, the text and the image through the native share sheet.
    /// </summary>
    public static class Ios
    {
        public static void Share(string title, string text, Texture2D image)
        {
            UM_ShareUtility.ShareMedia(title, text, image);
        }
    }
}
