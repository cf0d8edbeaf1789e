// Stand-in for Unity's math types (UnityEngine), written for this project: Unity can't be had here.
// Unity's axes: y up, z forward; System.Numerics does the arithmetic.
using System;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }
        internal N.Vector3 Numerics => new(x, y, z);

        public static Vector3 zero => default;
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 forward => new(0, 0, 1);
        public float sqrMagnitude => Numerics.LengthSquared();
        public float magnitude => Numerics.Length();
        public Vector3 normalized => sqrMagnitude > 1e-10f ? new(N.Vector3.Normalize(Numerics)) : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.Numerics + b.Numerics);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.Numerics - b.Numerics);
        public static Vector3 operator *(Vector3 a, float d) => new(a.Numerics * d);

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
            Vector3 toTarget = target - current;
            float distance = toTarget.magnitude;
            return distance <= maxDistanceDelta ? target : current + toTarget * (maxDistanceDelta / distance);
        }

        /// <summary>
        /// A zero vector gives 90 degrees here, since its normalized form is zero; Unity returns 0
        /// for it.
        /// </summary>
        public static float Angle(Vector3 from, Vector3 to) =>
            MathF.Acos(Math.Clamp(N.Vector3.Dot(from.normalized.Numerics, to.normalized.Numerics), -1, 1)) * 180 / MathF.PI;

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        Quaternion(N.Quaternion q) {
            x = q.X;
            y = q.Y;
            z = q.Z;
            w = q.W;
        }

        N.Quaternion Numerics => new(x, y, z, w);

        public static Quaternion identity => new(N.Quaternion.Identity);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.Numerics * b.Numerics);
        public static Vector3 operator *(Quaternion rotation, Vector3 point) => new(N.Vector3.Transform(point.Numerics, rotation.Numerics));

        // Unity's order: z, then x, then y.
        public static Quaternion Euler(float x, float y, float z) =>
            new(N.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180, x * MathF.PI / 180, z * MathF.PI / 180));

        public Vector3 eulerAngles {
            get {
                Vector3 forward = this * Vector3.forward, right = this * new Vector3(1, 0, 0), up = this * Vector3.up;
                return new Vector3(Degrees(MathF.Asin(Math.Clamp(-forward.y, -1, 1))), Degrees(MathF.Atan2(forward.x, forward.z)), Degrees(MathF.Atan2(right.y, up.y)));
            }
        }

        static float Degrees(float radians) => (radians * 180 / MathF.PI + 360) % 360;

        /// <summary>
        /// A zero forward gives NaN components here, where Unity returns the identity rotation.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward) {
            N.Vector3 z = N.Vector3.Normalize(forward.Numerics);
            N.Vector3 x = N.Vector3.Normalize(N.Vector3.Cross(N.Vector3.UnitY, z));
            N.Vector3 y = N.Vector3.Cross(z, x);
            return new(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, 0, 0, 0, 1)));
        }

        public static float Angle(Quaternion a, Quaternion b) {
            float dot = MathF.Min(MathF.Abs(N.Quaternion.Dot(a.Numerics, b.Numerics)), 1);
            return dot > 0.999999f ? 0 : MathF.Acos(dot) * 2 * 180 / MathF.PI;
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta) {
            float angle = Angle(from, to);
            return angle == 0 ? to : Slerp(from, to, MathF.Min(1, maxDegreesDelta / angle));
        }

        internal static Quaternion Slerp(Quaternion a, Quaternion b, float t) => new(N.Quaternion.Slerp(a.Numerics, b.Numerics, t));
        internal static Quaternion Inverse(Quaternion rotation) => new(N.Quaternion.Inverse(rotation.Numerics));
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Max(float a, float b) => MathF.Max(a, b);
    }

    public static class Random
    {
        static readonly System.Random _random = new();
        /// <summary>
        /// NextDouble stays below 1, so maxInclusive itself never comes back here, though Unity's
        /// float Range may return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)_random.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => _random.Next(minInclusive, maxExclusive);
    }
}
