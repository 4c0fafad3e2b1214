using System;
using UnityEngine;

public static class MathExt
{
    /// <summary>
    /// Cubic Bezier curve through p0 (t = 0) and p3 (t = 1), pulled toward p1 and p2.
    /// </summary>
    public static Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        var u = 1f - t;
        return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
    }

    /// <summary>
    /// Follows the ray from the camera through worldPoint down to the horizontal plane
    /// y = planeValue, the table plane that touches are projected onto.
    /// </summary>
    public static Vector3 ProjectPoint(Vector3 camPosition, Vector3 worldPoint, float planeValue)
    {
        var ray = worldPoint - camPosition;
        var t = (planeValue - camPosition.y) / ray.y;
        return camPosition + ray * t;
    }

    public static bool FloatNearlyEqual(float a, float b, float epsilon)
    {
        return Math.Abs(a - b) < epsilon;
    }

    public static float Clamp(float value, float min, float max)
    {
        return value < min ? min : value > max ? max : value;
    }

    /// <summary>
    /// Smoothstep easing: 0 and 1 stay in place, the motion is slow at both ends.
    /// </summary>
    public static float Curve(float t)
    {
        return t * t * (3f - 2f * t);
    }

    public static bool InSameDirections(Vector3 a, Vector3 b)
    {
        return Vector3.Dot(a, b) >= 0f;
    }

    /// <summary>
    /// Projects point onto the line through lineStart and lineEnd. The state tells where the
    /// projection falls: BEHIND before lineStart, AHEAD past lineEnd, MIDDLE between them or on
    /// the one point when the two ends coincide (a lone waypoint's segment).
    /// </summary>
    public static void ProjectToLineInfo(Vector3 lineStart, Vector3 lineEnd, Vector3 point, out Vector3 projection, out PointProjState state)
    {
        var line = lineEnd - lineStart;
        var lengthSqr = Vector3.Dot(line, line);
        if (lengthSqr == 0f)
        {
            projection = lineStart;
            state = PointProjState.MIDDLE;
            return;
        }

        var t = Vector3.Dot(point - lineStart, line) / lengthSqr;
        projection = lineStart + line * t;
        state = t < 0f ? PointProjState.BEHIND : t > 1f ? PointProjState.AHEAD : PointProjState.MIDDLE;
    }
}
