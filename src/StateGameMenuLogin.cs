using GameServerCalls;

/// <summary>
/// Zeigt die Anmeldung des Spielers an.
/// </summary>
public class StateGameMenuLogin : StateMenuLogin
{
    /// <summary>
    /// Erzeugt eine neue Instanz des Objekts "StateGameMenuLogin".
    /// </summary>
    public StateGameMenuLogin()
    {
    }
    
    /// <summary>
    /// Fügt dem Netzwerktransfer die Abfrage der Einladungen hinzu.
    /// </summary>
    protected override void OnTransferFinished(StateNetworkTransfer stateNetwork)
    {
        base.OnTransferFinished(stateNetwork);
        // The invitation count request is appended after the base handling, so it runs within the
        // same network transfer.
        stateNetwork.AddCommand(new GetNumInvitationsRequest(this));
    }

    /// <summary>
    /// Überwacht die Antwort des Servers, nachdem Anmeldedaten gesendet wurden.
    /// </summary>
    protected override void ApplyNetworkResult(StateNetworkTransfer stateNetwork)
    {
        // The count is only applied when both the whole transfer and this request succeeded.
        if (stateNetwork != null && !stateNetwork.HadError)
        {
            GetNumInvitationsRequest request = stateNetwork.FindCommand<GetNumInvitationsRequest>();
            if (request != null && !request.HasError())
            {
                State.GetManager<StateGameMenuFriendDuel>().NewChallenges = request.Count;
                // Die Anzahl neuer Herausforderungen weiterleiten
                ControlNode
                    .Broadcast(new ChallengeNotification(){challengeCount = request.Count}, true);
            }
        }
        // The base result is applied in every case, after the challenge count.
        base.ApplyNetworkResult(stateNetwork);
    }

    /// <summary>
    /// Meldet die Anzahl neuer Herausforderungen.
    /// </summary>
    public class ChallengeNotification
    {
        public int challengeCount;
    }
}
