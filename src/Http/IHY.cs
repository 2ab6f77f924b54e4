namespace Http
{
	///<summary>Base class for connection events</summary>
	public abstract class ConnectionEvent
	{
		/// <summary>
		/// Only the derived event types are ever created.
		/// </summary>
		protected ConnectionEvent ()
		{
		}
	}

	///<summary>Connection opened</summary>
	public class ConnectionOpenedEvent : ConnectionEvent
	{
		public ConnectionOpenedEvent ()
		{
		}
	}

	///<summary>Connection closed (end of life)</summary>
	public class ConnectionClosedEvent : ConnectionEvent
	{
		///<summary>True if server hang up</summary>
		public bool WasGraceful;

		/// <summary>
		/// True when the server hung up.
		/// </summary>
		public ConnectionClosedEvent (bool wasGraceful)
		{
			WasGraceful = wasGraceful;
		}
	}

	///<summary>Connection failed (end of life)</summary>
	public class ConnectionFailedEvent : ConnectionEvent
	{
		public ConnectionFailedEvent ()
		{
		}
	}

	///<summary>Unknown message (end of life)</summary>
	public class ConnectionErrorEvent : ConnectionEvent
	{
		public ConnectionErrorEvent ()
		{
		}
	}
}
