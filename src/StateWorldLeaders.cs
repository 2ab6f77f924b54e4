using System.Collections.Generic;
using App.Core;
using Achievements2;

// Fetches the world-cup leaders through the network transfer: the first one the server names wears the red bib,
// the ones after him the yellow bibs.
public class StateWorldLeaders : State
{
	public GetWorldCupLeadersCommand.WorldCupLeader RedLeaderData;
	public List<GetWorldCupLeadersCommand.WorldCupLeader> YellowLeadersData = new List<GetWorldCupLeadersCommand.WorldCupLeader>();
	private GetWorldCupLeadersCommand mCommand;

	public override void Initialize()
	{
		base.Initialize();
		AskLeaders();
	}

	private void AskLeaders()
	{
		mCommand = new GetWorldCupLeadersCommand();
		StateNetworkTransfer transfer = Get<StateNetworkTransfer>();
		transfer.AddCommand(mCommand);
		// Set before opening, so a failed request shows no error to the player.
		transfer.SilentError = true;
		Open<StateNetworkTransfer>();
	}

	// A screen that opens the one shared transfer meanwhile (the public duel's ranking) takes it over with its own
	// batch, so this state would never hear it finish: it asks again once the transfer is free.
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		StateNetworkTransfer transfer = Get<StateNetworkTransfer>();
		if (mCommand != null && transfer.Parent != this && !transfer.IsActive())
		{
			AskLeaders();
		}
	}

	public override void OnChildChanged(ControlNode child)
	{
		base.OnChildChanged(child);
		if (child is StateNetworkTransfer)
		{
			// An error or an empty list keeps the previous leaders. With 4 leaders, index 0 is red
			// and indices 1 to 3 are yellow; with 1 leader the yellow list is empty.
			if (!((StateNetworkTransfer)child).HadError && mCommand.Leaders.Count > 0)
			{
				RedLeaderData = mCommand.Leaders[0];
				YellowLeadersData = mCommand.Leaders.GetRange(1, mCommand.Leaders.Count - 1);
			}
			// With mCommand null, UpdateOrdered stops asking again.
			mCommand = null;
			Close();
		}
	}
}
