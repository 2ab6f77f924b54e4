using App.Core;
using Achievements2;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;

/// <summary>
/// Registration form with two modes. When Register is true it creates a new account with password
/// fields. Otherwise it edits the current account, showing a change-password button instead of the
/// password fields.
/// </summary>
public class StateMenuRegisterMobile : StateMenuRegister
{
    /// <summary>
    /// SUBMIT the form data. This method can be overwritten by subclasses if more data is required and / or to handle special data validation before submitting.
    /// </summary>
    protected override void OnRegisterSubmit()
    {
        base.OnRegisterSubmit();

        RegistrationData formDataRegister = this.CreateRegistrationRequest();
        // A new account goes through AddRegisterCommand, which drops any pending batch. An edit is
        // queued as an ordinary command.
        if (this.Register)
        {
            State.Get<StateNetworkTransfer>().AddRegisterCommand(formDataRegister);
        }
        else
        {
            State.Get<StateNetworkTransfer>().AddCommand(new SetRegisterDataRequest(null, formDataRegister));
        }

        this.gotoState<StateNetworkTransfer>();
    }

    /// <summary>
    /// Gets the form data. This method can be overwritten by subclasses if more data is required.
    /// </summary>
    /// <returns>The new form data.</returns>
    public override RegistrationData CreateRegistrationRequest()
    {
        UserConfigManager um = State.Get<UserConfigManager>();
        ProfileManager pm = State.Get<ProfileManager>();
        RegistrationData data = new RegistrationData
        {
            Nickname = this.TextInputNickname != null ? this.TextInputNickname.GetCaption() : string.Empty,
            Password = this.GetRegistrationPassword(),
            Email = this.TextInputEmail != null ? this.TextInputEmail.GetCaption() : string.Empty,
            Location = pm.CurrentProfile.Player.Location,
            ClientEdition = State.Get<GameArgumentsBase>().Edition.Id,
            Language = um.Config.Language,
            InfoMode = this.GetAcceptedInfoIndices()
        };

        return data;
    }

    /// <summary>
    /// Handles the network request's server reply.
    /// </summary>
    /// <param name="aRequestingState">a state that had issued a network request.</param>
    public override void OnChildChanged(ControlNode aRequestingState)
    {
        base.OnChildChanged(aRequestingState);

        StateNetworkTransfer nt = aRequestingState as StateNetworkTransfer;
        // Only a successful transfer that carried GetRegisterDataCommand fills the form. That
        // command is sent only in edit mode.
        if (nt != null && !nt.HadError)
        {
            GetRegisterDataCommand data = nt.FindCommand<GetRegisterDataCommand>();
            if (data != null)
            {
                this.TextInputEmail.SetCaption(data.Nickname);
                this.SetInfoFlags(data.ZipCode);
            }
        }
    }

    /// <summary>
    /// Handles the state's activation.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        // password textfield
        this.CanvasPasswordVisible.Visible = this.TextInputPassword.Visible = this.TextInputConfirm.Visible = this.Register;
        this.CanvasPasswordInvisible.Visible = !this.Register;   // show a "change password" button instead

        // "change" password button
        this.ButtonChangePwd.OnClick = this.onChangePwd;

        // In edit mode the nickname is fixed to the profile's and cannot be changed. The rest of
        // the form is requested from the server and filled in OnChildChanged.
        if (!this.Register)
        {
            ProfileManager pm = State.Get<ProfileManager>();
            this.TextInputNickname.SetCaption(pm.CurrentProfile.Player.Nickname);
            this.TextInputNickname.SetEnabled(false);
            this.LabelNicknameD.Visible = false;

            // The title uses the ".Change" variant of its own string key.
            this.LabelTitel.SetCaption(StringTable.Translate(this.LabelTitel.GetQualifiedId() + ".Change"));

            State.Get<StateNetworkTransfer>().AddCommand(new GetRegisterDataCommand(null));

            // request form data update from server
            this.gotoState<StateNetworkTransfer>();
        }
    }

    /// <summary>
    /// Will be called when ButtonChangePwd has been clicked.
    /// </summary>
    /// <param name="aButton">The button that trigged the event.</param>
    private void onChangePwd(Magic.Gui.Unity.Controls.Button aButton)
    {
        // show text fields instead:
        this.CanvasPasswordVisible.Visible = this.TextInputPassword.Visible = this.TextInputConfirm.Visible = true;
        this.CanvasPasswordInvisible.Visible = false;

        // empty them:
        this.TextInputPassword.SetCaption(string.Empty);
        // Once the user chooses to change the password, both fields start empty.
        this.TextInputConfirm.SetCaption(string.Empty);
    }
}
