/*
 * Rebuilds a quaternion from the rotation rows of a Matrix4x42. It picks between four formulas so
 * that the square root and the division always use the largest of the quaternion's components.
 */
using System;

namespace Geometry
{
    // The quaternion of the game's internal physics engine.
    public struct Quaternion2
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion2(float x, float y, float z, float w)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
        }

        // the rotation of a matrix whose rows are the rotated X, Y and Z axes (the inverse of Matrix4x42.CreateFromQuaternion)
        public static Quaternion2 CreateFromMatrix(Matrix4x42 matrix)
        {
            Quaternion2 result;
            // For a unit quaternion the trace equals 4W² - 1.
            float trace = matrix.M11 + matrix.M22 + matrix.M33;
            // A positive trace means |W| > 0.5, so dividing by root stays well-conditioned.
            // Example: the 90° Z matrix has trace 1, so root = √2, W = 0.707, and Z = (1 - (-1)) *
            // 0.354 = 0.707.
            if (trace > 0f)
            {
                float root = (float)Math.Sqrt(trace + 1f);
                result.W = root * 0.5f;
                root = 0.5f / root;
                result.X = (matrix.M23 - matrix.M32) * root;
                result.Y = (matrix.M31 - matrix.M13) * root;
                result.Z = (matrix.M12 - matrix.M21) * root;
            }
            else if (matrix.M11 >= matrix.M22 && matrix.M11 >= matrix.M33)
            {
                float root = (float)Math.Sqrt(1f + matrix.M11 - matrix.M22 - matrix.M33);
                float half = 0.5f / root;
                result.X = 0.5f * root;
                result.Y = (matrix.M12 + matrix.M21) * half;
                result.Z = (matrix.M13 + matrix.M31) * half;
                result.W = (matrix.M23 - matrix.M32) * half;
            }
            else if (matrix.M22 > matrix.M33)
            {
                float root = (float)Math.Sqrt(1f + matrix.M22 - matrix.M11 - matrix.M33);
                float half = 0.5f / root;
                result.X = (matrix.M21 + matrix.M12) * half;
                result.Y = 0.5f * root;
                result.Z = (matrix.M32 + matrix.M23) * half;
                result.W = (matrix.M31 - matrix.M13) * half;
            }
            else
            {
                float root = (float)Math.Sqrt(1f + matrix.M33 - matrix.M11 - matrix.M22);
                float half = 0.5f / root;
                result.X = (matrix.M31 + matrix.M13) * half;
                result.Y = (matrix.M32 + matrix.M23) * half;
                result.Z = 0.5f * root;
                result.W = (matrix.M12 - matrix.M21) * half;
            }
            // The result may be the negation of the quaternion that built the matrix; both stand
            // for the same rotation.
            return result;
        }
    }
}
