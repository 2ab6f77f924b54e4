using System;
using UnityEngine;

namespace Achievements
{
	// The game's own quaternion of the physics code (X, Y, Z, W), also used as a 4-component key value by the curves.
	public struct Quat
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Quat(float x, float y, float z, float w)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.W = w;
		}

		public Quat(Quaternion rotation)
		{
			this.X = rotation.x;
			this.Y = rotation.y;
			this.Z = rotation.z;
			this.W = rotation.w;
		}

		// the rotation whose basis vectors are the rows of the matrix (row 0 the X axis, row 1 Y, row 2 Z)
		public static Quat FromMatrix(Matrix3x3 matrix)
		{
			Quat result = new Quat();
			float trace = matrix.M11 + matrix.M22 + matrix.M33;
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
			return result;
		}

		// component-wise linear blend from a (t = 0) to b (t = 1)
		public static Quat Lerp(Quat a, Quat b, float t)
		{
			return new Quat(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t, a.W + (b.W - a.W) * t);
		}

		// every component times factor
		public static Quat Scale(Quat value, float factor)
		{
			return new Quat(value.X * factor, value.Y * factor, value.Z * factor, value.W * factor);
		}

		// length of the four components
		public float Magnitude()
		{
			return (float)Math.Sqrt(this.SqrMagnitude());
		}

		public float SqrMagnitude()
		{
			return this.X * this.X + this.Y * this.Y + this.Z * this.Z + this.W * this.W;
		}

		public Quaternion ToQuaternion()
		{
			return new Quaternion(this.X, this.Y, this.Z, this.W);
		}

		public static Quat operator +(Quat lhs, Quat rhs)
		{
			return new Quat(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z, lhs.W + rhs.W);
		}

		public static Quat operator -(Quat lhs, Quat rhs)
		{
			return new Quat(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z, lhs.W - rhs.W);
		}

		public override string ToString()
		{
			return "(" + this.X + ", " + this.Y + ", " + this.Z + ", " + this.W + ")";
		}
	}
}
