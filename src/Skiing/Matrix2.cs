/*
 * Stores and manipulates a 2x2 float matrix held in a four-element row-major array, where entry
 * (row, col) lives at index col + 2*row. Constructors either fill the array directly or delegate
 * to the Set methods, which overwrite all four entries in place. Rows and columns are exchanged
 * with Point2 values through its A accessor. Inverse builds a new matrix and leaves this one
 * unchanged, and the * operator multiplies the matrix by a column vector.
 */
using System;

using Achievements;

namespace Skiing
{
    public class Matrix2
    {
        /// <summary>
        /// Row-major storage: [0]=(0,0), [1]=(0,1), [2]=(1,0), [3]=(1,1). The initializer runs
        /// before every constructor body, so the constructors that write single indices always have
        /// four slots.
        /// </summary>
        protected float[] Elements = new float[4];

        //
        //  Constructors    -------------------------
        //
        public Matrix2(bool makeIdentityMatrix)
        {
            if (makeIdentityMatrix)
            {
                this.SetIdentity();
            }
            else
            {
                this.Reset();
            }
        }

        public Matrix2(Matrix2 copyMat)
        {
            // Cloning gives this matrix its own array, so a later Reset or Set on either matrix
            // does not affect the other.
            Elements = copyMat.Elements.Clone() as float[];
        }

        public Matrix2(float valAA, float valAB, float valBA, float valBB)
        {
            Elements[0] = valAA;
            Elements[1] = valAB;
            Elements[2] = valBA;
            Elements[3] = valBB;
        }

        public Matrix2(float[] vals, bool rowMajor)
        {
            if (rowMajor)
            {
                Elements = vals.Clone() as float[];
            }
            else
            {
                // With column-major input the 2x2 is transposed into row-major storage by swapping
                // the off-diagonal entries.
                Elements[0] = vals[0];
                Elements[1] = vals[2];
                Elements[2] = vals[1];
                Elements[3] = vals[3];
            }
        }

        public Matrix2(Point2 col0, Point2 col1, bool colMajor)
        {
            // When colMajor is true, col0 and col1 become the matrix columns. Otherwise they are
            // stored as rows 0 and 1.
            if (colMajor)
            {
                Elements[0] = col0.A(0);
                Elements[1] = col1.A(0);
                Elements[2] = col0.A(1);
                Elements[3] = col1.A(1);
            }
            else
            {
                Elements[0] = col0.A(0);
                Elements[1] = col0.A(1);
                Elements[2] = col1.A(0);
                Elements[3] = col1.A(1);
            }
        }

        public Matrix2(Point2[] cols, bool colMajor)
        {
            if (colMajor)
            {
                Elements[0] = cols[0].A(0);
                Elements[1] = cols[1].A(0);
                Elements[2] = cols[0].A(1);
                Elements[3] = cols[1].A(1);
            }
            else
            {
                Elements[0] = cols[0].A(0);
                Elements[1] = cols[0].A(1);
                Elements[2] = cols[1].A(0);
                Elements[3] = cols[1].A(1);
            }
        }

        public Matrix2(float val1, float val2)
        {
            SetScale(val1, val2);
        }

        public Matrix2(float val1)
        {
            SetRotation(val1);
        }

        public Matrix2(Point2 col0, Point2 col1)
        {
            SetOuterProduct(col0, col1);
        }

        //
        //  Public Functions    --------------------
        //
        public void SetRotation(float radians)
        {
            // The result keeps [1] equal to the negation of [2] and [3] equal to [0]. [0] and [3]
            // come from MathUtil.c, and [2] comes from MathUtil.g.
            Elements[0] = MathUtil.c(radians);
            Elements[2] = MathUtil.g(radians);
            Elements[1] = -Elements[2];
            Elements[3] = Elements[0];
        }

        public Point2 GetColumn(int col)
        {
            Point2 vec;
            vec = new Point2();

            // Stepping j by 2 from col walks down one column, so col must be 0 or 1.
            for (int i = 0, j = col; i < 2; i++, j += 2)
            {
                vec.A(i, Elements[j]);
            }
            return vec;
        }

        public void CopyTo(ref float[] vals)
        {
            int j = 0, i = 0;

            // The outer loop runs over columns, so the output is column-major. Rows [1,2] and
            // [3,4] give vals = 1, 3, 2, 4, and vals needs at least four slots.
            while (j < 2)
            {
                for (int k = 0; k < 2; k++)
                {
                    vals[i++] = Elements[Index(k, j)];
                }

                j++;
            }
        }

        public Point2 GetRow(int row)
        {
            Point2 vec;
            vec = new Point2();

            for (int i = 0, j = 2 * row; i < 2; i++, j++)
            {
                vec.A(i, Elements[j]);
            }
            return vec;
        }

        public Matrix2 Inverse()
        {
            Matrix2 Abs = new Matrix2(true);
            // Uses the adjugate divided by the determinant. For rows [2,0],[0,4] the determinant
            // is 8, giving rows [0.5,0],[0,0.25].
            float det = Elements[0] * Elements[3] - Elements[1] * Elements[2];
            if (MathUtil.Abs(det) > 1.1920929E-12F)
            {
                float invDet = 1.0f / det;
                Abs.Elements[Index(0,0)] = Elements[3] * invDet;
                Abs.Elements[Index(0,1)] = -Elements[1] * invDet;
                Abs.Elements[Index(1,0)] = -Elements[2] * invDet;
                Abs.Elements[Index(1,1)] = Elements[0] * invDet;
            }
            else
            {
                // A determinant at or below the threshold gives the all-zero matrix, not the
                // identity, so callers can detect it with IsZero.
                Abs.Reset();
            }
            return Abs;
        }

        public bool IsZero()
        {
            foreach (float val in Elements)
            {
                if (val != 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void SetScale(float diag1, float diag2)
        {
            Elements[0] = diag1;
            Elements[1] = 0.0f;
            Elements[2] = 0.0f;
            Elements[3] = diag2;
        }

        public void SetIdentity()
        {
            Elements[0] = 1.0f;
            Elements[1] = 0.0f;
            Elements[2] = 0.0f;
            Elements[3] = 1.0f;
        }

        public void SetOuterProduct(Point2 outerCol, Point2 outerRow)
        {
            // Entry (i,j) is outerCol[i] * outerRow[j]. With (1,2) and (3,4) this gives rows
            // [3,4],[6,8].
            Elements[0] = outerCol.A(0) * outerRow.A(0);
            Elements[1] = outerCol.A(0) * outerRow.A(1);
            Elements[2] = outerCol.A(1) * outerRow.A(0);
            Elements[3] = outerCol.A(1) * outerRow.A(1);
        }

        public void Reset()
        {
            // Swaps in a fresh zeroed array instead of clearing the old one.
            Elements = new float[4];
        }

        public void SetColumn(int col, Point2 colVec)
        {
            for (int i = 0, j = col; i < 2; i++, j += 2)
            {
                Elements[j] = colVec.A(i);
            }
        }

        public void SetRow(int Row, Point2 Colvec)
        {
            for (int i = 0, j = 2 * Row; i < 2; i++, j++)
            {
                Elements[j] = Colvec.A(i);
            }
        }

        private static int Index(int Row, int Col)
        {
            return Col + 2 * Row;
        }

        //
        //  Operators   ----------------------
        //
        public static Point2 operator *(Matrix2 lhs, Point2 rhs)
        {
            Point2 result;
            result = new Point2();

            for (int i = 0; i < 2; i++)
            {
                // Each component starts at zero and sums row i times rhs. For rows [1,2],[3,4] and
                // (5,6) this gives (17,39).
                result.A(i, 0);
                for (int j = 0; j < 2; j++)
                {
                    result.A(i, result.A(i) + lhs.Elements[Index(i, j)] * rhs.A(j));
                }
            }
            return result;
        }
    }
}
