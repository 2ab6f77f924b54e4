namespace Http
{
	/// <summary>Where a protocol stands with its server: idle, logging in (the two phases of the authorize),
	/// connected, or waiting for a retry after a connection error.</summary>
	public enum ProtocolState
	{
		IDLE,
		CONNECTING,
		CONNECTING2,
		CONNECTED,
		/// <summary>
		/// The protocol waits here after a connection error until it is retried.
		/// </summary>
		RETRYABLE
	}
}
