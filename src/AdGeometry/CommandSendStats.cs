/*
 * Uploads a data string and an edition name as a stats_diga request.
 */
using Networking;

namespace AdGeometry
{
	public class SendStats : ClientCommand
	{
		public SendStats(State owner, string data, string edition)
			: base(owner, "stats_diga")
		{
			AddParameter("data", data);
			AddParameter("edition", edition);
		}

		public override bool ParseResponse()
		{
			return HasError();
		}
	}
}
