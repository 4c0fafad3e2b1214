// Stand-in for the Unity engine API (UnityEngine.LayerMask), written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers, then the project's own (the names the game asks for), whose numbers live in
        // project settings that are not in the repository, so they get fixed numbers from 8 up.
        private static readonly Dictionary<string, int> _layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
            { "GUI", 8 }, { "Tutorial", 9 }, { "Puzzle", 10 }, { "TouchCollider", 11 },
        };

        /// <summary>The layer's number, or -1 for an unknown name.</summary>
        public static int NameToLayer(string layerName)
        {
            int layer;
            return layerName != null && _layers.TryGetValue(layerName, out layer) ? layer : -1;
        }
    }
}
