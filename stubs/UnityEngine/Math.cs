// Stand-in for the Unity engine's value types, time and random numbers.
using System;

namespace UnityEngine
{
    public record struct Vector2(float x, float y)
    {
        public static Vector2 right => new Vector2(1, 0);

        public static Vector2 left => new Vector2(-1, 0);

        public static Vector2 operator *(Vector2 v, float d) => new Vector2(v.x * d, v.y * d);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    /// <summary>
    /// Record equality is exact, while Unity's == on Vector3 and Color allows a tiny difference.
    /// </summary>
    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => default;

        public static Vector3 forward => new Vector3(0, 0, 1);

        public float sqrMagnitude => x * x + y * y + z * z;

        public float magnitude => MathF.Sqrt(sqrMagnitude);

        /// <summary>
        /// A zero vector gives NaN components here; Unity returns the zero vector for one too small
        /// to normalize.
        /// </summary>
        public Vector3 normalized => this * (1 / magnitude);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 v, float d) => new Vector3(v.x * d, v.y * d, v.z * d);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color red => new Color(1, 0, 0, 1);

        public static Color white => new Color(1, 1, 1, 1);

        public static Color blue => new Color(0, 0, 1, 1);

        public static Color yellow => new Color(1, 0.92f, 0.016f, 1);

        public override string ToString() => $"RGBA({r:F2}, {g:F2}, {b:F2}, {a:F2})";
    }

    public record struct Bounds(Vector3 center, Vector3 size)
    {
        public Vector3 min => center - size * 0.5f;

        public Vector3 max => center + size * 0.5f;
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);

        /// <summary>1 for zero, as the engine does.</summary>
        public static float Sign(float f) => f >= 0 ? 1 : -1;
    }

    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }
    }

    public static class Random
    {
        private static readonly System.Random Generator = new System.Random();

        public static float value => (float) Generator.NextDouble();

        public static Vector2 insideUnitCircle
        {
            get
            {
                var angle = value * 2 * MathF.PI;
                var radius = MathF.Sqrt(value);
                return new Vector2(MathF.Cos(angle) * radius, MathF.Sin(angle) * radius);
            }
        }
    }
}
