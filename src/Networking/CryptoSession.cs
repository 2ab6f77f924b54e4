using System.Text;
using App.Core;
using App.Configuration;

namespace Networking
{
	/// <summary>The encryption of a connection's packets (WwwConnection takes it as Open's crypto argument): each
	/// packet is ciphered with the session key, offset by its sequence number, so a packet replayed in another place
	/// does not read; the open request announces the key's checksum and carries the session's crypto data.</summary>
	public class CryptoSession
	{
		private readonly byte[] key;

		private readonly XorCipher cipher;

		public CryptoSession(byte[] key)
		{
			this.key = key;
			cipher = new XorCipher(key);
		}

		/// <summary>The packet sent with the open request: the hex checksum of the session key.</summary>
		public string A()
		{
			byte[] digest;
			// The checksum covers the whole key. Each digest byte becomes two lowercase hex
			// digits, so 0x0A gives "0a".
			HashUtility.ComputeAltChecksum(out digest, key, key.Length);
			var hex = new StringBuilder();
			foreach (byte b in digest)
			{
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}

		/// <summary>Appends the session's crypto data to the open request.</summary>
		public void A(StringBuilder builder, object data)
		{
			// Null data appends nothing. Other data is escaped so it can sit inside the request
			// URL.
			if (data != null)
			{
				builder.Append(System.Uri.EscapeDataString(data.ToString()));
			}
		}

		/// <summary>Enciphers an outgoing packet of the given send sequence number.</summary>
		public byte[] A(byte[] data, int sequence)
		{
			// Both ends must use the same sequence number, so a packet is only deciphered
			// correctly with the number it was sent under.
			return cipher.Encrypt(data, sequence);
		}

		/// <summary>Deciphers an incoming packet of the given receive sequence number.</summary>
		public byte[] a(byte[] data, int sequence)
		{
			return cipher.Decrypt(data, sequence);
		}
	}
}
