/*
 * Computes an MD5 digest as a stream. Update fills the 64-byte buffer in the Md5State context and
 * runs TransformBlock on each full block. GetDigest then appends the padding and the bit count
 * through Update itself, reads the four state words out as the 16-byte result, and puts back the
 * context it saved before padding. The result stays cached until the next Update, so Hash and
 * GetDigestString can be read again without recomputing.
 */
using System.Text;

namespace App.Core
{
	/// <summary>MD5 message digest over 64-byte blocks (RFC 1321). TransformBlock is the compression step;
	/// a subclass may replace it (DigestTransform). A, a, B, b are the four round functions.</summary>
	public class BlockDigest
	{
		private static readonly byte[] Padding = CreatePadding();

		/// <summary>
		/// Holds the four chaining words, the 64-bit bit count as two words (low word first) and
		/// the partly filled block buffer.
		/// </summary>
		private Md5State context = new Md5State();
		private byte[] digest;

		public BlockDigest()
		{
		}

		/// <summary>The digest of everything added so far (finishes the hash).</summary>
		public byte[] Hash
		{
			get { return GetDigest(); }
		}

		public void Update(byte[] input)
		{
			Update(input, input.Length);
		}

		public void Update(byte[] input, int inputLen)
		{
			// Any added input invalidates the cached digest.
			digest = null;
			// Counts the bytes already waiting in the buffer: the byte count modulo 64.
			int index = (int)((context.bitCounts[0] >> 3) & 0x3F);
			uint addedBits = (uint)inputLen << 3;
			context.bitCounts[0] += addedBits;
			// If the low word wrapped around, the addition carried, so the high word is
			// incremented.
			if (context.bitCounts[0] < addedBits)
			{
				context.bitCounts[1]++;
			}
			// Shifting inputLen left by 3 drops its top three bits, so they are added to the high
			// word here.
			context.bitCounts[1] += (uint)inputLen >> 29;
			int partLen = 64 - index;
			int i = 0;
			// Example: with 10 bytes buffered and 100 added, 54 bytes complete the buffer, which
			// is transformed. The loop stops because 54 + 63 is not below 100, and the last 46
			// bytes are buffered from offset 0.
			if (inputLen >= partLen)
			{
				System.Array.Copy(input, 0, context.buffer, index, partLen);
				TransformBlock(context, context.buffer, 0);
				for (i = partLen; i + 63 < inputLen; i += 64)
				{
					TransformBlock(context, input, i);
				}
				index = 0;
			}
			System.Array.Copy(input, i, context.buffer, index, inputLen - i);
		}

		public byte[] GetDigest()
		{
			if (digest != null)
			{
				return digest;
			}
			Md5State saved = new Md5State(context);
			byte[] bits = new byte[8];
			// The length is encoded before the padding, so it counts only the message bits.
			Encode(bits, context.bitCounts, 8);
			int index = (int)((context.bitCounts[0] >> 3) & 0x3F);
			// Pads to 56 mod 64, leaving room for the 8-byte count. Example: index 60 needs 60
			// bytes, reaching 120.
			int padLen = (index < 56) ? (56 - index) : (120 - index);
			Update(Padding, padLen);
			Update(bits, 8);
			byte[] result = new byte[16];
			Encode(result, context.state, 16);
			// Replaces the padded context with saved, which was taken before the padding.
			context = saved;
			digest = result;
			return result;
		}

		public string GetDigestString()
		{
			return A(GetDigest());
		}

		/// <summary>Lower-case hex text of the bytes.</summary>
		public static string A(byte[] data)
		{
			StringBuilder builder = new StringBuilder(data.Length * 2);
			foreach (byte value in data)
			{
				builder.Append(value.ToString("x2"));
			}
			return builder.ToString();
		}

		/// <summary>Reads length bytes from offset as little-endian 32-bit words.</summary>
		protected uint[] A(byte[] block, int length, int offset)
		{
			uint[] words = new uint[length / 4];
			for (int i = 0, j = offset; i < words.Length; i++, j += 4)
			{
				words[i] = (uint)block[j] | ((uint)block[j + 1] << 8) | ((uint)block[j + 2] << 16) | ((uint)block[j + 3] << 24);
			}
			return words;
		}

		protected uint A(uint a, uint b, uint c, uint d, uint x, int s, uint t)
		{
			return b + RotateLeft(a + ((b & c) | (~b & d)) + x + t, s);
		}

		protected uint a(uint a, uint b, uint c, uint d, uint x, int s, uint t)
		{
			return b + RotateLeft(a + ((b & d) | (c & ~d)) + x + t, s);
		}

		protected uint B(uint a, uint b, uint c, uint d, uint x, int s, uint t)
		{
			return b + RotateLeft(a + (b ^ c ^ d) + x + t, s);
		}

		protected uint b(uint a, uint b, uint c, uint d, uint x, int s, uint t)
		{
			return b + RotateLeft(a + (c ^ (b | ~d)) + x + t, s);
		}

		protected virtual void TransformBlock(Md5State context, byte[] block, int offset)
		{
			uint[] x = A(block, 64, offset);
			uint a0 = context.state[0], b0 = context.state[1], c0 = context.state[2], d0 = context.state[3];
			uint[] k = new uint[64];
			for (int i = 0; i < 64; i++)
			{
				// Each constant is the integer part of |sin(i + 1)| times 2^32.
				k[i] = (uint)(long)System.Math.Floor(System.Math.Abs(System.Math.Sin(i + 1)) * 4294967296.0);
			}
			int[] s1 = { 7, 12, 17, 22 }, s2 = { 5, 9, 14, 20 }, s3 = { 4, 11, 16, 23 }, s4 = { 6, 10, 15, 21 };
			uint aa = a0, bb = b0, cc = c0, dd = d0;
			for (int i = 0; i < 64; i++)
			{
				uint f;
				// Each group of 16 steps uses its own round function, message word order and set
				// of shifts.
				int round = i / 16;
				if (round == 0) f = A(aa, bb, cc, dd, x[i], s1[i % 4], k[i]);
				else if (round == 1) f = a(aa, bb, cc, dd, x[(1 + 5 * i) % 16], s2[i % 4], k[i]);
				else if (round == 2) f = B(aa, bb, cc, dd, x[(5 + 3 * i) % 16], s3[i % 4], k[i]);
				else f = b(aa, bb, cc, dd, x[(7 * i) % 16], s4[i % 4], k[i]);
				// Rotates the working words, so the new value becomes bb and the old dd becomes
				// aa.
				aa = dd;
				dd = cc;
				cc = bb;
				bb = f;
			}
			// Adds the block's result to the chaining words instead of overwriting them.
			context.state[0] += aa;
			context.state[1] += bb;
			context.state[2] += cc;
			context.state[3] += dd;
		}

		private static uint RotateLeft(uint value, int shift)
		{
			// Every shift passed here lies between 4 and 23, so both shift amounts are in range.
			return (value << shift) | (value >> (32 - shift));
		}

		private static void Encode(byte[] output, uint[] input, int length)
		{
			for (int i = 0, j = 0; j < length; i++, j += 4)
			{
				output[j] = (byte)(input[i] & 0xFF);
				output[j + 1] = (byte)((input[i] >> 8) & 0xFF);
				output[j + 2] = (byte)((input[i] >> 16) & 0xFF);
				output[j + 3] = (byte)((input[i] >> 24) & 0xFF);
			}
		}

		private static byte[] CreatePadding()
		{
			byte[] padding = new byte[64];
			// The padding is a single 1 bit (0x80) followed by zero bytes.
			padding[0] = 0x80;
			return padding;
		}
	}
}
