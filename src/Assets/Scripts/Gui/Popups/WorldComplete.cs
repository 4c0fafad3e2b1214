using System.Collections.Generic;
using Assets.Scripts.Common.Analytics.Events;
using UnityEngine;

using Assets.Scripts.Gui.Popups.Common;
using Assets.Scripts.Platforms;

namespace Assets.Scripts.Gui.Popups
{
    /// <summary>
    /// Popup to congratulate player with world complete and allow to share info to facebook.
    /// </summary>
    public class WorldComplete : Popup
    {
        /// <summary>
        /// Key for dictionary from "Open" function.
        /// </summary>
        public const string WorldArgument = "World";

        /// <summary>
        /// Images for social network sharing.
        /// </summary>
        public Texture2D[] ShareImages;

        public Material[] ImageMaterials;

        /// <summary>
        /// Congratulation message.
        /// </summary>
        public TextMesh TextMesh;

        /// <summary>
        /// Text on sharing button.
        /// </summary>
        public TextMesh ShareTextMesh;

        /// <summary>
        /// Sharing button.
        /// </summary>
        public MeshRenderer Image;

        private int _world;

        public override void Opened(Dictionary<string, object> args)
        {
            _world = (int)args[WorldArgument];
            // The zero-based world gives a one-based key, e.g. world 2 reads
            // "world3_congratulations".
            var textKey = string.Format("world{0}_congratulations", _world + 1);
            TextMesh.text = LocaleManager.GetText(textKey);
            ShareTextMesh.text = LocaleManager.GetText("awards_share");
            // A null material is assigned when the world index or prefab array is invalid.
            Image.material = GetWorldMaterial(_world);
        }

        /// <summary>
        /// Find texture to represent received world number.
        /// </summary>
        /// <param name="world">Index of world.</param>
        /// <returns>Found message.</returns>
        private Texture2D GetShareImage(int world)
        {
            const int worldCount = 3;
            // A negative world index is not caught by this check and throws on the array access.
            if (world >= worldCount || ShareImages.Length < worldCount || ShareImages[world] == null)
            {
                Debug.LogError("PopupWorldOpening: worldNum index error. Check shareImages in prefab");
                return null;
            }

            return ShareImages[world];
        }

        private Material GetWorldMaterial(int world)
        {
            const int worldCount = 3;
            if (world >= worldCount || ImageMaterials.Length < worldCount || ImageMaterials[world] == null)
            {
                Debug.LogError("PopupWorldOpening: worldNum index error. Check shareImages in prefab");
                return null;
            }

            return ImageMaterials[world];
        }

        private void Share()
        {
            var title = LocaleManager.GetText("awards_fb_title");
            var descKey = string.Format("Facebook.World{0}Post", _world + 1);
            var desc = LocaleManager.GetText(descKey);

            var body = string.Format("{0}\n{1}", desc, "http://www.game.example");
            // Sharing stops silently when no image exists for the world, after the error has been
            // logged.
            var content = GetShareImage(_world);
            if (content == null)
            {
                return;
            }

            // Analytics is recorded only after the share call has been made.
            Ios.Share(title, body, content);
            Sharing.WorldShare(_world);
        }
    }
}
