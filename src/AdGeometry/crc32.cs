namespace AdGeometry
{
	/// <summary>The CRC-32 checksum (IEEE 802.3, polynomial 0xEDB88320) that guards the IGA statistics stored in the profile.</summary>
	public class crc32
	{
		/// <summary>
		/// Lookup table for a byte-at-a-time CRC; entry i is byte i run through eight shift-and-XOR
		/// rounds.
		/// </summary>
		private static readonly uint[] table = CreateTable();

		private static uint[] CreateTable()
		{
			uint[] result = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				result[i] = c;
			}
			return result;
		}

		public uint Compute(byte[] data)
		{
			return Compute(data, data.Length);
		}

		/// <summary>The checksum of the first length bytes.</summary>
		public uint Compute(byte[] data, int length)
		{
			uint crc = 0xFFFFFFFFu;
			for (int i = 0; i < length; i++)
			{
				crc = table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFFu;
		}
	}
}
