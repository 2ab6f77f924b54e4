/*
 * Deletes a private tournament by sending its id as ptid; succeeds when the reply carries no
 * error.
 */
using Networking;

namespace AdGeometry
{
	public class DeletePrivateTournament : ClientCommand
	{
		public DeletePrivateTournament(State owner, int tournamentId)
			: base(owner, "deleteprivatetournament")
		{
			AddParameter("ptid", tournamentId);
		}

		public override bool ParseResponse()
		{
			return !HasError();
		}
	}
}
