// Stand-in for the rigid-body physics engine that the game embedded (namespaces Geometry and Results):
// a small working replacement written from the game's calls. This file: the axis-aligned bounding box,
// its pool of corner arrays, and the matrix helpers that the engine uses (row vectors: v' = v * M,
// so a body's world point is local * Orientation + Position, as Vector32.Transform computes).
using System;
using System.Collections.Generic;

namespace Geometry
{
    public struct BoundingBox
    {
        public Vector32 Min;

        public Vector32 Max;

        /// <summary>Arrays of 8 corners for GetCorners, lent and given back.</summary>
        public static readonly CornerArrayPool CornerPool = new CornerArrayPool();

        public BoundingBox(Vector32 min, Vector32 max)
        {
            this.Min = min;
            this.Max = max;
        }

        /// <summary>Writes the 8 corners into the first 8 places of the array.</summary>
        public void GetCorners(Vector32[] corners)
        {
            corners[0].Set(this.Min.X, this.Max.Y, this.Max.Z);
            corners[1].Set(this.Max.X, this.Max.Y, this.Max.Z);
            corners[2].Set(this.Max.X, this.Min.Y, this.Max.Z);
            corners[3].Set(this.Min.X, this.Min.Y, this.Max.Z);
            corners[4].Set(this.Min.X, this.Max.Y, this.Min.Z);
            corners[5].Set(this.Max.X, this.Max.Y, this.Min.Z);
            corners[6].Set(this.Max.X, this.Min.Y, this.Min.Z);
            corners[7].Set(this.Min.X, this.Min.Y, this.Min.Z);
        }

        /// <summary>The smallest box that holds all the points.</summary>
        public static BoundingBox CreateFromPoints(Vector32[] points)
        {
            if (points == null || points.Length == 0)
            {
                throw new ArgumentException("BoundingBox.CreateFromPoints: no points");
            }
            Vector32 min = points[0];
            Vector32 max = points[0];
            for (int i = 1; i < points.Length; i++)
            {
                Vector32.MinInto(ref min, ref points[i], out min);
                Vector32.MaxInto(ref max, ref points[i], out max);
            }
            return new BoundingBox(min, max);
        }

        internal bool Intersects(ref BoundingBox other)
        {
            return this.Min.X <= other.Max.X && this.Max.X >= other.Min.X
                && this.Min.Y <= other.Max.Y && this.Max.Y >= other.Min.Y
                && this.Min.Z <= other.Max.Z && this.Max.Z >= other.Min.Z;
        }

        internal void Extend(Vector32 point)
        {
            Vector32.MinInto(ref this.Min, ref point, out this.Min);
            Vector32.MaxInto(ref this.Max, ref point, out this.Max);
        }

        internal static BoundingBox Empty()
        {
            return new BoundingBox(new Vector32(float.MaxValue), new Vector32(-float.MaxValue));
        }

        /// <summary>The box around this box after it is turned by the orientation and moved by the position.</summary>
        internal BoundingBox Transformed(ref Matrix4x42 orientation, ref Vector32 position)
        {
            BoundingBox result = Empty();
            Vector32[] corners = new Vector32[8];
            this.GetCorners(corners);
            for (int i = 0; i < 8; i++)
            {
                result.Extend(Vector32.Transform(corners[i], orientation) + position);
            }
            return result;
        }

        /// <summary>Slab test of the segment origin + t * direction, t in [0, 1].</summary>
        internal bool SegmentIntersects(Vector32 origin, Vector32 direction)
        {
            float tMin = 0f;
            float tMax = 1f;
            if (!Slab(origin.X, direction.X, this.Min.X, this.Max.X, ref tMin, ref tMax)) return false;
            if (!Slab(origin.Y, direction.Y, this.Min.Y, this.Max.Y, ref tMin, ref tMax)) return false;
            return Slab(origin.Z, direction.Z, this.Min.Z, this.Max.Z, ref tMin, ref tMax);
        }

        private static bool Slab(float origin, float direction, float min, float max, ref float tMin, ref float tMax)
        {
            if (Math.Abs(direction) < 1e-12f)
            {
                return origin >= min && origin <= max;
            }
            float t1 = (min - origin) / direction;
            float t2 = (max - origin) / direction;
            if (t1 > t2)
            {
                float swap = t1;
                t1 = t2;
                t2 = swap;
            }
            if (t1 > tMin) tMin = t1;
            if (t2 < tMax) tMax = t2;
            return tMin <= tMax;
        }
    }

    /// <summary>A pool of 8-element corner arrays (BoundingBox.CornerPool).</summary>
    public sealed class CornerArrayPool
    {
        private readonly Stack<Vector32[]> arrays = new Stack<Vector32[]>();

        public Vector32[] Rent()
        {
            lock (this.arrays)
            {
                return this.arrays.Count > 0 ? this.arrays.Pop() : new Vector32[8];
            }
        }

        public void Return(Vector32[] corners)
        {
            if (corners == null || corners.Length < 8)
            {
                throw new ArgumentException("CornerPool.Return: not a corner array");
            }
            lock (this.arrays)
            {
                this.arrays.Push(corners);
            }
        }
    }

    /// <summary>The 3x3 matrix arithmetic that the engine needs beyond Matrix4x42's own members.</summary>
    internal static class PhysicsMath
    {
        public static Matrix4x42 Multiply(Matrix4x42 a, Matrix4x42 b)
        {
            Matrix4x42 r;
            r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31;
            r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32;
            r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33;
            r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31;
            r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32;
            r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33;
            r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31;
            r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32;
            r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33;
            return r;
        }

        /// <summary>v * M.</summary>
        public static Vector32 Mul(Vector32 v, Matrix4x42 m)
        {
            return Vector32.Transform(v, m);
        }

        /// <summary>v * transpose(M): from world to the local frame of an orientation M.</summary>
        public static Vector32 MulTransposed(Vector32 v, Matrix4x42 m)
        {
            return new Vector32(
                v.X * m.M11 + v.Y * m.M12 + v.Z * m.M13,
                v.X * m.M21 + v.Y * m.M22 + v.Z * m.M23,
                v.X * m.M31 + v.Y * m.M32 + v.Z * m.M33);
        }

        public static Matrix4x42 Diagonal(float x, float y, float z)
        {
            Matrix4x42 m = default(Matrix4x42);
            m.M11 = x;
            m.M22 = y;
            m.M33 = z;
            return m;
        }

        public static Matrix4x42 Scale(Matrix4x42 m, float s)
        {
            m.M11 *= s; m.M12 *= s; m.M13 *= s;
            m.M21 *= s; m.M22 *= s; m.M23 *= s;
            m.M31 *= s; m.M32 *= s; m.M33 *= s;
            return m;
        }

        /// <summary>The inverse; the zero matrix when the matrix cannot be inverted.</summary>
        public static Matrix4x42 Inverse(Matrix4x42 m)
        {
            float c11 = m.M22 * m.M33 - m.M23 * m.M32;
            float c12 = m.M23 * m.M31 - m.M21 * m.M33;
            float c13 = m.M21 * m.M32 - m.M22 * m.M31;
            float det = m.M11 * c11 + m.M12 * c12 + m.M13 * c13;
            Matrix4x42 r = default(Matrix4x42);
            if (Math.Abs(det) < 1e-20f)
            {
                return r;
            }
            float inv = 1f / det;
            r.M11 = c11 * inv;
            r.M21 = c12 * inv;
            r.M31 = c13 * inv;
            r.M12 = (m.M13 * m.M32 - m.M12 * m.M33) * inv;
            r.M22 = (m.M11 * m.M33 - m.M13 * m.M31) * inv;
            r.M32 = (m.M12 * m.M31 - m.M11 * m.M32) * inv;
            r.M13 = (m.M12 * m.M23 - m.M13 * m.M22) * inv;
            r.M23 = (m.M13 * m.M21 - m.M11 * m.M23) * inv;
            r.M33 = (m.M11 * m.M22 - m.M12 * m.M21) * inv;
            return r;
        }

        /// <summary>The unit vector along v, or zero for a vector too short to have a direction.</summary>
        public static Vector32 SafeNormalize(Vector32 v)
        {
            float length = (float)Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z);
            if (length < 1e-12f)
            {
                return Vector32.Zero;
            }
            return v * (1f / length);
        }

        /// <summary>Turns each row (axis) of the orientation about omega by |omega| * dt, then makes the rows orthonormal again.</summary>
        public static Matrix4x42 Rotate(Matrix4x42 orientation, Vector32 omega, float dt)
        {
            float speed = omega.Length();
            if (speed * dt < 1e-9f)
            {
                return orientation;
            }
            Vector32 axis = omega * (1f / speed);
            float angle = speed * dt;
            Vector32 x = RotateVector(new Vector32(orientation.M11, orientation.M12, orientation.M13), axis, angle);
            Vector32 y = RotateVector(new Vector32(orientation.M21, orientation.M22, orientation.M23), axis, angle);
            x = SafeNormalize(x);
            Vector32 z = SafeNormalize(Vector32.Cross(x, y));
            y = Vector32.Cross(z, x);
            Matrix4x42 r;
            r.M11 = x.X; r.M12 = x.Y; r.M13 = x.Z;
            r.M21 = y.X; r.M22 = y.Y; r.M23 = y.Z;
            r.M31 = z.X; r.M32 = z.Y; r.M33 = z.Z;
            return r;
        }

        // Rodrigues' rotation of v about a unit axis
        private static Vector32 RotateVector(Vector32 v, Vector32 axis, float angle)
        {
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            return v * cos + Vector32.Cross(axis, v) * sin + axis * (Vector32.Dot(axis, v) * (1f - cos));
        }
    }
}
