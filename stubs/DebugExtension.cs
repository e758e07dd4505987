// Replacement of the Debug Extension asset, written from its callers: shapes drawn as Gizmos lines.
using System;
using UnityEngine;

public static class DebugExtension
{
    /// <summary>A circle of 16 segments in the plane normal to up.</summary>
    public static void DrawCircle(Vector3 position, Vector3 up, Color color, float radius)
    {
        var right = Cross(up, Math.Abs(up.x) < 0.9f ? new Vector3(1, 0, 0) : new Vector3(0, 1, 0)).normalized;
        var forward = Cross(up.normalized, right);
        Gizmos.color = color;
        for (var i = 0; i < 16; i++)
        {
            Gizmos.DrawLine(Point(i), Point(i + 1));
        }

        Vector3 Point(int i) =>
            position + (right * MathF.Cos(i * MathF.PI / 8) + forward * MathF.Sin(i * MathF.PI / 8)) * radius;
    }

    /// <summary>The twelve edges of the box.</summary>
    public static void DrawBounds(Bounds bounds, Color color)
    {
        Gizmos.color = color;
        for (var corner = 0; corner < 8; corner++)
        {
            for (var axis = 1; axis < 8; axis <<= 1)
            {
                if ((corner & axis) == 0)
                {
                    Gizmos.DrawLine(Corner(corner), Corner(corner | axis));
                }
            }
        }

        Vector3 Corner(int i) => new Vector3((i & 1) == 0 ? bounds.min.x : bounds.max.x,
            (i & 2) == 0 ? bounds.min.y : bounds.max.y, (i & 4) == 0 ? bounds.min.z : bounds.max.z);
    }

    private static Vector3 Cross(Vector3 a, Vector3 b) =>
        new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
}
