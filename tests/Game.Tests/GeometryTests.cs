/*
 * Checks the Geometry polygon helpers on small hand-built point sets. A hull built from five
 * points is tested for which points it holds, and triangle pairs are tested for overlap. The
 * second case depends on the separating axis being a triangle's closing edge.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Etc;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The paper polygons that path joining and waypoint blocking rest on.
    /// </summary>
    public class GeometryTests
    {
        [Fact]
        public void HullOfPointsHoldsInnerPointsAndNotOuterOnes()
        {
            // (2, 1) lies inside the square spanned by the other four points, so the hull should
            // drop it and keep four corners.
            var points = new List<Vector2> { new Vector2(0, 0), new Vector2(4, 0), new Vector2(2, 1), new Vector2(4, 4), new Vector2(0, 4) };

            var hull = Geometry.CreatePolygonFromPoints(points);

            Assert.Equal(4, hull[0].Count);
            Assert.True(Geometry.IsPointInPolygons(hull, new Vector2(2, 2)));
            // (4, 2) lies on the hull's right edge x = 4, and the single-polygon check is expected
            // to count it as inside.
            Assert.True(Geometry.IsPointInPolygon(hull[0].ToArray(), new Vector2(4, 2)));
            Assert.False(Geometry.IsPointInPolygons(hull, new Vector2(5, 2)));
        }

        [Fact]
        public void PolygonsSeparatedOnlyAcrossTheirClosingEdgesDoNotOverlap()
        {
            // Only the x axis separates them: the normal of each triangle's last (closing) edge.
            var right = new List<Vector2> { new Vector2(0, 0), new Vector2(4, 0), new Vector2(0, 4) };
            // This triangle spans x from -4 to -1 and the right one from 0 to 4, leaving a gap of
            // one along x.
            var left = new List<Vector2> { new Vector2(-1, -1), new Vector2(-4, 2), new Vector2(-1, 5) };
            // (1, 1) lies inside the right triangle (x, y ≥ 0 and x + y ≤ 4), so these two must
            // overlap.
            var touching = new List<Vector2> { new Vector2(-1, 0), new Vector2(1, 1), new Vector2(-1, 2) };

            Assert.False(Geometry.IsPolygonsOverlap(new List<List<Vector2>> { right }, new List<List<Vector2>> { left }));
            Assert.True(Geometry.IsPolygonsOverlap(new List<List<Vector2>> { right }, new List<List<Vector2>> { touching }));
        }
    }
}
