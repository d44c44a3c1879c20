// Stand-in for Unity.Mathematics: float3, float4, int2, quaternion and the math functions the game calls.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float3 : IEquatable<float3>
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float3 zero => default;
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float b, float3 a) => a * b;
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator float3(float v) => new float3(v, v, v);
        public bool Equals(float3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is float3 f && Equals(f);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }

    public struct float4
    {
        public float x, y, z, w;
        public float4(float3 xyz, float w) { x = xyz.x; y = xyz.y; z = xyz.z; this.w = w; }
        public float3 xyz => new float3(x, y, z);
    }

    /// <summary>
    /// Empty here. Unity.Mathematics.Random holds a state and offers methods such as NextFloat and
    /// NextInt.
    /// </summary>
    public struct Random { }

    public struct int2
    {
        public int x, y;
        public int2(int x, int y) { this.x = x; this.y = y; }
        public static int2 operator -(int2 a, int2 b) => new int2(a.x - b.x, a.y - b.y);
    }

    public struct quaternion
    {
        public float4 value;
        public quaternion(float x, float y, float z, float w) { value = new float4(new float3(x, y, z), w); }

        /// <summary>Radians, z then x then y, as Unity.</summary>
        public static quaternion Euler(float x, float y, float z) => Quaternion.Euler(x * Mathf.Rad2Deg, y * Mathf.Rad2Deg, z * Mathf.Rad2Deg);
        public static quaternion LookRotation(float3 forward, float3 up) => Quaternion.LookRotation(forward, up);
        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }

    public static class math
    {
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float length(float3 v) => (float)Math.Sqrt(dot(v, v));
        public static float distance(float3 a, float3 b) => length(a - b);
        public static float3 normalize(float3 v) => v / length(v);
        /// <summary>
        /// The cut-off here is 1e-35 on the squared length. Unity.Mathematics uses the smallest
        /// normal float, so very short vectors that it still normalizes come back as zero here.
        /// </summary>
        public static float3 normalizesafe(float3 v) { float l = dot(v, v); return l > 1e-35f ? v / (float)Math.Sqrt(l) : float3.zero; }
        public static float3 lerp(float3 a, float3 b, float t) => a + (b - a) * t;
        public static float ceil(float f) => (float)Math.Ceiling(f);
        public static float floor(float f) => (float)Math.Floor(f);
        public static float min(float a, float b) => Math.Min(a, b);
        public static float radians(float degrees) => degrees * Mathf.Deg2Rad;
        public static float3 mul(quaternion q, float3 v) => (Quaternion)q * (Vector3)v;
    }
}
