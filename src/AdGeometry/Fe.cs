/*
 * Dense double matrix with bounds-asserted element access, row copy helpers, transpose,
 * multiplication by matrices and GVectors, and inversion. Invert deep-clones the matrix and runs
 * Gauss-Jordan elimination with full pivoting on the clone, swapping rows through SwapRows, which
 * in turn goes through GetRow and SetRow2. The multiplication operators and Transpose allocate new
 * results and read the backing arrays directly, asserting only that the dimensions fit.
 */
using System;
using App.Core;

namespace AdGeometry
{
	[Serializable]
	public class GMatrix
	{
		public GMatrix(int rows = 0, int columns = 0)
		{
			Resize(rows, columns);
		}

		public double this[int row, int column]
		{
			get
			{
				Global.AssertWithMessage(row >= 0 && row < rowCount && column >= 0 && column < columnCount, "Getting GMatrix element [" + row + "," + column + "] is out of range (" + rowCount + "," + columnCount + ").");
				return values[row, column];
			}
			set
			{
				Global.AssertWithMessage(row >= 0 && row < rowCount && column >= 0 && column < columnCount, "Setting GMatrix element [" + row + "," + column + "] is out of range (" + rowCount + "," + columnCount + ").");
				values[row, column] = value;
			}
		}

		public int ColumnCount()
		{
			return columnCount;
		}

		/// <summary>
		/// Returns false for a non-square matrix, leaving result untouched, or for a singular one,
		/// in which case result holds partly eliminated values; an empty matrix returns true.
		/// </summary>
		public bool Invert(ref GMatrix result)
		{
			if (rowCount > 0 && rowCount != columnCount)
			{
				return false;
			}
			int size = rowCount;
			result = Global.DeepClone(this);
			var pivotColumns = new int[size];
			var pivotRows = new int[size];
			var used = new bool[size];
			for (var k = 0; k < size; k++)
			{
				used[k] = false;
			}
			var pivotRow = 0;
			var pivotColumn = 0;
			// Each pass picks the largest absolute element among unused rows and columns as its
			// pivot; e.g. in [[1,2],[3,4]] the first pivot is 4 at (1,1).
			for (var k = 0; k < size; k++)
			{
				double max = 0.0;
				for (var row = 0; row < size; row++)
				{
					if (!used[row])
					{
						for (var column = 0; column < size; column++)
						{
							if (!used[column])
							{
								var value = Math.Abs(result[row, column]);
								if (value > max)
								{
									max = value;
									pivotRow = row;
									pivotColumn = column;
								}
							}
						}
					}
				}
				if (max == 0.0)
				{
					return false;
				}
				used[pivotColumn] = true;
				// Moving the pivot row to index pivotColumn puts the pivot on the diagonal, which
				// is why one used flag serves for both its row and its column.
				if (pivotRow != pivotColumn)
				{
					result.SwapRows(pivotRow, pivotColumn);
				}
				pivotRows[k] = pivotRow;
				pivotColumns[k] = pivotColumn;
				// Storing 1 before scaling the row makes that slot end up as 1/pivot, so the
				// inverse is built in place without a separate identity matrix.
				var inverse = 1.0 / result[pivotColumn, pivotColumn];
				result[pivotColumn, pivotColumn] = 1.0;
				for (var column = 0; column < size; column++)
				{
					result[pivotColumn, column] = result[pivotColumn, column] * inverse;
				}
				for (var row = 0; row < size; row++)
				{
					if (row != pivotColumn)
					{
						var factor = result[row, pivotColumn];
						// The same trick applies to the other rows: zeroing the pivot column first
						// leaves -factor/pivot there after the subtraction.
						result[row, pivotColumn] = 0.0;
						for (var column = 0; column < size; column++)
						{
							result[row, column] = result[row, column] - result[pivotColumn, column] * factor;
						}
					}
				}
			}
			// Row swaps made during elimination become column swaps of the inverse, undone here in
			// reverse order of the passes.
			for (var k = size - 1; k >= 0; k--)
			{
				if (pivotRows[k] != pivotColumns[k])
				{
					for (var row = 0; row < size; row++)
					{
						var temp = result[row, pivotRows[k]];
						result[row, pivotRows[k]] = result[row, pivotColumns[k]];
						result[row, pivotColumns[k]] = temp;
					}
				}
			}
			return true;
		}

		public GVector GetRow(int index)
		{
			Global.Assert(0 <= index && index < rowCount);
			var row = new GVector(columnCount);
			for (var k = 0; k < columnCount; k++)
			{
				row[k] = values[index, k];
			}
			return row;
		}

		public int RowCount()
		{
			return rowCount;
		}

		public void SetRow2(int index, GVector row)
		{
			Global.AssertWithMessage(0 <= index && index < rowCount && row.Length() == columnCount, "GMatrix: cannot execute SetRow().");
			for (var i = 0; i < columnCount; i++)
			{
				values[index, i] = row[i];
			}
		}

		/// <summary>
		/// Old contents are dropped, and new elements start at 0.
		/// </summary>
		public void Resize(int rows, int columns)
		{
			values = null;
			if (rows > 0 && columns > 0)
			{
				rowCount = rows;
				columnCount = columns;
				values = new double[rows, columns];
				values.Initialize();
			}
		}

		/// <summary>
		/// Copies through GetRow, so each swap allocates a temporary GVector holding one row.
		/// </summary>
		public void SwapRows(int first, int second)
		{
			Global.Assert(0 <= first && first < rowCount && 0 <= second && second < rowCount);
			var row = GetRow(first);
			SetRow2(first, GetRow(second));
			SetRow2(second, row);
		}

		public GMatrix Transpose()
		{
			var matrix = new GMatrix(columnCount, rowCount);
			for (var i = 0; i < rowCount; i++)
			{
				for (var j = 0; j < columnCount; j++)
				{
					matrix.values[j, i] = values[i, j];
				}
			}
			return matrix;
		}

		public static GMatrix operator *(GMatrix left, GMatrix right)
		{
			Global.Assert(left.columnCount == right.rowCount);
			var matrix = new GMatrix(left.rowCount, right.columnCount);
			for (var i = 0; i < matrix.rowCount; i++)
			{
				for (var j = 0; j < matrix.columnCount; j++)
				{
					for (var k = 0; k < left.columnCount; k++)
					{
						// Accumulates into freshly allocated zeros; e.g. a 2x3 times a 3x4 gives a
						// 2x4, each entry summing 3 products.
						matrix.values[i, j] += left.values[i, k] * right.values[k, j];
					}
				}
			}
			return matrix;
		}

		/// <summary>
		/// Column vector form: entry i is row i of the matrix dotted with the vector.
		/// </summary>
		public static GVector operator *(GMatrix left, GVector right)
		{
			Global.Assert(right.Length() == left.columnCount);
			var res = new GVector(left.rowCount);
			for (var i = 0; i < left.rowCount; i++)
			{
				for (var j = 0; j < left.columnCount; j++)
				{
					res[i] = res[i] + left.values[i, j] * right[j];
				}
			}
			return res;
		}

		/// <summary>
		/// Row vector form: entry i is the vector dotted with column i of the matrix.
		/// </summary>
		public static GVector operator *(GVector left, GMatrix right)
		{
			Global.Assert(left.Length() == right.rowCount);
			var res = new GVector(right.columnCount);
			for (var i = 0; i < right.columnCount; i++)
			{
				for (var j = 0; j < right.rowCount; j++)
				{
					res[i] = res[i] + left[j] * right[j, i];
				}
			}
			return res;
		}

		private int columnCount;
		private int rowCount;
		private double[,] values;
	}

}
