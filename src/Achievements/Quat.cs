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

		/// <summary>
		/// The four components are copied as they are, without normalising.
		/// </summary>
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
			// Only the nine rotation entries are set. The remaining fields of the 4x4 matrix stay
			// as its initializer leaves them.
			Geometry.Quaternion2 q = Geometry.Quaternion2.CreateFromMatrix(new Geometry.Matrix4x42
			{
				M11 = matrix.M11, M12 = matrix.M12, M13 = matrix.M13,
				M21 = matrix.M21, M22 = matrix.M22, M23 = matrix.M23,
				M31 = matrix.M31, M32 = matrix.M32, M33 = matrix.M33
			});
			return new Quat { X = q.X, Y = q.Y, Z = q.Z, W = q.W };
		}

		// component-wise linear blend from a (t = 0) to b (t = 1)
		public static Quat Lerp(Quat a, Quat b, float t)
		{
			// The result is not renormalised. For example, t = 0.5 between (0, 0, 0, 1) and (1, 0,
			// 0, 0) gives (0.5, 0, 0, 0.5), whose length is about 0.707, so it is not a unit
			// rotation.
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
			// Example: (1, 2, 2, 4) gives sqrt(25) = 5.
			return (float)Math.Sqrt(this.SqrMagnitude());
		}

		public float SqrMagnitude()
		{
			return this.X * this.X + this.Y * this.Y + this.Z * this.Z + this.W * this.W;
		}

		public Quaternion ToQuaternion()
		{
			// The components go over unchanged, so a non-unit Quat becomes a non-unit Quaternion.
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
	
		// the engine's rotation of this one
		public Quaternion A()
		{
			return this.ToQuaternion();
		}

		// the rotation of a basis matrix (rows: the X, Y and Z axes)
		public static Quat A(Matrix3x3 matrix)
		{
			return FromMatrix(matrix);
		}

		public static void A(ref Matrix3x3 matrix, out Quat rotation)
		{
			rotation = FromMatrix(matrix);
		}
	}
}
