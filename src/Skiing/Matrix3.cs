/*
 * Holds a 3x3 float matrix as nine public fields named by row then column, M11 through M33. It
 * builds matrices from arrays, vectors, diagonals, axis-angle data and quaternions. It also
 * computes the determinant, inverse, orthonormalization, axis-angle and quaternion forms, and
 * arithmetic. Arithmetic comes in two forms: static methods that write into a caller-supplied
 * result object, and operators that allocate a new Matrix3 and either delegate to those methods or
 * compute the fields inline. Conversion from a Matrix3x3 goes through SetColumns or a direct field
 * copy, and conversion to one goes through a transpose. Row and column indexes are not
 * range-checked; any value other than 0 or 1 selects the third row or column.
 */
using System;
using Achievements;

namespace Skiing
{
    public class Matrix3
    {
        /// <summary>
        /// Field Mrc is row r, column c, and every method treats M11, M12, M13 as row 0.
        /// </summary>
        public float M11;
        public float M12;
        public float M13;
        public float M21;
        public float M22;
        public float M23;
        public float M31;
        public float M32;
        public float M33;

        //
        //  Constructors    -----------------------
        //
        public Matrix3() { }

        public Matrix3(Matrix3 copyMat)
        {
            M11 = copyMat.M11;
            M12 = copyMat.M12;
            M13 = copyMat.M13;
            M21 = copyMat.M21;
            M22 = copyMat.M22;
            M23 = copyMat.M23;
            M31 = copyMat.M31;
            M32 = copyMat.M32;
            M33 = copyMat.M33;
        }

        public Matrix3(bool makeIdentityMatrix)
        {
            // False sets all fields to zero and returns early, while true falls through and sets
            // the identity fields.
            if (!makeIdentityMatrix)
            {
                M11 = M12 = M13 = M21 = M22 = M23 = M31 = M32 = M33 = 0;
                return;
            }
            else
            {
                Identity();
            }
            M11 = 1.0f;
            M12 = 0f;
            M13 = 0f;
            M21 = 0f;
            M22 = 1.0f;
            M23 = 0;
            M31 = 0;
            M32 = 0f;
            M33 = 1.0f;
        }

        public Matrix3(Quat rotation)
        {
            // Starts from the identity. Matrix3x3.FromQuaternion then yields three vectors through
            // A(0), A(1) and A(2), and SetColumns places them as columns 0, 1 and 2, overwriting
            // every field.
            M11 = 1f;
            M12 = 0f;
            M13 = 0f;
            M21 = 0f;
            M22 = 1.0f;
            M23 = 0f;
            M31 = 0f;
            M32 = 0f;
            M33 = 1.0f;
            Matrix3x3 value = Matrix3x3.FromQuaternion(rotation);
            SetColumns(value.A(0), value.A(1), value.A(2), true);
        }
        public Matrix3(UnityEngine.Quaternion axisAngle)
        {
            M11 = 1f;
            M12 = 0f;
            M13 = 0f;
            M21 = 0f;
            M22 = 1.0f;
            M23 = 0f;
            M31 = 0f;
            M32 = 0f;
            M33 = 1.0f;
            // Follows the same column placement as the Quat constructor, but the Matrix3x3 here
            // comes from Matrix3x3.A applied to the Unity quaternion.
            Matrix3x3 value = Matrix3x3.A(axisAngle);
            SetColumns(value.A(0), value.A(1), value.A(2), true);
        }
        public Matrix3(float i00, float i01, float i02, float i10, float i11, float i12, float i20, float i21, float i22)
        {
            M11 = i00;
            M12 = i01;
            M13 = i02;
            M21 = i10;
            M22 = i11;
            M23 = i12;
            M31 = i20;
            M32 = i21;
            M33 = i22;
        }

        public Matrix3(float[] vals, bool rowMajor)
        {
            // rowMajor true reads vals in the same order as Index (offset col + 3*row). False
            // reads vals column-major, so vals[1] lands in M21 and vals[3] in M12. Either way vals
            // needs at least nine entries.
            if (rowMajor)
            {
                M11 = vals[0];
                M12 = vals[1];
                M13 = vals[2];
                M21 = vals[3];
                M22 = vals[4];
                M23 = vals[5];
                M31 = vals[6];
                M32 = vals[7];
                M33 = vals[8];
            }
            else
            {
                M11 = vals[0];
                M12 = vals[3];
                M13 = vals[6];
                M21 = vals[1];
                M22 = vals[4];
                M23 = vals[7];
                M31 = vals[2];
                M32 = vals[5];
                M33 = vals[8];
            }
        }

        public Matrix3(Vec3 col0, Vec3 col1, Vec3 col2, bool colMajor)
        {
            // colMajor true makes col0, col1 and col2 the columns, and false makes them rows 0, 1
            // and 2, which is the transpose.
            if (colMajor)
            {
                M11 = col0.X;
                M12 = col1.X;
                M13 = col2.X;
                M21 = col0.Y;
                M22 = col1.Y;
                M23 = col2.Y;
                M31 = col0.Z;
                M32 = col1.Z;
                M33 = col2.Z;
            }
            else
            {
                M11 = col0.X;
                M12 = col0.Y;
                M13 = col0.Z;
                M21 = col1.X;
                M22 = col1.Y;
                M23 = col1.Z;
                M31 = col2.X;
                M32 = col2.Y;
                M33 = col2.Z;
            }
        }

        public Matrix3(float xDiag, float yDiag, float zDiag)
        {
            M11 = xDiag;
            M12 = 0f;
            M13 = 0f;
            M21 = 0f;
            M22 = yDiag;
            M23 = 0f;
            M31 = 0f;
            M32 = 0f;
            M33 = zDiag;
        }
        public override string ToString()
        {
            // Lists the rows in order, separated by " | ", with each entry in braces. The identity
            // prints as {1} {0} {0} | {0} {1} {0} | {0} {0} {1}.
            string Temp = "{" + M11 + "} {" + M12 + "} {" + M13 + "} | ";
            string temp = Temp;
            Temp = temp + "{" + M21 + "} {" + M22 + "} {" + M23 + "} | ";
            temp = Temp;
            Temp = temp + "{" + M31 + "} {" + M32 + "} {" + M33 + "}";
            return Temp;
        }
        //
        //  Public Static Methods   ---------------
        //
        public static void AddInto(ref Matrix3 lhs, ref Matrix3 rhs, ref Matrix3 result)
        {
            // Each result field depends only on the same field of the inputs, so result may be the
            // same object as lhs or rhs.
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
        public static Matrix3 FromMatrix3x3(Matrix3x3 axisAngle)
        {
            Matrix3 result = new Matrix3();
            // The three vectors from axisAngle.A(0), A(1) and A(2) become columns, the same
            // placement the quaternion constructors use.
            result.SetColumns(axisAngle.A(0), axisAngle.A(1), axisAngle.A(2), true);
            return result;
        }
        public static Matrix3 FromAxisAngle(Vec3 axis, float radians)
        {
            // Let c = MathUtil.c(radians), g = MathUtil.g(radians) and axis = (x, y, z). Each
            // diagonal entry is that axis component squared times (1 - c), plus c. Each
            // off-diagonal entry is a pairwise product times (1 - c), plus or minus the third
            // component times g. The axis is used as given, without normalization. Example: axis
            // (0, 0, 1) gives [[c, -g, 0], [g, c, 0], [0, 0, 1]].
            float cos = MathUtil.c(radians);
            float sin = MathUtil.g(radians);
            float compCos = 1.0f - cos;

            float axisSqX = axis.X * axis.X;
            float axisSqY = axis.Y * axis.Y;
            float axisSqZ = axis.Z * axis.Z;

            float sinXY = axis.X * axis.Y * compCos;
            float sinXZ = axis.X * axis.Z * compCos;
            float sinYZ = axis.Y * axis.Z * compCos;

            float xSin = axis.X * sin;
            float ySin = axis.Y * sin;
            float zSin = axis.Z * sin;
            return new Matrix3
            {
                M11 = axisSqX * compCos + cos,
                M12 = sinXY - zSin,
                M13 = sinXZ + ySin,
                M21 = sinXY + zSin,
                M22 = axisSqY * compCos + cos,
                M23 = sinYZ - xSin,
                M31 = sinXZ - ySin,
                M32 = sinYZ + xSin,
                M33 = axisSqZ * compCos + cos
            };
        }
        public static Matrix3 FromRotation(Quat rotation)
        {
            // Uses the same column placement as the Quat constructor. It starts from an all-zero
            // matrix, which SetColumns then fully overwrites.
            Matrix3x3 axisAngle = Matrix3x3.FromQuaternion(rotation);
            Matrix3 result = new Matrix3();
            result.SetColumns(axisAngle.A(0), axisAngle.A(1), axisAngle.A(2), true);
            return result;
        }
        public static Matrix3 FromQuaternion(UnityEngine.Quaternion quat)
        {
            // Wraps the Unity quaternion in a Quat and reuses FromRotation.
            return FromRotation(new Quat(quat));
        }
        public float Determinant()
        {
            // Expands cofactors along row 0, with each cofNN being the signed minor of a row-0
            // entry. Example: the diagonal matrix (2, 3, 4) gives cof00 = 12 and det = 24.
            float cof00 = M22 * M33 - M23 * M32;
            float cof01 = M23 * M31 - M21 * M33;
            float cof02 = M21 * M32 - M22 * M31;
            float det = M11 * cof00 + M12 * cof01 + M13 * cof02;

            return det;
        }
        public Vec3 GetColumn(int col)
        {
            // Any col other than 0 or 1, including a negative one, returns column 2.
            if (col == 0)
            {
                return new Vec3(M11, M21, M31);
            }
            else if (col == 1)
            {
                return new Vec3(M12, M22, M32);
            }
            else
            {
                return new Vec3(M13, M23, M33);
            }
        }

        //get column copy API
        public void GetColumnInto(int whichColumn, ref Vec3 value)
        {
            // Writes into the caller's Vec3 instead of returning a new one, and handles the index
            // the same way as GetColumn.
            if (whichColumn == 0)
            {
                value.X = M11;
                value.Y = M21;
                value.Z = M31;
            }
            else if (whichColumn == 1)
            {
                value.X = M12;
                value.Y = M22;
                value.Z = M32;
            }
            else
            {
                value.X = M13;
                value.Y = M23;
                value.Z = M33;
            }
        }

        public Matrix3x3 ToMatrix3x3()
        {
            // Creates the Matrix3x3 from the transpose's fields in row order, so it receives this
            // matrix's entries column by column.
            return this.Transposed().CreateMatrix3x3();
        }

        public Quat ToRotation()
        {
            // ComputeQuat runs on the transpose, so each of its M23 - M32 style differences reads
            // this matrix's entries with the indexes swapped.
            return this.Transposed().ComputeQuat();
        }

        public Vec3 GetRow(int Row)
        {
            // Any Row other than 0 or 1 returns row 2.
            if (Row == 0)
            {
                return new Vec3(M11, M12, M13);
            }
            else if (Row == 1)
            {
                return new Vec3(M21, M22, M23);
            }
            else
            {
                return new Vec3(M31, M32, M33);
            }
        }

        public void SetColumns(Vec3 col0, Vec3 col1, Vec3 col2, bool colMajor)
        {
            // colMajor true places the vectors as columns, and false places them as rows, matching
            // the four-argument constructor.
            if (colMajor)
            {
                M11 = col0.X;
                M12 = col1.X;
                M13 = col2.X;
                M21 = col0.Y;
                M22 = col1.Y;
                M23 = col2.Y;
                M31 = col0.Z;
                M32 = col1.Z;
                M33 = col2.Z;
            }
            else
            {
                M11 = col0.X;
                M12 = col0.Y;
                M13 = col0.Z;
                M21 = col1.X;
                M22 = col1.Y;
                M23 = col1.Z;
                M31 = col2.X;
                M32 = col2.Y;
                M33 = col2.Z;
            }
        }

        public Matrix3 Inverse()
        {
            // Inv first holds the adjugate, that is, the transposed cofactor matrix. The
            // determinant below reuses Inv.M11, Inv.M21 and Inv.M31, which are the cofactors of
            // row 0.
            Matrix3 Inv = new Matrix3();

            //compute components of cofactor matrix
            Inv.M11 = M22 * M33 - M23 * M32;
            Inv.M12 = M13 * M32 - M12 * M33;
            Inv.M13 = M12 * M23 - M13 * M22;
            Inv.M21 = M23 * M31 - M21 * M33;
            Inv.M22 = M11 * M33 - M13 * M31;
            Inv.M23 = M13 * M21 - M11 * M23;
            Inv.M31 = M21 * M32 - M22 * M31;
            Inv.M32 = M12 * M31 - M11 * M32;
            Inv.M33 = M11 * M22 - M12 * M21;

            //compute determinant via sum-of-products along first row
            float det = M11 * Inv.M11 + M12 * Inv.M21 + M13 * Inv.M31;
            // A determinant whose magnitude is at or below 1.1920929E-12 returns the zero matrix.
            // Past this check det is nonzero, so operator / does not take its MaxValue branch
            // here.
            if (MathUtil.Abs(det) <= 1.1920929E-12F)
            {
                return Zero();
            }
            // Operator / allocates a new matrix, so Inv now refers to a fresh object. Example: the
            // diagonal matrix (2, 4, 8) has det 64 and adjugate diagonal (32, 16, 8), so the
            // inverse diagonal is (0.5, 0.25, 0.125).
            Inv /= det;
            return Inv;
        }

        public static Matrix3 FromDiagonal(float xDiag, float yDiag, float zDiag)
        {
            Matrix3 result = new Matrix3();
            result.M11 = xDiag;
            result.M12 = 0f;
            result.M13 = 0f;
            result.M21 = 0f;
            result.M22 = yDiag;
            result.M23 = 0f;
            result.M31 = 0f;
            result.M32 = 0f;
            result.M33 = zDiag;
            return result;
        }
        public static Matrix3 Identity()
        {
            Matrix3 result = new Matrix3();
            result.M11 = 1.0f;
            result.M12 = 0f;
            result.M13 = 0f;
            result.M21 = 0f;
            result.M22 = 1.0f;
            result.M23 = 0f;
            result.M31 = 0f;
            result.M32 = 0f;
            result.M33 = 1.0f;
            return result;
        }

        /// <summary>
        /// Entry (r, c) is U[r] * V[c], that is, U as a column times V as a row. U = (1, 2, 3) with
        /// V = (1, 0, 0) fills column 0 with 1, 2, 3 and leaves the rest zero.
        /// </summary>
        public static Matrix3 OuterProduct(Vec3 U, Vec3 V)
        {
            return new Matrix3
            {
                M11 = U.X * V.X,
                M12 = U.X * V.Y,
                M13 = U.X * V.Z,
                M21 = U.Y * V.X,
                M22 = U.Y * V.Y,
                M23 = U.Y * V.Z,
                M31 = U.Z * V.X,
                M32 = U.Z * V.Y,
                M33 = U.Z * V.Z
            };
        }
        public static Matrix3 Zero()
        {
            Matrix3 result = new Matrix3();
            result.M11 = 0f;
            result.M12 = 0f;
            result.M13 = 0f;
            result.M21 = 0f;
            result.M22 = 0f;
            result.M23 = 0f;
            result.M31 = 0f;
            result.M32 = 0f;
            result.M33 = 0f;
            return result;
        }

        //matrix multiplication
        public static void Multiply(ref Matrix3 lhs, ref Matrix3 rhs, ref Matrix3 result)
        {
            // Computes the row-by-column product field by field. Result is overwritten while lhs
            // and rhs are still being read, so result must be a different object from both;
            // otherwise later fields use values that have already been overwritten.
            result.M11 = lhs.M11 * rhs.M11;
            result.M11 += lhs.M12 * rhs.M21;
            result.M11 += lhs.M13 * rhs.M31;

            result.M12 = lhs.M11 * rhs.M12;
            result.M12 += lhs.M12 * rhs.M22;
            result.M12 += lhs.M13 * rhs.M32;

            result.M13 = lhs.M11 * rhs.M13;
            result.M13 += lhs.M12 * rhs.M23;
            result.M13 += lhs.M13 * rhs.M33;

            result.M21 = lhs.M21 * rhs.M11;
            result.M21 += lhs.M22 * rhs.M21;
            result.M21 += lhs.M23 * rhs.M31;

            result.M22 = lhs.M21 * rhs.M12;
            result.M22 += lhs.M22 * rhs.M22;
            result.M22 += lhs.M23 * rhs.M32;

            result.M23 = lhs.M21 * rhs.M13;
            result.M23 += lhs.M22 * rhs.M23;
            result.M23 += lhs.M23 * rhs.M33;

            result.M31 = lhs.M31 * rhs.M11;
            result.M31 += lhs.M32 * rhs.M21;
            result.M31 += lhs.M33 * rhs.M31;

            result.M32 = lhs.M31 * rhs.M12;
            result.M32 += lhs.M32 * rhs.M22;
            result.M32 += lhs.M33 * rhs.M32;

            result.M33 = lhs.M31 * rhs.M13;
            result.M33 += lhs.M32 * rhs.M23;
            result.M33 += lhs.M33 * rhs.M33;
        }

        //matrix-scalar multiplication
        public static void ScaleInto(ref Matrix3 lhs, float rhs, ref Matrix3 result)
        {
            // Each field is scaled independently, so result may be the same object as lhs.
            result.M11 = lhs.M11 * rhs;
            result.M12 = lhs.M12 * rhs;
            result.M13 = lhs.M13 * rhs;
            result.M21 = lhs.M21 * rhs;
            result.M22 = lhs.M22 * rhs;
            result.M23 = lhs.M23 * rhs;
            result.M31 = lhs.M31 * rhs;
            result.M32 = lhs.M32 * rhs;
            result.M33 = lhs.M33 * rhs;
        }


        //matrix-vector multiplication
        public static void TransformVector(ref Matrix3 lhs, ref Vec3 rhs, out Vec3 result)
        {
            // Multiplies lhs by rhs as a column vector: each output component is a row of lhs
            // dotted with rhs. Example: the diagonal matrix (2, 3, 4) maps (1, 1, 1) to (2, 3, 4).
            result.X = lhs.M11 * rhs.X + lhs.M12 * rhs.Y + lhs.M13 * rhs.Z;
            result.Y = lhs.M21 * rhs.X + lhs.M22 * rhs.Y + lhs.M23 * rhs.Z;
            result.Z = lhs.M31 * rhs.X + lhs.M32 * rhs.Y + lhs.M33 * rhs.Z;
        }

        //matrix negation
        public static void NegateInto(ref Matrix3 lhs, ref Matrix3 result)
        {
            // Each field is negated independently, so result may alias lhs.
            result.M11 = -lhs.M11;
            result.M12 = -lhs.M12;
            result.M13 = -lhs.M13;
            result.M21 = -lhs.M21;
            result.M22 = -lhs.M22;
            result.M23 = -lhs.M23;
            result.M31 = -lhs.M31;
            result.M32 = -lhs.M32;
            result.M33 = -lhs.M33;
        }
        public void Orthonormalize()
        {
            // Works through the columns in the order 0, 1, 2, following the Gram-Schmidt pattern.
            // Each column is scaled by MathUtil.e of its own squared length. Later columns have
            // their dot product with each earlier column, times that column, subtracted. This
            // subtraction removes the whole projection only when the earlier column already has
            // unit length, so each column must be scaled before later ones are reduced against it.
            float invLength = MathUtil.e(M11 * M11 + M21 * M21 + M31 * M31);
            M11 *= invLength;
            M21 *= invLength;
            M31 *= invLength;

            float dot = M11 * M12 + M21 * M22 + M31 * M32;
            M12 -= dot * M11;
            M22 -= dot * M21;
            M32 -= dot * M31;

            invLength = MathUtil.e(M12 * M12 + M22 * M22 + M32 * M32);
            M12 *= invLength;
            M22 *= invLength;
            M32 *= invLength;

            // Both dot products are taken against column 2 before any subtraction. Column 2 then
            // loses its parts along columns 0 and 1 in a single step.
            float dot1 = M12 * M13 + M22 * M23 + M32 * M33;
            dot = M11 * M13 + M21 * M23 + M31 * M33;
            M13 -= dot * M11 + dot1 * M12;
            M23 -= dot * M21 + dot1 * M22;
            M33 -= dot * M31 + dot1 * M32;

            invLength = MathUtil.e(M13 * M13 + M23 * M23 + M33 * M33);
            M13 *= invLength;
            M23 *= invLength;
            M33 *= invLength;
        }

        //set column API
        public void SetColumn(int whichColumn, Vec3 value)
        {
            // Any whichColumn other than 0 or 1 writes column 2.
            if (whichColumn == 0)
            {
                M11 = value.X;
                M21 = value.Y;
                M31 = value.Z;
            }
            else if (whichColumn == 1)
            {
                M12 = value.X;
                M22 = value.Y;
                M32 = value.Z;
            }
            else
            {
                M13 = value.X;
                M23 = value.Y;
                M33 = value.Z;
            }
        }

        //assignment 
        public void CopyFrom(Matrix3 rhs)
        {
            // Copies the values field by field, so this matrix and rhs remain separate objects.
            M11 = rhs.M11;
            M12 = rhs.M12;
            M13 = rhs.M13;
            M21 = rhs.M21;
            M22 = rhs.M22;
            M23 = rhs.M23;
            M31 = rhs.M31;
            M32 = rhs.M32;
            M33 = rhs.M33;
        }
        public void SetFromMatrix3x3(Matrix3x3 axisAngle)
        {
            // Copies the Matrix3x3 fields one to one with no transpose, whereas FromMatrix3x3
            // places A(0), A(1) and A(2) as columns and ToMatrix3x3 passes a transpose.
            M11 = axisAngle.M11;
            M12 = axisAngle.M12;
            M13 = axisAngle.M13;
            M21 = axisAngle.M21;
            M22 = axisAngle.M22;
            M23 = axisAngle.M23;
            M31 = axisAngle.M31;
            M32 = axisAngle.M32;
            M33 = axisAngle.M33;
        }
        public void SetFromQuaternion(UnityEngine.Quaternion axisAngle)
        {
            // Wraps the Unity quaternion in a Quat and places the resulting Matrix3x3 vectors as
            // columns, matching the Quat constructor.
            Matrix3x3 value = Matrix3x3.FromQuaternion(new Quat(axisAngle));
            this.SetColumns(value.A(0), value.A(1), value.A(2), true);
        }
        public void SetRow(int whichColumn, Vec3 value)
        {
            // Despite the parameter's name, the index selects a row, and any value other than 0 or
            // 1 writes row 2.
            if (whichColumn == 0)
            {
                M11 = value.X;
                M12 = value.Y;
                M13 = value.Z;
            }
            else if (whichColumn == 1)
            {
                M21 = value.X;
                M22 = value.Y;
                M23 = value.Z;
            }
            else
            {
                M31 = value.X;
                M32 = value.Y;
                M33 = value.Z;
            }
        }

        public static void SubtractInto(ref Matrix3 lhs, ref Matrix3 rhs, ref Matrix3 Difference)
        {
            // Works field by field, so Difference may alias lhs or rhs.
            Difference.M11 = lhs.M11 - rhs.M11;
            Difference.M12 = lhs.M12 - rhs.M12;
            Difference.M13 = lhs.M13 - rhs.M13;
            Difference.M21 = lhs.M21 - rhs.M21;
            Difference.M22 = lhs.M22 - rhs.M22;
            Difference.M23 = lhs.M23 - rhs.M23;
            Difference.M31 = lhs.M31 - rhs.M31;
            Difference.M32 = lhs.M32 - rhs.M32;
            Difference.M33 = lhs.M33 - rhs.M33;
        }
        public void ToAxisAngle(out Vec3 axis, out float radians)
        {
            axis = new Vec3();

            // The angle comes from MathUtil.a applied to half of (trace - 1). For the identity,
            // trace 3 makes that argument 1.
            float root, trace = M11 + M22 + M33;
            float cos = 0.5f * (trace - 1f);
            radians = MathUtil.a(cos);
            // There are three cases. If radians is not above zero, the axis gets the constants 1,
            // 0, 0. If radians is between zero and the 3.1415927 bound, the axis comes from the
            // antisymmetric differences M32 - M23, M13 - M31 and M21 - M12 and is then normalized.
            // At or above the bound the matrix is symmetric, those differences vanish, and the
            // axis is rebuilt from the diagonal instead.
            if (radians > 0)
            {
                if (radians < 3.1415927f)
                {
                    axis.A(0, M32 - M23);
                    axis.A(1, M13 - M31);
                    axis.A(2, M21 - M12);
                    axis.Normalize();
                }
                else
                {
                    // The largest diagonal entry decides which component is computed from
                    // MathUtil.H of a diagonal combination. The other two components come from
                    // off-diagonal entries scaled by 0.5 over that component.
                    if (M11 >= M22)
                    {
                        if (M11 >= M33)
                        {
                            axis.A(0, 0.5f * MathUtil.H(M11 - M22 - M33 + 1f));
                            root = 0.5f / axis.A(0);
                            axis.A(1, root * M12);
                            axis.A(2, root * M13);
                        }
                        else
                        {
                            axis.A(2, 0.5f * MathUtil.H(M33 - M11 - M22 + 1f));
                            root = 0.5f / axis.A(2);
                            axis.A(0, root * M13);
                            axis.A(1, root * M23);
                        }
                    }
                    else
                    {
                        if (M22 >= M33)
                        {
                            axis.A(1, 0.5f * MathUtil.H(M22 - M11 - M33 + 1f));
                            root = 0.5f / axis.A(1);
                            axis.A(0, root * M12);
                            axis.A(2, root * M23);
                        }
                        else
                        {
                            axis.A(2, 0.5f * MathUtil.H(M33 - M11 - M22 + 1f));
                            root = 0.5f / axis.A(2);
                            axis.A(0, root * M13);
                            axis.A(1, root * M23);
                        }
                    }
                }
            }
            else
            {
                axis.A(0, 1f);
                axis.A(1, 0f);
                axis.A(2, 0f);
            }
        }

        //transpose
        public static void TransposeInto(ref Matrix3 lhs, ref Matrix3 result)
        {
            // Fields are written while lhs is still being read, so result must be a different
            // object from lhs. Transposed avoids this by building a new matrix.
            result.M11 = lhs.M11;
            result.M12 = lhs.M21;
            result.M13 = lhs.M31;
            result.M21 = lhs.M12;
            result.M22 = lhs.M22;
            result.M23 = lhs.M32;
            result.M31 = lhs.M13;
            result.M32 = lhs.M23;
            result.M33 = lhs.M33;
        }
        public Matrix3 Transposed()
        {
            return new Matrix3
            {
                M11 = this.M11,
                M12 = this.M21,
                M13 = this.M31,
                M21 = this.M12,
                M22 = this.M22,
                M23 = this.M32,
                M31 = this.M13,
                M32 = this.M23,
                M33 = this.M33
            };
        }

        /// <summary>
        /// Passes the fields in row order, and is reached only through ToMatrix3x3, which calls it
        /// on a transpose.
        /// </summary>
        private Matrix3x3 CreateMatrix3x3()
        {
            return new Matrix3x3(M11, M12, M13, M21, M22, M23, M31, M32, M33);
        }
        private Quat ComputeQuat()
        {
            Quat Quaternion;
            Quaternion = new Quat();

            //Algorithm in Ken Shoemake's article in 1987 SIGGRAPH course
            //notes.
            float trace = M11 + M22 + M33;
            // A positive trace takes the first branch. Otherwise the largest diagonal entry picks
            // which of X, Y or Z is computed from MathUtil.H. The remaining components come from
            // sums and differences of mirrored off-diagonal entries, scaled by 0.5 over that root.
            // Example: for the identity the differences are zero, so X, Y and Z are 0 and W is 0.5
            // * MathUtil.H(4).
            if (trace > 0.0f)
            {
                float root = MathUtil.H(trace + 1.0f);
                Quaternion.W = (0.5f) * root;
                root = (0.5f) / root;
                Quaternion.X = (M23 - M32) * root;
                Quaternion.Y = (M31 - M13) * root;
                Quaternion.Z = (M12 - M21) * root;
            }
            else if (M11 >= M22 && M11 >= M33)
            {
                float root = MathUtil.H(1.0f + M11 - M22 - M33);
                float invRoot = 0.5f / root;
                Quaternion.X = 0.5f * root;
                Quaternion.Y = (M12 + M21) * invRoot;
                Quaternion.Z = (M13 + M31) * invRoot;
                Quaternion.W = (M23 - M32) * invRoot;
            }
            else if (M22 > M33)
            {
                float root = MathUtil.H(1.0f + M22 - M11 - M33);
                float invRoot = 0.5f / root;
                Quaternion.X = (M21 + M12) * invRoot;
                Quaternion.Y = 0.5f * root;
                Quaternion.Z = (M32 + M23) * invRoot;
                Quaternion.W = (M31 - M13) * invRoot;
            }
            else
            {
                float root = MathUtil.H(1.0f + M33 - M11 - M22);
                float invroot = 0.5f / root;
                Quaternion.X = (M31 + M13) * invroot;
                Quaternion.Y = (M32 + M23) * invroot;
                Quaternion.Z = 0.5f * root;
                Quaternion.W = (M12 - M21) * invroot;
            }
            return Quaternion;
        }

        //
        //  Private Static Methods   -------------------
        //
        private static int Index(int Row, int Col)
        {
            // Returns the row-major offset matching the rowMajor array constructor: (2, 1) maps to
            // 7, and that vals entry sets M32.
            return Col + 3 * Row;
        }

        //
        //  Operators   ----------------------
        //
        public static Matrix3 operator +(Matrix3 lhs, Matrix3 rhs)
        {
            return new Matrix3
            {
                M11 = lhs.M11 + rhs.M11,
                M12 = lhs.M12 + rhs.M12,
                M13 = lhs.M13 + rhs.M13,
                M21 = lhs.M21 + rhs.M21,
                M22 = lhs.M22 + rhs.M22,
                M23 = lhs.M23 + rhs.M23,
                M31 = lhs.M31 + rhs.M31,
                M32 = lhs.M32 + rhs.M32,
                M33 = lhs.M33 + rhs.M33
            };
        }
        public static Matrix3 operator /(Matrix3 lhs, float rhs)
        {
            Matrix3 Quotient;
            Quotient = new Matrix3();

            // Multiplies by the reciprocal of a nonzero divisor. A divisor of exactly zero sets
            // every entry to float.MaxValue rather than letting infinities or NaN appear.
            if (rhs != 0f)
            {
                float invScalar = 1.0f / rhs;
                Quotient.M11 = lhs.M11 * invScalar;
                Quotient.M12 = lhs.M12 * invScalar;
                Quotient.M13 = lhs.M13 * invScalar;
                Quotient.M21 = lhs.M21 * invScalar;
                Quotient.M22 = lhs.M22 * invScalar;
                Quotient.M23 = lhs.M23 * invScalar;
                Quotient.M31 = lhs.M31 * invScalar;
                Quotient.M32 = lhs.M32 * invScalar;
                Quotient.M33 = lhs.M33 * invScalar;
            }
            else
            {
                Quotient.M11 = float.MaxValue;
                Quotient.M12 = float.MaxValue;
                Quotient.M13 = float.MaxValue;
                Quotient.M21 = float.MaxValue;
                Quotient.M22 = float.MaxValue;
                Quotient.M23 = float.MaxValue;
                Quotient.M31 = float.MaxValue;
                Quotient.M32 = float.MaxValue;
                Quotient.M33 = float.MaxValue;
            }
            return Quotient;
        }
        public static Matrix3 operator *(Matrix3 lhs, Matrix3 rhs)
        {
            Matrix3 Product;
            Product = new Matrix3();
            // A fresh Product keeps Multiply's output separate from both operands, which Multiply
            // requires.
            Matrix3.Multiply(ref lhs, ref rhs, ref Product);
            return Product;
        }
        public static Matrix3 operator *(Matrix3 lhs, float rhs)
        {
            Matrix3 Product;
            Product = new Matrix3();
            Matrix3.ScaleInto(ref lhs, rhs, ref Product);
            return Product;
        }
        public static Vec3 operator *(Matrix3 lhs, Vec3 rhs)
        {
            Vec3 Product;
            Matrix3.TransformVector(ref lhs, ref rhs, out Product);
            return Product;
        }
        public static Matrix3 operator -(Matrix3 lhs, Matrix3 rhs)
        {
            return new Matrix3
            {
                M11 = lhs.M11 - rhs.M11,
                M12 = lhs.M12 - rhs.M12,
                M13 = lhs.M13 - rhs.M13,
                M21 = lhs.M21 - rhs.M21,
                M22 = lhs.M22 - rhs.M22,
                M23 = lhs.M23 - rhs.M23,
                M31 = lhs.M31 - rhs.M31,
                M32 = lhs.M32 - rhs.M32,
                M33 = lhs.M33 - rhs.M33
            };
        }
        public static Matrix3 operator -(Matrix3 lhs)
        {
            Matrix3 Result;
            Result = new Matrix3();

            // Delegates to NegateInto with a newly allocated result.
            Matrix3.NegateInto(ref lhs, ref Result);

            return Result;
        }
    }
}
