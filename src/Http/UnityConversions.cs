/*
 * Static conversions between Unity's Vector3 and Quaternion and the game's Vec3, Quat and
 * Matrix3x3, plus the inertia of a solid box.
 */
using UnityEngine;

namespace Http
{
    public class UnityConversions
    {
        public UnityConversions()
        {
        }

        /// <summary>
        /// Diagonal inertia of a solid box whose full side lengths are given by size: each axis
        /// gets mass times the sum of the other two squared sides, divided by 12. Size (2,2,2) with
        /// mass 3 gives (4+4)·3/12 = 2 on every axis.
        /// </summary>
        public static Achievements.Vec3 ComputeBoxInertia(Achievements.Vec3 size, float mass)
        {
            float xSquared = size.X * size.X;
            float ySquared = size.Y * size.Y;
            float zSquared = size.Z * size.Z;
            Achievements.Vec3 inertia = new Achievements.Vec3((ySquared + zSquared) * mass / 12f, (xSquared + zSquared) * mass / 12f, (xSquared + ySquared) * mass / 12f);
            return inertia;
        }

        public static Achievements.Vec3 ToInternalVector(Vector3 vector)
        {
            return new Achievements.Vec3(vector.x, vector.y, vector.z);
        }

        public static Vector3 ToUnityVector(Achievements.Vec3 vector)
        {
            return new Vector3(vector.X, vector.Y, vector.Z);
        }

        public static Achievements.Quat ToInternalQuaternion(Quaternion quaternion)
        {
            return new Achievements.Quat(quaternion.x, quaternion.y, quaternion.z, quaternion.w);
        }

        public static Quaternion ToUnityQuaternion(Achievements.Quat quaternion)
        {
            return new Quaternion(quaternion.X, quaternion.Y, quaternion.Z, quaternion.W);
        }

        /// <summary>
        /// Goes from a rotation matrix through the game quaternion to a Unity quaternion.
        /// </summary>
        public static Quaternion ToUnityQuaternion(Achievements.Matrix3x3 matrix)
        {
            Achievements.Quat quaternion = Achievements.Quat.FromMatrix(matrix);
            return new Quaternion(quaternion.X, quaternion.Y, quaternion.Z, quaternion.W);
        }

        /// <summary>
        /// Produces a 3x3 rotation matrix from the Unity quaternion, the reverse of the matrix
        /// overload of ToUnityQuaternion.
        /// </summary>
        public static Achievements.Matrix3x3 ToCompressedQuaternion(Quaternion quaternion)
        {
            Achievements.Quat rotation = new Achievements.Quat(quaternion.x, quaternion.y, quaternion.z, quaternion.w);
            return Achievements.Matrix3x3.FromQuaternion(rotation);
        }
    }
}
