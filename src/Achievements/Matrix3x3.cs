using System;
using UnityEngine;

namespace Achievements
{
    // The game's own 3x3 rotation matrix of the physics code. Its rows are the rotated basis vectors:
    // row 0 the X (right) axis, row 1 the Y (up) axis, row 2 the Z (forward) axis.
    public struct Matrix3x3
    {
        public float M11;
        public float M12;
        public float M13;
        public float M21;
        public float M22;
        public float M23;
        public float M31;
        public float M32;
        public float M33;

        public Matrix3x3(float m11, float m12, float m13, float m21, float m22, float m23, float m31, float m32, float m33)
        {
            this.M11 = m11;
            this.M12 = m12;
            this.M13 = m13;
            this.M21 = m21;
            this.M22 = m22;
            this.M23 = m23;
            this.M31 = m31;
            this.M32 = m32;
            this.M33 = m33;
        }

        // the basis of three axes: the rows (or, with columns set, the columns) are x, y and z
        public Matrix3x3(ref Vec3 x, ref Vec3 y, ref Vec3 z, bool columns)
            : this(x.X, x.Y, x.Z, y.X, y.Y, y.Z, z.X, z.Y, z.Z)
        {
            // The chained constructor fills the rows first. For columns the whole struct is built
            // again, so x, y and z become columns 0, 1 and 2.
            if (columns)
            {
                this = new Matrix3x3(x.X, y.X, z.X, x.Y, y.Y, z.Y, x.Z, y.Z, z.Z);
            }
        }

        // the diagonal matrix (a scale along X, Y and Z)
        public Matrix3x3(float xDiag, float yDiag, float zDiag)
            : this(xDiag, 0f, 0f, 0f, yDiag, 0f, 0f, 0f, zDiag)
        {
        }

        /// <summary>
        /// The diagonal constructor with ones gives the rotation that turns nothing.
        /// </summary>
        public static readonly Matrix3x3 identity = new Matrix3x3(1f, 1f, 1f);

        // result = lhs + rhs, element by element, without copying the operands
        public static void Add(ref Matrix3x3 lhs, ref Matrix3x3 rhs, out Matrix3x3 result)
        {
            // Each element reads only its own pair, so result may be the same variable as lhs or
            // rhs.
            result.M11 = lhs.M11 + rhs.M11;
            result.M12 = lhs.M12 + rhs.M12;
            result.M13 = lhs.M13 + rhs.M13;
            result.M21 = lhs.M21 + rhs.M21;
            result.M22 = lhs.M22 + rhs.M22;
            result.M23 = lhs.M23 + rhs.M23;
            result.M31 = lhs.M31 + rhs.M31;
            result.M32 = lhs.M32 + rhs.M32;
            result.M33 = lhs.M33 + rhs.M33;
        }

        // result = lhs * rhs (as the * operator), without copying the operands
        public static void Mull(ref Matrix3x3 lhs, ref Matrix3x3 rhs, out Matrix3x3 result)
        {
            // Later elements still read lhs and rhs after earlier ones are written, so result must
            // not be the same variable as either operand.
            result.M11 = lhs.M11 * rhs.M11 + lhs.M12 * rhs.M21 + lhs.M13 * rhs.M31;
            result.M12 = lhs.M11 * rhs.M12 + lhs.M12 * rhs.M22 + lhs.M13 * rhs.M32;
            result.M13 = lhs.M11 * rhs.M13 + lhs.M12 * rhs.M23 + lhs.M13 * rhs.M33;
            result.M21 = lhs.M21 * rhs.M11 + lhs.M22 * rhs.M21 + lhs.M23 * rhs.M31;
            result.M22 = lhs.M21 * rhs.M12 + lhs.M22 * rhs.M22 + lhs.M23 * rhs.M32;
            result.M23 = lhs.M21 * rhs.M13 + lhs.M22 * rhs.M23 + lhs.M23 * rhs.M33;
            result.M31 = lhs.M31 * rhs.M11 + lhs.M32 * rhs.M21 + lhs.M33 * rhs.M31;
            result.M32 = lhs.M31 * rhs.M12 + lhs.M32 * rhs.M22 + lhs.M33 * rhs.M32;
            result.M33 = lhs.M31 * rhs.M13 + lhs.M32 * rhs.M23 + lhs.M33 * rhs.M33;
        }

        // result = lhs * rhs (the vector turned, as the * operator), without copying the operands
        public static void MullV(ref Matrix3x3 lhs, ref Vec3 rhs, out Vec3 result)
        {
            // The vector's components weight the rows: (1, 0, 0) gives row 0, the X axis, and (0,
            // 0, 2) gives twice row 2. result must not be rhs itself, since rhs.X is read again
            // after result.X is written.
            result.X = rhs.X * lhs.M11 + rhs.Y * lhs.M21 + rhs.Z * lhs.M31;
            result.Y = rhs.X * lhs.M12 + rhs.Y * lhs.M22 + rhs.Z * lhs.M32;
            result.Z = rhs.X * lhs.M13 + rhs.Y * lhs.M23 + rhs.Z * lhs.M33;
        }

        public static Matrix3x3 operator +(Matrix3x3 lhs, Matrix3x3 rhs)
        {
            Matrix3x3 result;
            Add(ref lhs, ref rhs, out result);
            return result;
        }

        public static Matrix3x3 FromQuaternion(Quat rotation)
        {
            // Only the upper-left 3x3 of the 4x4 matrix is kept.
            Geometry.Matrix4x42 m = Geometry.Matrix4x42.CreateFromQuaternion(new Geometry.Quaternion2(rotation.X, rotation.Y, rotation.Z, rotation.W));
            return new Matrix3x3(m.M11, m.M12, m.M13, m.M21, m.M22, m.M23, m.M31, m.M32, m.M33);
        }

        public static Matrix3x3 FromQuaternion(Quaternion rotation) { return A(rotation); }

        public Vec3 GetAxis(int axis) { return this.A(axis); }

        // the matrix of a Unity rotation
        public static Matrix3x3 A(Quaternion rotation)
        {
            // Unity's quaternion goes through Quat into the same path as FromQuaternion(Quat).
            return FromQuaternion(new Quat(rotation));
        }

        // the rotation by angle (radians) about axis (a unit vector)
        public static Matrix3x3 A(Vec3 axis, float angle)
        {
            // axis must have length one, otherwise the result is not a rotation. About axis
            // (0,0,1), an angle of π/2 makes row 0 (0, 1, 0), so (1,0,0) turns into (0,1,0).
            float sin = (float)Math.Sin(angle);
            float cos = (float)Math.Cos(angle);
            float xx = axis.X * axis.X;
            float yy = axis.Y * axis.Y;
            float zz = axis.Z * axis.Z;
            float xy = axis.X * axis.Y;
            float xz = axis.X * axis.Z;
            float yz = axis.Y * axis.Z;
            return new Matrix3x3(
                xx + cos * (1f - xx), xy - cos * xy + sin * axis.Z, xz - cos * xz - sin * axis.Y,
                xy - cos * xy - sin * axis.Z, yy + cos * (1f - yy), yz - cos * yz + sin * axis.X,
                xz - cos * xz + sin * axis.Y, yz - cos * yz - sin * axis.X, zz + cos * (1f - zz));
        }

        // row 0, 1 or 2: the X, Y or Z axis of the rotation
        public Vec3 A(int row)
        {
            // Any other row throws instead of returning a zero vector.
            switch (row)
            {
                case 0: return new Vec3(this.M11, this.M12, this.M13);
                case 1: return new Vec3(this.M21, this.M22, this.M23);
                case 2: return new Vec3(this.M31, this.M32, this.M33);
            }
            throw new IndexOutOfRangeException("Matrix3x3 row " + row);
        }

        // the vector turned by the rotation: its X, Y and Z along the rows (the rotation's axes)
        public static Vec3 operator *(Matrix3x3 lhs, Vec3 rhs)
        {
            return new Vec3(
                rhs.X * lhs.M11 + rhs.Y * lhs.M21 + rhs.Z * lhs.M31,
                rhs.X * lhs.M12 + rhs.Y * lhs.M22 + rhs.Z * lhs.M32,
                rhs.X * lhs.M13 + rhs.Y * lhs.M23 + rhs.Z * lhs.M33);
        }

        // first this rotation, then rhs (row vectors: v * lhs * rhs)
        public static Matrix3x3 operator *(Matrix3x3 lhs, Matrix3x3 rhs)
        {
            // These are the same sums as in Mull, so the two must change together.
            return new Matrix3x3(
                lhs.M11 * rhs.M11 + lhs.M12 * rhs.M21 + lhs.M13 * rhs.M31,
                lhs.M11 * rhs.M12 + lhs.M12 * rhs.M22 + lhs.M13 * rhs.M32,
                lhs.M11 * rhs.M13 + lhs.M12 * rhs.M23 + lhs.M13 * rhs.M33,
                lhs.M21 * rhs.M11 + lhs.M22 * rhs.M21 + lhs.M23 * rhs.M31,
                lhs.M21 * rhs.M12 + lhs.M22 * rhs.M22 + lhs.M23 * rhs.M32,
                lhs.M21 * rhs.M13 + lhs.M22 * rhs.M23 + lhs.M23 * rhs.M33,
                lhs.M31 * rhs.M11 + lhs.M32 * rhs.M21 + lhs.M33 * rhs.M31,
                lhs.M31 * rhs.M12 + lhs.M32 * rhs.M22 + lhs.M33 * rhs.M32,
                lhs.M31 * rhs.M13 + lhs.M32 * rhs.M23 + lhs.M33 * rhs.M33);
        }
    }
}
