/*
 * Sends getbestrank with no parameters; success is whatever reading response value 0 into rank
 * reports.
 */
using Networking;


namespace Achievements2
{
	public class GetBestRank : ClientCommand
	{
		public int rank;

		public GetBestRank(State owner)
			: base(owner, "getbestrank")
		{
		}

		public override bool ParseResponse()
		{
			if (HasError())
			{
				return false;
			}
			return GetResponseAt(0, out rank);
		}
	}
}
