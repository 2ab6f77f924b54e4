/*
 * Create always returns a new HttpRequest as its ConnectionRequest.
 */
using Http;

namespace Networking
{
	public class ConnectionFactory
	{
		public ConnectionFactory ()
		{
		}

		public static ConnectionRequest Create ()
		{
			return new HttpRequest ();
		}
	}
}
