/*
 * A fixed-length vector of doubles that GMatrix multiplies and fills row by row; elements are read
 * and written straight through the backing array.
 */
namespace AdGeometry
{
	public class GVector
	{
		public GVector(int size = 0)
		{
			Resize(size);
		}

		public double this[int index]
		{
			get
			{
				return values[index];
			}
			set
			{
				values[index] = value;
			}
		}

		public double Get(int index) { return this[index]; }

		public void Set(int index, double value) { this[index] = value; }

		public int Length()
		{
			return length;
		}

		/// <summary>
		/// Old contents are always dropped; a size of zero or less leaves no array, so any indexing
		/// afterwards throws.
		/// </summary>
		public void Resize(int size)
		{
			values = null;
			if (size > 0)
			{
				length = size;
				values = new double[length];
				values.Initialize();
			}
			else
			{
				length = 0;
			}
		}

		private int length;
		private double[] values;
	}

}
