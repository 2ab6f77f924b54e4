namespace App.Configuration
{
	/// <summary>Symmetric XOR cipher with a repeating key: byte i of the data is XORed with key byte
	/// (offset + i) mod key length, so Decrypt(Encrypt(x, n), n) == x.</summary>
	public class XorCipher
	{
		private readonly byte[] key;

		public XorCipher(byte[] key)
		{
			// A null or empty key becomes one byte, so the modulo below never divides by zero.
			this.key = (key == null || key.Length == 0) ? new byte[] { 0 } : (byte[])key.Clone();
		}

		public byte[] Encrypt(byte[] data, int offset)
		{
			return Apply(data, offset);
		}

		public byte[] Decrypt(byte[] data, int offset)
		{
			return Apply(data, offset);
		}

		private byte[] Apply(byte[] data, int offset)
		{
			if (data == null)
			{
				return null;
			}
			byte[] result = new byte[data.Length];
			for (int i = 0; i < data.Length; i++)
			{
				// Widened to long so offset plus i cannot overflow int. For example, with offset 5
				// and a 4-byte key, data byte 0 uses key byte 1.
				result[i] = (byte)(data[i] ^ key[(int)(((long)offset + i) % key.Length)]);
			}
			return result;
		}
	}
}
