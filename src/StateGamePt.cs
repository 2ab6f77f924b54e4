/*
 * Holds a server clock offset and a timestamp, a read-only pending count, and an empty virtual
 * hook for pending private-tournament data.
 */
using Achievements2;
public class StateGamePt : State
{
	public long ServerMsDiffSend
	{
		// The negated receive offset: 250 gives -250.
		get { return -ServerMsDiffRecv; }
	}
	
	public long ServerMsDiffRecv;
	public long ServerTimeStampPending;
	

	public int NumPending
	{
		get { return numPending; }
	}
	
	protected int numPending;

	public virtual void OnReceivePendingData(GetPendingPrivateTournamentsCommand spd)
	{
	}
}
