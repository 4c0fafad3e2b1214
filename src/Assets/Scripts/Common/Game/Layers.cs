using Assets.Scripts.Common.Etc;
using UnityEngine;

namespace Assets.Scripts.Common.Game
{
    /// <summary>
    /// Raycast masks of the physics layers that touches are routed by.
    /// </summary>
    public static class Layers
    {
        public static int GuiMask
        {
            get { return 1 << LayerMask.NameToLayer("GUI"); }
        }

        public static int TutorialMask
        {
            get { return 1 << LayerMask.NameToLayer("Tutorial"); }
        }

        public static int PuzzleMask
        {
            get { return 1 << LayerMask.NameToLayer("Puzzle"); }
        }

        public static int TouchColliderMask
        {
            get { return 1 << LayerMask.NameToLayer("TouchCollider"); }
        }

        /// <summary>
        /// Puts root and all its children, inactive ones included, on the layer.
        /// </summary>
        public static void SetLayerRecursively(GameObject root, int layer)
        {
            root.layer = layer;
            foreach (var child in root.transform.GetAllChildren())
            {
                child.gameObject.layer = layer;
            }
        }
    }
}
