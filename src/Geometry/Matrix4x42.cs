/*
 * Converts rotations between the physics engine's 3x3 matrix form and its quaternion form.
 * CreateFromQuaternion builds the matrix, Transpose turns a rotation into its inverse, and
 * Quaternion2.CreateFromMatrix reads a quaternion back out of a matrix.
 */
namespace Geometry
{
    // The rotation matrix of the game's internal physics engine (the 3x3 part is all it uses).
    // Row vectors: a vector v turns into v * M, so the rows are the rotated X, Y and Z axes.
    public struct Matrix4x42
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

        /// <summary>
        /// Fields the initializer leaves out stay zero, so the off-diagonal entries are 0.
        /// </summary>
        public static readonly Matrix4x42 Identity = new Matrix4x42 { M11 = 1f, M22 = 1f, M33 = 1f };

        /// <summary>
        /// For a pure rotation the transpose is also its inverse. The diagonal stays in place and
        /// each mirrored pair swaps.
        /// </summary>
        public static Matrix4x42 Transpose(Matrix4x42 matrix)
        {
            Matrix4x42 result;
            result.M11 = matrix.M11;
            result.M12 = matrix.M21;
            result.M13 = matrix.M31;
            result.M21 = matrix.M12;
            result.M22 = matrix.M22;
            result.M23 = matrix.M32;
            result.M31 = matrix.M13;
            result.M32 = matrix.M23;
            result.M33 = matrix.M33;
            return result;
        }

        /// <summary>
        /// Expects a unit quaternion and does not normalize it. Example: (0, 0, 0.707, 0.707) is
        /// 90° about Z, giving zz = zw = 0.5, M11 = 0, M12 = 1, M21 = -1 and M33 = 1, so the X axis
        /// becomes (0, 1, 0).
        /// </summary>
        public static Matrix4x42 CreateFromQuaternion(Quaternion2 rotation)
        {
            float xx = rotation.X * rotation.X;
            float yy = rotation.Y * rotation.Y;
            float zz = rotation.Z * rotation.Z;
            float xy = rotation.X * rotation.Y;
            float zw = rotation.Z * rotation.W;
            float zx = rotation.Z * rotation.X;
            float yw = rotation.Y * rotation.W;
            float yz = rotation.Y * rotation.Z;
            float xw = rotation.X * rotation.W;
            Matrix4x42 result;
            result.M11 = 1f - 2f * (yy + zz);
            result.M12 = 2f * (xy + zw);
            result.M13 = 2f * (zx - yw);
            result.M21 = 2f * (xy - zw);
            result.M22 = 1f - 2f * (zz + xx);
            result.M23 = 2f * (yz + xw);
            result.M31 = 2f * (zx + yw);
            result.M32 = 2f * (yz - xw);
            result.M33 = 1f - 2f * (yy + xx);
            return result;
        }
    }
}
