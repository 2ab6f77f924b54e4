/*
 * Modal state that sends a friend request for FriendName when entered and reacts to its child
 * states. A finished network transfer opens either an already-friends error or a friend-added
 * message. A change reported by either of those children closes this state. An empty name closes
 * the state at once.
 */
using Achievements2;
using App.Core;

public class StateAddFriends : State
{
	public string FriendName;

	public override void OnChildChanged(ControlNode n)
	{
		base.OnChildChanged(n);
		if (n is StateNetworkTransfer)
		{
			StateNetworkTransfer stateNetworkTransferBase = n as StateNetworkTransfer;
			if (stateNetworkTransferBase != null)
			{
				HandleTransfer(stateNetworkTransferBase);
			}
		}
		else if (n is StateError)
		{
			Close();
		}
		else if (n is StateMessage)
		{
			Close();
		}
    }
	
	/// <summary>
	/// A transfer or command error opens no child. A true Result is shown as the already-friends
	/// error rather than as success.
	/// </summary>
	public void HandleTransfer(StateNetworkTransfer _networkState)
	{
		if (_networkState != null && !_networkState.HadError)
		{
            SetFriendRequest webRequest = _networkState.FindCommand<SetFriendRequest>();
            if (webRequest != null && !webRequest.HasError())
			{
                if (webRequest.Result)
                {
                    OpenChild<StateError>().Text.SetText(StringTable.Translate("StateAddFriends.AlreadyFriends"));
                    return;
                }
                OpenChild<StateMessage>().Text.SetText(StringTable.Translate("StateAddFriends.FriendAdded"));
			}
		}
	}

    public override void ResetState()
    {
        base.ResetState();
        // The name is cleared, so a reused state closes on Enter unless FriendName is set again.
        FriendName = null;
    }

	public override void Enter()
	{
		base.Enter();
		IsModal = true;
		if (string.IsNullOrEmpty(FriendName))
		{
			Close();
		}
		else
		{
			bool mNoCache = true;
            SetFriendRequest link = new SetFriendRequest(this, FriendName, mNoCache);
			// The command is queued on the shared transfer state before it is opened as a child,
			// so its outcome comes back through OnChildChanged.
			State.Get<StateNetworkTransfer>().AddCommand(link);
			OpenChild<StateNetworkTransfer>();
		}
	}
}
