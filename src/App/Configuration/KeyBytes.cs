namespace App.Configuration
{
	/// <summary>A big unsigned number given as its big-endian bytes (a key's modulus or exponent).</summary>
	public class KeyBytes
	{
		private readonly byte[] bytes;

		public KeyBytes(byte[] bytes)
		{
			// Copied, so later changes to the caller's array leave the key as it was.
			this.bytes = (byte[])bytes.Clone();
		}

		/// <summary>The bytes, big-endian, as given.</summary>
		public int Length
		{
			get { return bytes.Length; }
		}

		public System.Numerics.BigInteger ToBigInteger()
		{
			// Reversed to little-endian with a spare zero byte, so a leading byte of 0x80 or more
			// still gives a positive number.
			byte[] little = new byte[bytes.Length + 1];
			for (int i = 0; i < bytes.Length; i++)
			{
				little[i] = bytes[bytes.Length - 1 - i];
			}
			return new System.Numerics.BigInteger(little);
		}
	}
}
