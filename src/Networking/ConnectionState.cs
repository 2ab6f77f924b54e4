namespace Networking
{
	/// <summary>Where a connection stands: the protocols report it as their ProtocolState (IDLE, CONNECTING, CONNECTED).</summary>
	public enum ConnectionState
	{
		/// <summary>
		/// This is the value before Open and after any failure, close or timeout.
		/// </summary>
		DISCONNECTED,
		CONNECTING,
		CONNECTED
	}
}
