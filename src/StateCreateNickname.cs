using Magic.Game;

using Networking;
using Achievements2;

/**
 * requests a generated nickname
 */
public class StateCreateNickname : StateSendSessionless
{
    #region Fileds

    public string Nick;

    #endregion

    #region Methodes

    /// <summary>
    /// overrider this member to implement your command handling
    /// </summary>
    /// <param name="cmd"></param>
    protected override void HandleResponse(ClientCommand cmd)
    {
        NameGeneratorCommand c = cmd as NameGeneratorCommand;
        // A failed or mismatched response still finishes the state, with Nick left null.
        if ((c == null) || c.HasError())
        {
            Finish();
            return;
        }

        Nick = c.Name;
        Finish();
    }

    /// <summary>
    /// Enter state.
    /// </summary>
    public override void Enter()
    {
        base.Enter();
        // Cleared on every entry so a failed request never leaves the previous name behind.
        Nick = null;
        ProtocolIndex = 0;

        NameGeneratorCommand cmd = new NameGeneratorCommand(this);
        this.AddCommand(cmd);
        this.Send();
    }

    #endregion
}
