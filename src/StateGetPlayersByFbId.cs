using Magic.Game;
using System.Collections.Generic;

using Networking;
using Achievements2;

/**
 * Get all Nicknames linked to the same facebook id
 */
public class StateGetPlayersByFbId : StateSendSessionless
{
    #region Fileds
    
    /// <summary>
    /// The facebook Id to search for
    /// </summary>
    public string Fbid;

    /// <summary>
    /// All accounts known to get the same player.
    /// </summary>
    public List<string> Nicks;

    #endregion

    #region Methodes

    /// <summary>
    /// overrider this member to implement your command handling
    /// </summary>
    /// <param name="cmd"></param>
    protected override void HandleResponse(ClientCommand cmd)
    {
        GetPlayersByFbIdCommand c = cmd as GetPlayersByFbIdCommand;
        if (c == null || c.HasError())
        {
            Finish();
            return;
        }

        Nicks = c.PlayerNames;
        Finish();
    }

    /// <summary>
    /// Leave.
    /// </summary>
    public override void Leave()
    {
        // Fbid is cleared on leave, so the caller has to set it before every entry.
        Fbid = null;
        base.Leave();
    }

    /// <summary>
    /// Enter state.
    /// </summary>
    public override void Enter()
    {
        base.Enter();
        ProtocolIndex = 0;
        // A fresh empty list on each entry means a failed lookup leaves Nicks empty rather than
        // null or stale.
        Nicks = new List<string>(); 

        GetPlayersByFbIdCommand cmd = new GetPlayersByFbIdCommand(this, Fbid);
        this.AddCommand(cmd);
        this.Send();
    }

    #endregion
}
