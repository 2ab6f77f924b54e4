/*
 * Static conversions between the game's Vec3 and Quat types, Unity's Vector3 and the engine's
 * vector, quaternion and matrix types, copying components one to one.
 */
using UnityEngine;

namespace Http
{
    public class TypeConverter
    {
        public TypeConverter()
        {
        }

        /// <summary>
        /// Builds a scale-style matrix: the identity with the vector on the diagonal, so (2,3,4)
        /// gives M11=2, M22=3, M33=4 and every other entry as in the identity.
        /// </summary>
        public static Geometry.Matrix4x42 ToMatrix(Geometry.Vector32 vector)
        {
            Geometry.Matrix4x42 matrix = Geometry.Matrix4x42.Identity;
            matrix.M11 = vector.X;
            matrix.M22 = vector.Y;
            matrix.M33 = vector.Z;
            return matrix;
        }

        public static Geometry.Vector32 ToInternalVector(Achievements.Vec3 vector)
        {
            return new Geometry.Vector32(vector.X, vector.Y, vector.Z);
        }

        public static Achievements.Vec3 FromInternalVector(Geometry.Vector32 vector)
        {
            return new Achievements.Vec3(vector.X, vector.Y, vector.Z);
        }

        public static Geometry.Quaternion2 ToInternalQuaternion(Achievements.Quat quaternion)
        {
            return new Geometry.Quaternion2(quaternion.X, quaternion.Y, quaternion.Z, quaternion.W);
        }

        public static Achievements.Quat FromInternalQuaternion(Geometry.Quaternion2 quaternion)
        {
            return new Achievements.Quat(quaternion.X, quaternion.Y, quaternion.Z, quaternion.W);
        }

        /// <summary>
        /// Overload for Unity vectors, used for mesh vertices.
        /// </summary>
        public static Geometry.Vector32 ToInternalVector(Vector3 vector)
        {
            return new Geometry.Vector32(vector.x, vector.y, vector.z);
        }

        /// <summary>
        /// Converts a rotation matrix to a game quaternion through the engine quaternion;
        /// QuaternionToMatrix does the reverse and is used for each orientation sent to the engine.
        /// </summary>
        public static Achievements.Quat MatrixToQuaternion(Geometry.Matrix4x42 matrix)
        {
            Geometry.Quaternion2 quaternion = Geometry.Quaternion2.CreateFromMatrix(matrix);
            return new Achievements.Quat(quaternion.X, quaternion.Y, quaternion.Z, quaternion.W);
        }

        public static Geometry.Matrix4x42 QuaternionToMatrix(Achievements.Quat rotation)
        {
            Geometry.Quaternion2 quaternion = new Geometry.Quaternion2(rotation.X, rotation.Y, rotation.Z, rotation.W);
            return Geometry.Matrix4x42.CreateFromQuaternion(quaternion);
        }
    }
}
