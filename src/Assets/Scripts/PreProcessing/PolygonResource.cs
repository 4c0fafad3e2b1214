/*
 * Serializable data holders: a PolygonItem pairs a name and start and final 2D positions with a
 * list of polygons, and AnimationPolygons groups such items under an animation index and end
 * progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.PreProcessing
{
    [Serializable]
    public class PolygonItem
    {
        public string PaperpartName;
        public Vector2 StartPosition;
        public Vector2 FinalPosition;
        
        public List<List<Vector2>> Poligons = new List<List<Vector2>>();
    }
    
    [Serializable]
    public class AnimationPolygons
    {
        public int AnimationIndex;
        public int EndProgress;
        public readonly List<PolygonItem> PolygonItems = new List<PolygonItem>();
    }
}
