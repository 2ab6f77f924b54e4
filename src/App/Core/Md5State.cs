/*
 * Holds a 64-byte block buffer, a two-word bit counter and four state words preset to the standard
 * MD5 initial values. The copy constructor duplicates another instance's array contents, so the
 * copy can advance on its own.
 */
using UnityEngine;

namespace App.Core
{
	public class Md5State 
	{
		public byte[] buffer;
		public uint[] bitCounts;
		public uint[] state;

		public Md5State() 
		{
		    buffer = new byte[64];
		    bitCounts = new uint[2];
		    state = new uint[4];
		    state[0] = 0x67452301;
		    state[1] = 0xefcdab89;
		    state[2] = 0x98badcfe;
		    state[3] = 0x10325476;
		    bitCounts[0] = bitCounts[1] = 0;
		}

		public Md5State(Md5State copy)
		: this()
		{
		    for (int i = 0; i < buffer.Length; ++i)
		        buffer[i] = copy.buffer[i];
		    for (int i = 0; i < state.Length; ++i)
		        state[i] = copy.state[i];
		    for (int i = 0; i < bitCounts.Length; ++i)
		        bitCounts[i] = copy.bitCounts[i];
		}
		
	}
}
