/*
 * A three-float vector serialized through protobuf-net, with X, Y and Z as members 1 to 3. Most
 * operations come in two forms: by-value methods and operators that return a new vector, and Into
 * methods that take ref inputs and write an out result without copying the struct. The static
 * constructor fills fixed vectors such as the axes, ones and the float extremes. Length and
 * normalization pass the squared length to MathUtil.H.
 */
using System.Linq;
using System.Text;
using ProtoBuf;
using Achievements;

namespace Geometry
{
    [ProtoContract]
    public struct Vector32
    {
        /// <summary>
        /// IsNearZero compares the squared length, not the length, against this constant.
        /// </summary>
        private const float NearZeroEpsilon = 1.4210854e-24f;

        /// <summary>
        /// Empty and Ones are static but not readonly. The static constructor sets them to Zero and
        /// One, but unlike the readonly fields they can be reassigned.
        /// </summary>
        internal static Vector32 Empty;

        internal static Vector32 Ones;

        [ProtoMember(1)]
        public float X;

        [ProtoMember(2)]
        public float Y;

        [ProtoMember(3)]
        public float Z;

        public static readonly Vector32 Zero;

        public static readonly Vector32 UnitX;

        public static readonly Vector32 NegUnitX;

        public static readonly Vector32 UnitY;

        public static readonly Vector32 NegUnitY;

        public static readonly Vector32 UnitZ;

        public static readonly Vector32 NegUnitZ;

        public static readonly Vector32 One;

        public static readonly Vector32 MinValue;

        public static readonly Vector32 MaxValue;

        public Vector32(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public Vector32(float value)
        {
            this.X = value;
            this.Y = value;
            this.Z = value;
        }

        static Vector32()
        {
            Vector32.One = new Vector32(1f, 1f, 1f);
            Vector32.Zero = new Vector32(0f, 0f, 0f);
            Vector32.UnitX = new Vector32(1f, 0f, 0f);
            Vector32.NegUnitX = new Vector32(-1f, 0f, 0f);
            Vector32.UnitY = new Vector32(0f, 1f, 0f);
            Vector32.NegUnitY = new Vector32(0f, -1f, 0f);
            Vector32.UnitZ = new Vector32(0f, 0f, 1f);
            Vector32.NegUnitZ = new Vector32(0f, 0f, -1f);
            Vector32.MinValue = new Vector32(float.MinValue);
            Vector32.MaxValue = new Vector32(float.MaxValue);
            Vector32.Ones = new Vector32(1f, 1f, 1f);
            Vector32.Empty = Vector32.Zero;
        }

        public void Set(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public override string ToString()
        {
            // For (1,2,3) this gives "X=1 Y=2 Z=3". Appending a float formats it with the current
            // culture.
            return new StringBuilder("X=").Append(this.X).Append(" Y=").Append(this.Y).Append(" Z=").Append(this.Z).ToString();
        }

        public override bool Equals(object obj)
        {
            // Any other type, including null, gives false.
            if (!(obj is Vector32))
            {
                return false;
            }
            Vector32 other = (Vector32)obj;
            // The components are compared with float ==, so a vector holding NaN is not equal to
            // itself.
            return this.X == other.X && this.Y == other.Y && this.Z == other.Z;
        }

        public static Vector32 Min(Vector32 left, Vector32 right)
        {
            Vector32 result;
            Vector32.MinInto(ref left, ref right, out result);
            return result;
        }

        /// <summary>
        /// Each axis is chosen on its own, so the result may match neither input: (1,5,3) and
        /// (2,4,3) give (1,4,3). On a tie or a NaN the strict &lt; is false, so right's component
        /// is taken.
        /// </summary>
        public static void MinInto(ref Vector32 left, ref Vector32 right, out Vector32 result)
        {
            result.X = ((left.X < right.X) ? left.X : right.X);
            result.Y = ((left.Y < right.Y) ? left.Y : right.Y);
            result.Z = ((left.Z < right.Z) ? left.Z : right.Z);
        }

        public static Vector32 Max(Vector32 left, Vector32 right)
        {
            Vector32 result;
            Vector32.MaxInto(ref left, ref right, out result);
            return result;
        }

        /// <summary>
        /// Uses the same per-axis rule as MinInto but with &gt;, so ties and NaN also take right's
        /// component.
        /// </summary>
        public static void MaxInto(ref Vector32 left, ref Vector32 right, out Vector32 result)
        {
            result.X = ((left.X > right.X) ? left.X : right.X);
            result.Y = ((left.Y > right.Y) ? left.Y : right.Y);
            result.Z = ((left.Z > right.Z) ? left.Z : right.Z);
        }

        public void SetZero()
        {
            this.X = 0f;
            this.Y = 0f;
            this.Z = 0f;
        }

        public bool IsZero()
        {
            // This is true only when the squared length is exactly 0. A tiny vector whose squares
            // underflow to 0 also counts.
            return this.LengthSquared() == 0f;
        }

        public bool IsNearZero()
        {
            // For example, (1e-13,0,0) has a squared length of 1e-26, which is below the constant,
            // so it counts as near zero.
            return this.LengthSquared() < NearZeroEpsilon;
        }

        public static Vector32 Transform(Vector32 vector, Matrix4x42 matrix)
        {
            Vector32 result;
            Vector32.TransformInto(ref vector, ref matrix, out result);
            return result;
        }

        /// <summary>
        /// Treats the vector as a row multiplied by the matrix's M11 through M33 entries only, so
        /// UnitX maps to (M11, M12, M13). No other entries are read. All three sums are kept in
        /// locals before result is written, so result may be the same variable as vector.
        /// </summary>
        public static void TransformInto(ref Vector32 vector, ref Matrix4x42 matrix, out Vector32 result)
        {
            float value = vector.X * matrix.M11 + vector.Y * matrix.M21 + vector.Z * matrix.M31;
            float value2 = vector.X * matrix.M12 + vector.Y * matrix.M22 + vector.Z * matrix.M32;
            float value3 = vector.X * matrix.M13 + vector.Y * matrix.M23 + vector.Z * matrix.M33;
            result.X = value;
            result.Y = value2;
            result.Z = value3;
        }

        public static float Dot(Vector32 left, Vector32 right)
        {
            float result = left.X * right.X + left.Y * right.Y + left.Z * right.Z;
            return result;
        }

        /// <summary>
        /// Returns the same value as the by-value overload, but the struct is passed by reference
        /// instead of being copied.
        /// </summary>
        public static float Dot(ref Vector32 left, ref Vector32 right)
        {
            float result = left.X * right.X + left.Y * right.Y + left.Z * right.Z;
            return result;
        }

        public static Vector32 Add(Vector32 left, Vector32 right)
        {
            Vector32 result;
            result.X = left.X + right.X;
            result.Y = left.Y + right.Y;
            result.Z = left.Z + right.Z;
            return result;
        }

        public static void AddInto(ref Vector32 left, ref Vector32 right, out Vector32 result)
        {
            float value = left.X + right.X;
            float value2 = left.Y + right.Y;
            float value3 = left.Z + right.Z;
            result.X = value;
            result.Y = value2;
            result.Z = value3;
        }

        public static Vector32 Subtract(Vector32 left, Vector32 right)
        {
            Vector32 result;
            result.X = left.X - right.X;
            result.Y = left.Y - right.Y;
            result.Z = left.Z - right.Z;
            return result;
        }

        public static void SubtractInto(ref Vector32 left, ref Vector32 right, out Vector32 result)
        {
            float value = left.X - right.X;
            float value2 = left.Y - right.Y;
            float value3 = left.Z - right.Z;
            result.X = value;
            result.Y = value2;
            result.Z = value3;
        }

        /// <summary>
        /// For example, Cross(UnitX, UnitY) gives (0*0-0*1, 0*0-1*0, 1*1-0*0) = (0,0,1). Swapping
        /// the arguments negates the result.
        /// </summary>
        public static Vector32 Cross(Vector32 left, Vector32 right)
        {
            Vector32 result;
            result.X = left.Y * right.Z - left.Z * right.Y;
            result.Y = left.Z * right.X - left.X * right.Z;
            result.Z = left.X * right.Y - left.Y * right.X;
            return result;
        }

        /// <summary>
        /// Each axis reads the other two axes of both inputs, so all three values are computed
        /// before any write. If result were written directly while it is the same variable as left,
        /// result.X would change left.X before Y and Z read it.
        /// </summary>
        public static void CrossInto(ref Vector32 left, ref Vector32 right, out Vector32 result)
        {
            float value = left.Y * right.Z - left.Z * right.Y;
            float value2 = left.Z * right.X - left.X * right.Z;
            float value3 = left.X * right.Y - left.Y * right.X;
            result.X = value;
            result.Y = value2;
            result.Z = value3;
        }

        public override int GetHashCode()
        {
            // XOR ignores order, so (1,2,3) and (2,1,3) hash alike.
            return this.X.GetHashCode() ^ this.Y.GetHashCode() ^ this.Z.GetHashCode();
        }

        /// <summary>
        /// Changes this instance in place. Because Vector32 is a struct, calling it on a readonly
        /// field or on a returned value changes only a copy.
        /// </summary>
        public void Negate()
        {
            this.X = -this.X;
            this.Y = -this.Y;
            this.Z = -this.Z;
        }

        public static Vector32 Negate(Vector32 vector)
        {
            Vector32 result;
            Vector32.NegateInto(ref vector, out result);
            return result;
        }

        public static void NegateInto(ref Vector32 vector, out Vector32 result)
        {
            float value = -vector.X;
            float value2 = -vector.Y;
            float value3 = -vector.Z;
            result.X = value;
            result.Y = value2;
            result.Z = value3;
        }

        public static Vector32 Normalized(Vector32 vector)
        {
            Vector32 result;
            float num = vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z;
            // Multiplies each axis by the reciprocal of MathUtil.H of the squared length, so there
            // is one division and three multiplications. The caller's vector is passed by value
            // and stays unchanged.
            float inverseLength = 1f / MathUtil.H(num);
            result.X = vector.X * inverseLength;
            result.Y = vector.Y * inverseLength;
            result.Z = vector.Z * inverseLength;
            return result;
        }

        public void Normalize()
        {
            float num = this.X * this.X + this.Y * this.Y + this.Z * this.Z;
            float inverseLength = 1f / MathUtil.H(num);
            this.X *= inverseLength;
            this.Y *= inverseLength;
            this.Z *= inverseLength;
        }

        /// <summary>
        /// The squared length is taken before any write and each axis reads only itself, so result
        /// may be the same variable as vector.
        /// </summary>
        public static void NormalizeInto(ref Vector32 vector, out Vector32 result)
        {
            float num = vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z;
            float inverseLength = 1f / MathUtil.H(num);
            result.X = vector.X * inverseLength;
            result.Y = vector.Y * inverseLength;
            result.Z = vector.Z * inverseLength;
        }

        public float LengthSquared()
        {
            float result = this.X * this.X + this.Y * this.Y + this.Z * this.Z;
            return result;
        }

        public float Length()
        {
            float lengthSquared = this.X * this.X + this.Y * this.Y + this.Z * this.Z;
            return MathUtil.H(lengthSquared);
        }

        public static void Swap(ref Vector32 left, ref Vector32 right)
        {
            float num = left.X;
            left.X = right.X;
            right.X = num;
            num = left.Y;
            left.Y = right.Y;
            right.Y = num;
            num = left.Z;
            left.Z = right.Z;
            right.Z = num;
        }

        public static Vector32 Scale(Vector32 vector, float scale)
        {
            Vector32 result;
            result.X = vector.X * scale;
            result.Y = vector.Y * scale;
            result.Z = vector.Z * scale;
            return result;
        }

        public static void ScaleInto(ref Vector32 vector, float scale, out Vector32 result)
        {
            result.X = vector.X * scale;
            result.Y = vector.Y * scale;
            result.Z = vector.Z * scale;
        }

        public static bool operator ==(Vector32 left, Vector32 right)
        {
            return left.X == right.X && left.Y == right.Y && left.Z == right.Z;
        }

        public static bool operator !=(Vector32 left, Vector32 right)
        {
            // This is the exact negation of ==, so the two operators always disagree, even when a
            // component is NaN.
            return left.X != right.X || left.Y != right.Y || left.Z != right.Z;
        }

        /// <summary>
        /// % is the cross product with the same formula as Cross, so a % b equals Cross(a, b).
        /// </summary>
        public static Vector32 operator %(Vector32 left, Vector32 right)
        {
            Vector32 result;
            result.X = left.Y * right.Z - left.Z * right.Y;
            result.Y = left.Z * right.X - left.X * right.Z;
            result.Z = left.X * right.Y - left.Y * right.X;
            return result;
        }

        /// <summary>
        /// Two vectors multiply to their dot product as a float: (1,2,3) * (4,5,6) = 4 + 10 + 18 =
        /// 32.
        /// </summary>
        public static float operator *(Vector32 left, Vector32 right)
        {
            float result = left.X * right.X + left.Y * right.Y + left.Z * right.Z;
            return result;
        }

        public static Vector32 operator *(Vector32 vector, float scale)
        {
            Vector32 result;
            result.X = vector.X * scale;
            result.Y = vector.Y * scale;
            result.Z = vector.Z * scale;
            return result;
        }

        /// <summary>
        /// This is the same scaling as the overload above, so the float may stand on either side.
        /// </summary>
        public static Vector32 operator *(float scale, Vector32 vector)
        {
            Vector32 result;
            result.X = vector.X * scale;
            result.Y = vector.Y * scale;
            result.Z = vector.Z * scale;
            return result;
        }

        public static Vector32 operator -(Vector32 left, Vector32 right)
        {
            Vector32 result;
            result.X = left.X - right.X;
            result.Y = left.Y - right.Y;
            result.Z = left.Z - right.Z;
            return result;
        }

        public static Vector32 operator +(Vector32 left, Vector32 right)
        {
            Vector32 result;
            result.X = left.X + right.X;
            result.Y = left.Y + right.Y;
            result.Z = left.Z + right.Z;
            return result;
        }
    }
}
