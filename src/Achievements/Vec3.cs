using System;
using UnityEngine;

namespace Achievements
{
    // The game's own 3D vector of the physics code (X, Y, Z), converted to and from Unity's Vector3.
    [ProtoBuf.ProtoContract]
    public struct Vec3
    {
        /// <summary>
        /// These numbers are the protobuf field tags. Renumbering them breaks reading of data
        /// serialised with the old tags.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public float X;
        [ProtoBuf.ProtoMember(2)]
        public float Y;
        [ProtoBuf.ProtoMember(3)]
        public float Z;

        public static readonly Vec3 Zero = new Vec3(0f, 0f, 0f);

        // the world's up axis (0, 1, 0)
        public static readonly Vec3 ahp = new Vec3(0f, 1f, 0f);

        public Vec3(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public Vec3(Vector3 vector)
        {
            this.X = vector.x;
            this.Y = vector.y;
            this.Z = vector.z;
        }

        // the conversion without copying the Unity vector
        public Vec3(ref Vector3 vector)
        {
            // Taking the vector by ref avoids copying the Unity struct.
            this.X = vector.x;
            this.Y = vector.y;
            this.Z = vector.z;
        }

        // takes the components of a Unity vector
        public void Assign(ref Vector3 vector)
        {
            this.X = vector.x;
            this.Y = vector.y;
            this.Z = vector.z;
        }

        // result = lhs + rhs, without copying the operands
        public static void Add(ref Vec3 lhs, ref Vec3 rhs, out Vec3 result)
        {
            result.X = lhs.X + rhs.X;
            result.Y = lhs.Y + rhs.Y;
            result.Z = lhs.Z + rhs.Z;
        }

        // dot product
        public static float a(Vec3 lhs, Vec3 rhs)
        {
            return lhs.X * rhs.X + lhs.Y * rhs.Y + lhs.Z * rhs.Z;
        }

        public static Vec3 Cross(Vec3 lhs, Vec3 rhs)
        {
            // Operand order sets the sign: (1, 0, 0) × (0, 1, 0) = (0, 0, 1), and swapping the
            // operands gives (0, 0, -1).
            return new Vec3(lhs.Y * rhs.Z - lhs.Z * rhs.Y, lhs.Z * rhs.X - lhs.X * rhs.Z, lhs.X * rhs.Y - lhs.Y * rhs.X);
        }

        // component 0, 1 or 2 (X, Y, Z)
        public float A(int index)
        {
            switch (index)
            {
                case 0: return this.X;
                case 1: return this.Y;
                case 2: return this.Z;
            }
            // Only 0, 1 and 2 are valid; any other index throws.
            throw new IndexOutOfRangeException("Vec3 index " + index);
        }

        // sets component 0, 1 or 2 (X, Y, Z)
        public void A(int index, float value)
        {
            switch (index)
            {
                case 0: this.X = value; return;
                case 1: this.Y = value; return;
                case 2: this.Z = value; return;
            }
            throw new IndexOutOfRangeException("Vec3 index " + index);
        }

        // the part of value along direction
        public static Vec3 Project(Vec3 value, Vec3 direction)
        {
            float lengthSquared = a(direction, direction);
            // A zero-length direction returns Zero instead of dividing by zero.
            if (lengthSquared <= 0f)
            {
                return Zero;
            }
            // Example: value (3, 4, 0) and direction (2, 0, 0) give dot 6 and lengthSquared 4, so
            // the result is (2, 0, 0) * 1.5 = (3, 0, 0).
            return direction * (a(value, direction) / lengthSquared);
        }

        public float SqrMagnitude()
        {
            return this.X * this.X + this.Y * this.Y + this.Z * this.Z;
        }

        public float Magnitude()
        {
            return (float)Math.Sqrt(this.X * this.X + this.Y * this.Y + this.Z * this.Z);
        }

        // scales the vector to unit length and answers the length it had (callers read it as the speed)
        public float Normalize()
        {
            float length = this.Magnitude();
            // A zero vector stays zero and 0 is returned, so it never turns into NaN. Callers must
            // check the return value before treating the vector as a unit vector.
            if (length > 0f)
            {
                this.X /= length;
                this.Y /= length;
                this.Z /= length;
            }
            return length;
        }

        public Vector3 ToVector3()
        {
            return new Vector3(this.X, this.Y, this.Z);
        }

        public Vector3 GetValue() { return this.ToVector3(); }

        public static Vec3 operator +(Vec3 lhs, Vec3 rhs)
        {
            return new Vec3(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z);
        }

        public static Vec3 operator -(Vec3 lhs, Vec3 rhs)
        {
            return new Vec3(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z);
        }

        public static Vec3 operator -(Vec3 value)
        {
            return new Vec3(-value.X, -value.Y, -value.Z);
        }

        public static Vec3 operator *(Vec3 lhs, float rhs)
        {
            return new Vec3(lhs.X * rhs, lhs.Y * rhs, lhs.Z * rhs);
        }

        public static Vec3 operator *(float lhs, Vec3 rhs)
        {
            return new Vec3(lhs * rhs.X, lhs * rhs.Y, lhs * rhs.Z);
        }

        public static Vec3 operator /(Vec3 lhs, float rhs)
        {
            // There is no guard here: dividing by 0 gives infinities, or NaN for zero components.
            return new Vec3(lhs.X / rhs, lhs.Y / rhs, lhs.Z / rhs);
        }

        public override string ToString()
        {
            return "(" + this.X + ", " + this.Y + ", " + this.Z + ")";
        }
    
        // dot product with another vector
        public float a(Vec3 rhs)
        {
            return a(this, rhs);
        }

        // cross product with another vector
        public Vec3 A(Vec3 rhs)
        {
            return Cross(this, rhs);
        }

        // the engine's vector of this one
        public Vector3 A()
        {
            return this.ToVector3();
        }

        // cross product
        public static Vec3 A(Vec3 lhs, Vec3 rhs)
        {
            return Cross(lhs, rhs);
        }

        // linear blend from lhs (t = 0) to rhs (t = 1)
        public static Vec3 A(Vec3 lhs, Vec3 rhs, float t)
        {
            // t is not clamped. For example, t = 2 extrapolates past rhs to rhs + (rhs - lhs).
            return lhs + (rhs - lhs) * t;
        }

        public static bool operator ==(Vec3 lhs, Vec3 rhs)
        {
            // Floats are compared exactly, with no tolerance. A vector with a NaN component is
            // never equal to itself.
            return lhs.X == rhs.X && lhs.Y == rhs.Y && lhs.Z == rhs.Z;
        }

        public static bool operator !=(Vec3 lhs, Vec3 rhs)
        {
            return !(lhs == rhs);
        }

        // a copy of another vector
        public Vec3(Vec3 other)
        {
            this.X = other.X;
            this.Y = other.Y;
            this.Z = other.Z;
        }
    }
}
