/*
 * Sends an errorproducer request, optionally with an errorcode value; ParseResponse reports true
 * only when the reply holds an error.
 */
using Networking;

namespace AdGeometry
{
	public class ErrorProducer : ClientCommand
	{
		public ErrorProducer(State owner)
			: base(owner, "errorproducer")
		{
		}

		public ErrorProducer(State owner, int errorCode)
			: base(owner, "errorproducer")
		{
			AddParameter("errorcode", errorCode);
		}

		public override bool ParseResponse()
		{
			return HasError();
		}
	}
}
