namespace Networking
{
	/// <summary>A connection to a server that a protocol sends its requests over and reads the answers from
	/// (HttpConnection: one HTTP request a send).</summary>
	public interface Connection
	{
		/// <summary>The state that hears of the connection's events and gets the answered commands.</summary>
		global::State GetOwner();

		/// <summary>Whether the connection is open (the Mmx and direct protocols report it as theirs).</summary>
		ConnectionState GetConnectionState();

		void Open(string host, int port, bool isEncrypted, object encrAlgorithm, object compressor);

		/// <summary>Drops what is pending (all connections closed).</summary>
		void Reset();

		void SendBinary(byte[] buffer);

		/// <summary>Pumps the connection; false once it has given up on the request.</summary>
		bool Update();

		/// <summary>The answer to the last send once it is in, else null.</summary>
		byte[] Receive();

		/// <summary>Forgets the request and its retries, so that it can be sent again.</summary>
		void ResetRetry();

		void Cancel();
	}
}
