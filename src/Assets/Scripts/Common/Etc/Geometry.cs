/*
 * Turns meshes or loose points into convex polygons on the horizontal x–z plane and tests points,
 * polygons and circles against them. Both builders run one Graham scan: take the leftmost point,
 * sort the rest by angle around it, then keep a stack that drops right turns. Rotate's sign
 * separates left turns from right turns, so hulls wind in left-turn order, which the containment
 * and circle tests assume. A polygon's y holds world z.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.PreProcessing;
using UnityEngine;

namespace Assets.Scripts.Common.Etc
{
    public static class Geometry
    {
        /// <summary>
        /// Builds one convex hull per mesh, in the order the meshes are enumerated. A mesh with fewer
        /// than two vertices left after merging is skipped.
        /// </summary>
        public static List<List<Vector2>> CreatePolygon(Transform transform, IEnumerable<Mesh> meshes)
        {
            var polygons = new List<List<Vector2>>();
            foreach (var mesh in meshes)
            {
                var vertices = new List<Vector2>();

                foreach (var position in mesh.vertices)
                {
                    var point = transform.TransformPoint(position);
                    // For a mesh whose name contains "sub", the point moves by the world position
                    // of the child with exactly that name (the last match wins, none gives zero)
                    // and then back by this transform's position.
                    if (mesh.name.Contains("sub"))
                    {
                        var subPosition = Vector3.zero;
                        for (var i = 0; i < transform.childCount; i++)
                        {
                            var sub = transform.GetChild(i);
                            if (sub.name == mesh.name)
                            {
                                subPosition = sub.position;
                            }
                        }

                        point += subPosition;
                        point -= transform.position;
                    }

                    // Rounded world x and z become the 2D point, so height is dropped.
                    var vertex = new Vector2((float)Math.Round(point.x, 2), (float)Math.Round(point.z, 2));
                    var match = false;
                    for(var i = 0; i < vertices.Count; i++)
                    {
                        // Vertices within 5 units of one already kept are merged away: with (0,0)
                        // kept, (3,4) at distance 5 stays, while (3,3.9) at about 4.92 is dropped.
                        if((vertices[i].x == vertex.x && vertices[i].y == vertex.y) || (Vector2.Distance(vertex, vertices[i]) < 5f))
                        {
                            match = true;
                        }
                    }
                    if(!match)
                        vertices.Add(vertex);
                }

                // A mesh that merges to fewer than two vertices (all within 5 units, or none) has
                // no outline and gives no polygon.
                if (vertices.Count < 2)
                    continue;
                
                var list = new List<Vector2>();
                // The pivot is the point with the smallest x, the earliest on ties; at index 0 it
                // is the origin for the angle sort and the scan.
                var lower = 0;

                for (var i = 1; i < vertices.Count; i++)
                {
                    if (vertices[lower].x > vertices[i].x)
                    {
                        lower = i;
                    }
                }

                var temp = vertices[lower];
                vertices.Remove(temp);
                vertices.Insert(0, temp);

                // Insertion sort by angle around the pivot: Rotate(p, b, c) equals the cross
                // product of b−p and c−p, so a negative value means c is clockwise of b and the
                // two swap.
                for (var i = 2; i < vertices.Count; i++)
                {
                    for (var j = i; j > 1 && Rotate(vertices[0], vertices[j - 1], vertices[j]) < 0; j--)
                    {
                        var tt = vertices[j - 1];
                        vertices.RemoveAt(j - 1);
                        vertices.Insert(j, tt);
                    }
                }

                list.Add(vertices[0]);
                list.Add(vertices[1]);

                // Pops the top of the stack while it and the new point turn right; a zero turn
                // does not pop, so collinear points on a hull edge stay.
                for (var i = 2; i < vertices.Count; i++)
                {
                    while (Rotate(list[list.Count - 2], list[list.Count - 1], vertices[i]) < 0)
                    {
                        list.RemoveAt(list.Count - 1);
                    }
                    list.Add(vertices[i]);
                }

                polygons.Add(list);
            }

            return polygons;
        }


        /// <summary>
        /// Draws the closed outline, last point joined to the first, as debug lines at world y 0
        /// with the 2D y mapped to z, each lasting 3 seconds.
        /// </summary>
        public static void DrawPolygon(List<Vector2> polygon, Color color)
        {
            for (var i = 0; i < polygon.Count; i++)
            {
                Vector3 a;
                Vector3 b;
                if (i == polygon.Count - 1)
                {
                    a = new Vector3(polygon[i].x, 0, polygon[i].y);
                    b = new Vector3(polygon[0].x, 0, polygon[0].y);
                }
                else
                {
                    a = new Vector3(polygon[i].x, 0, polygon[i].y);
                    b = new Vector3(polygon[i+1].x, 0, polygon[i+1].y);
                }
                
                Debug.DrawLine(a, b, color, 3);
            }
        }

        /// <summary>
        /// Same hull scan with no transform, rounding or merging. It reorders the caller's list in
        /// place, needs at least two points for the indexing of points[1], and always returns
        /// exactly one polygon.
        /// </summary>
        public static List<List<Vector2>> CreatePolygonFromPoints(List<Vector2> points)
        {
            var polygons = new List<List<Vector2>>();
            {
                var list = new List<Vector2>();
                var lower = 0;

                for (var i = 1; i < points.Count; i++)
                {
                    if (points[lower].x > points[i].x)
                    {
                        lower = i;
                    }
                }

                var temp = points[lower];
                points.Remove(temp);
                points.Insert(0, temp);

                for (var i = 2; i < points.Count; i++)
                {
                    for (var j = i; j > 1 && Rotate(points[0], points[j - 1], points[j]) < 0; j--)
                    {
                        var tt = points[j - 1];
                        points.RemoveAt(j - 1);
                        points.Insert(j, tt);
                    }
                }

                list.Add(points[0]);
                list.Add(points[1]);

                for (var i = 2; i < points.Count; i++)
                {
                    while (Rotate(list[list.Count - 2], list[list.Count - 1], points[i]) < 0)
                    {
                        list.RemoveAt(list.Count - 1);
                    }
                    list.Add(points[i]);
                }

                polygons.Add(list);
            }
            return polygons;
        }

        /// <summary>
        /// Cross product of b−a and c−b: positive for a left turn, negative for a right turn, zero
        /// when collinear. With a=(0,0) and b=(1,0), c=(1,1) gives 1 and c=(1,−1) gives −1.
        /// </summary>
        private static float Rotate(Vector2 a, Vector2 b, Vector2 c)
        {
            return (b.x - a.x) * (c.y - b.y) - (b.y - a.y) * (c.x - b.x);
        }

        public static bool IsPointInPolygons(IEnumerable<List<Vector2>> 
            polygons, 
            Vector2 point)
        {
            return polygons.Any(poly => IsPointInPolygon(poly.ToArray(), point));
        }

        /// <summary>
        /// Inside means left of or on every edge, wrapping from the last vertex to the first, which
        /// is exact only for convex left-turn polygons. For the square (0,0),(1,0),(1,1),(0,1), the
        /// point (0.5,−1) scores −1 on the first edge and fails. An empty array returns true.
        /// </summary>
        public static bool IsPointInPolygon(Vector2[] poligon, Vector2 point)
        {
            for (int i = poligon.Length, j = 0; j < i; j++)
            {
                Vector2 a = poligon[j];
                Vector2 b = poligon[(j + 1) % i];

                if (Rotate(a, b, point) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tests the point against the polygons the controller returns for this animation index.
        /// </summary>
        public static bool IsPointInAnimationArea(int animIndex, Vector2 point)
        { 
            var animationPolies = Singleton<AutoGetDataController>.instance.CheckPointInEndStateInAnimation(animIndex);

            return IsPointInPolygons(animationPolies, point);
        }

        /// <summary>
        /// Min and max of each vertex's dot product with the axis; polygon[0] seeds both, so the
        /// polygon must not be empty.
        /// </summary>
        private static void PolygonProjection(Vector2 axis, IList<Vector2> polygon, out float min, out float max)
        {
            // Get the projection of the polygon
            min = max = Vector2.Dot(polygon[0], axis);
            var bufferResult = polygon.Select(point => Vector2.Dot(point, axis));

            foreach (var distance in bufferResult)
            {
                if (distance < min)
                {
                    min = distance;
                }
                else if (distance > max)
                {
                    max = distance;
                }
            }
        }

        /// <summary>
        /// Positive only when the intervals are apart: [0,1] vs [3,4] gives 3−1=2, [3,4] vs [0,1]
        /// gives 3−1=2, and [0,2] vs [1,3] gives 0−3=−3.
        /// </summary>
        private static float IntervalDistance(float minA, float maxA, float minB, float maxB)
        {
            // Calculate the distance between [minA, maxA] and [minB, maxB]
            return maxA < minB ? minB - maxA : minA - maxB;
        }

        /// <summary>
        /// Separating-axis test over every pair of polygons, returning true on the first
        /// overlapping pair. The axes are the normals of each polygon's own closed outline.
        /// </summary>
        public static bool IsPolygonsOverlap(List<List<Vector2>> polygons1, List<List<Vector2>> polygons2)
        {
            foreach (var polygon1 in polygons1)
            {
                foreach (var polygon2 in polygons2)
                {
                    var isOverlap = true;

                    // Loop over the axes
                    var bufferPolygon1 = polygon1.ToList();
                    var bufferPolygon2 = polygon2.ToList();
                    // Edges of both closed outlines; their normals are the candidate separating
                    // axes.
                    var edges = bufferPolygon1.Select((point, i) => bufferPolygon1[(i + 1) % bufferPolygon1.Count] - point)
                        .Concat(bufferPolygon2.Select((point, i) => bufferPolygon2[(i + 1) % bufferPolygon2.Count] - point));
                    foreach (var edge in edges)
                    {
                        // Edge normal
                        var edgeNormal = new Vector2(-edge.y, edge.x);
                        edgeNormal.Normalize();

                        // Project the points
                        float minA;
                        float maxA;
                        PolygonProjection(edgeNormal, bufferPolygon1, out minA, out maxA);
                        float minB;
                        float maxB;
                        PolygonProjection(edgeNormal, bufferPolygon2, out minB, out maxB);

                        // Stop
                        if (IntervalDistance(minA, maxA, minB, maxB) > 0)
                        {
                            // Only a positive gap separates, so touching polygons count as
                            // overlapping; one such axis clears the pair.
                            isOverlap = false;
                            break;
                        }
                    }

                    if (isOverlap)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Walks each edge from the previous vertex to the current one, starting with
        /// last-to-first. It returns true once a vertex or an edge's closest point lies within the
        /// radius, and false once the centre lies beyond the radius on an edge's outer side.
        /// Otherwise it gives the verdict of the vertex nearest the centre.
        /// </summary>
        private static bool IsPolygonIntersectCircle(IList<Vector2> polygon, Vector2 circleCenter, float circleRadius)
        {
            float squareRadius = circleRadius * circleRadius;
            var polyPoint1 = polygon[polygon.Count - 1];
            var minDistanceSqrt = float.MaxValue;
            var intersecting = false;
            var intFace = -1;
            var intersectAtVertex = false;

            for (var i = 0; i < polygon.Count; i++)
            {
                var polyPoint0 = polyPoint1;
                polyPoint1 = polygon[i];

                var dir01 = circleCenter - polyPoint0;
                // Squared distance from the edge start to the centre minus the squared radius;
                // zero or less means the vertex is inside the circle.
                var distanceSqrt = dir01.SqrMagnitude() - squareRadius;

                // Is point 0 within the circle?
                if (distanceSqrt <= 0)
                {
                    return true;
                }

                var intersectVerticalDir = false;
                var dir10 = polyPoint1 - polyPoint0;
                var len10Sqrt = dir10.SqrMagnitude();

                if (Math.Abs(len10Sqrt) > .01)
                {
                    var a = Vector2.Dot(dir10, dir01);

                    // a divided by the squared length is the position along the edge; only values
                    // from 0 to 1 put the perpendicular foot on the segment.
                    if (a >= 0 && a <= len10Sqrt)
                    {
                        var intersectVert = polyPoint0 + a / len10Sqrt * dir10;
                        dir01 = intersectVert - circleCenter;

                        if (dir01.SqrMagnitude() <= squareRadius)
                        {
                            return true;
                        }

                        // dir01 now runs from the centre to the foot and is perpendicular to the
                        // edge, so the sign of one component gives the side. For an edge along +x,
                        // a foot above the centre puts the centre on the right, outer side of a
                        // left-turn polygon, farther than the radius from the edge's line.
                        if (dir10.x > 0)
                        {
                            if (dir01.y > 0)
                            {
                                return false;
                            }
                        }
                        else if (dir10.x < 0)
                        {
                            if (dir01.y < 0)
                            {
                                return false;
                            }
                        }
                        else if (dir10.y > 0)
                        {
                            if (dir01.x < 0)
                            {
                                return false;
                            }
                        }
                        else if (dir01.x > 0)
                        {
                            return false;
                        }

                        intersectVerticalDir = true;
                    }
                }

                // Tracks the vertex nearest the centre; its verdict is whether this edge or the
                // previous one found the centre inside its band on the inner side.
                if (distanceSqrt < minDistanceSqrt)
                {
                    minDistanceSqrt = distanceSqrt;
                    intersecting = (intersectVerticalDir || intersectAtVertex);
                    intFace = i;
                }

                intersectAtVertex = intersectVerticalDir;
            }

            // If we intersected at a vertex, we have to check the last point again.
            if (intFace == 0)
            {
                // For intFace 0 that vertex is the last one, and its earlier edge is the loop's
                // final edge, whose flag intersectAtVertex holds only now.
                intersecting |= intersectAtVertex;
            }

            return intersecting;
        }

        public static bool IsPolygonsIntersectWithCircle(IEnumerable<List<Vector2>> polygons, Vector2 circleCenter, float circleRadius)
        {
            return polygons.Any(polygon => IsPolygonIntersectCircle(polygon, circleCenter, circleRadius));
        }

        /// <summary>
        /// World position as (x, z), the same mapping the polygons use.
        /// </summary>
        public static Vector2 Transform2DPosition(Transform transform)
        {
            var position = transform.position;
            return new Vector2(position.x, position.z);
        }
    }
}
