using Magic.Game;

using App.Core;
using Networking;
using Achievements2;

/// <summary>
/// Gets the country the player is located in
/// </summary>
public class StateGetCountry : StateSendSessionless
{
    #region Fileds

    /// <summary>
    /// the received two letter iso code for the country
    /// </summary>
    public string Country;

    /// <summary>
    /// true if the command failed and should not be sent again
    /// </summary>
    private bool commandCreationError;

    #endregion

    #region Methodes

    /// <summary>
    /// overrider this member to implement your command handling
    /// </summary>
    /// <param name="cmd"></param>
    protected override void HandleResponse(ClientCommand cmd)
    {
        GetCountry c = cmd as GetCountry;
        if (c == null)
        {
            Global.Fail("expected CommandGetCountry, received " + cmd);
            // A response of the wrong type marks the command so it is never sent again.
            commandCreationError = true;
            Finish();
            return;
        }

        this.Country = c.country;
        Finish();
    }

    /// <summary>
    /// Enter state.
    /// </summary>
    public override void Enter()
    {
        base.Enter();

        // Once a command error is recorded, every later entry leaves at once without sending.
        if (commandCreationError)
        {
            LeaveState();
            return;
        }

        ProtocolIndex = 0;
        this.AddCommand(new GetCountry());
        this.Send();
    }

    /// <summary>
    /// NetCallback was completed (received failed response)
    /// </summary>
    protected override void Finish()
    {
        // Connection errors do not set the flag, so a later entry sends the request again.
        if (this.HadError && !this.HadConnectionError)
        {
            Global.LogError(this.GetType().Name + " failed, command error", null);
            this.commandCreationError = true;
        }

        base.Finish();
    }

    #endregion
}
