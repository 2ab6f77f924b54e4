using System;
using System.Collections.Generic;

namespace Achievements3 {
	// A recorded signal: keys at frames, stored as a stream of frame deltas (one byte each) and a stream of
	// values in one of the stream types (byte, half or float per dimension).
	public abstract class KeyframeCurve {
		public enum StreamType {
			ST_BYTE,
			ST_HALF,
			ST_FLOAT
		}

		// bytes per value of each stream type, by (int)StreamType
		public static readonly int[] StreamTypeSizes= new int[] { 1, 2, 4 };

		public int Dimensions;
		public List<CurveKey> Keys;

		/// <summary>
		/// GetError takes key indices. The Vector3Curve FindMaxError takes frames and returns the
		/// worst key's frame.
		/// </summary>
		public abstract float GetError(int j, int k, int l);
		public abstract void FindMaxError(int j, int k, out int l, out float m);
		public abstract void ReadFrom(byte[] j, int k, int l, int m, StreamType n);
		public abstract void Simplify(float j);
		/// <summary>
		/// Write and WriteTimes advance k past what they wrote. j must already be large enough.
		/// </summary>
		public abstract void Write(ref byte[] j, ref int k, StreamType l);
		public abstract void WriteTimes(ref byte[] j, ref int k);

		// the half-precision float stored little-endian in two bytes at offset
		public float HalfToFloat(byte[] bytes, int offset) {
			// Low byte first: bytes 00 3C give 0x3C00, which is 1.0.
			ushort bits= (ushort) (bytes[offset] | (bytes[offset + 1] << 8));
			return (float) BitConverter.UInt16BitsToHalf(bits);
		}

		// the value as a half-precision float in two bytes, little-endian
		public byte[] FloatToHalf(float value) {
			ushort bits= BitConverter.HalfToUInt16Bits((Half) value);
			return new byte[] { (byte) (bits & 0xFF), (byte) (bits >> 8) };
		}
	}
}
