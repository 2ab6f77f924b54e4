namespace App.Configuration
{
	/// <summary>The raw RSA transform of one block: the input, read as a big-endian number, raised to the exponent
	/// modulo the modulus. With the public exponent it opens a signature (forEncryption false: the block in is as long
	/// as the modulus, the block out is the padded digest).</summary>
	public class CipherTransform
	{
		private readonly System.Numerics.BigInteger exponent;

		private readonly System.Numerics.BigInteger modulus;

		private readonly int blockSize;

		private readonly bool forEncryption;

		public CipherTransform(KeyBytes exponent, KeyBytes modulus, bool forEncryption)
		{
			this.exponent = exponent.ToBigInteger();
			this.modulus = modulus.ToBigInteger();
			this.blockSize = modulus.Length;
			this.forEncryption = forEncryption;
		}

		/// <summary>The size of an output block: the modulus's length.</summary>
		public int A()
		{
			return blockSize;
		}

		/// <summary>Transforms the block of input at inOff into output at outOff (right-aligned, zero-filled); the
		/// number of bytes written.</summary>
		public int a(byte[] input, int inOff, byte[] output, int outOff)
		{
			int length = System.Math.Min(blockSize, input.Length - inOff);
			// One spare zero byte at the high end keeps the little-endian number non-negative. For
			// example, input {0x80} reads as 128, not -128.
			byte[] little = new byte[length + 1];
			for (int i = 0; i < length; i++)
			{
				little[i] = input[inOff + length - 1 - i];
			}
			System.Numerics.BigInteger value = new System.Numerics.BigInteger(little);
			// A block at or above the modulus is rejected, because the result would be taken
			// modulo a smaller number than the input.
			if (value >= modulus)
			{
				throw new System.ArgumentException(forEncryption ? "block too large for the key" : "signature too large for the key");
			}
			byte[] result = System.Numerics.BigInteger.ModPow(value, exponent, modulus).ToByteArray();
			int count = result.Length;
			// ToByteArray adds a zero sign byte when the top bit is set. It is dropped so it never
			// lands in the output.
			if (count > 0 && result[count - 1] == 0)
			{
				count--;
			}
			for (int i = 0; i < blockSize; i++)
			{
				output[outOff + i] = 0;
			}
			for (int i = 0; i < count && i < blockSize; i++)
			{
				// Reverses back to big-endian, right-aligned in blockSize bytes. The leading bytes
				// stay zero.
				output[outOff + blockSize - 1 - i] = result[i];
			}
			return blockSize;
		}
	}
}
