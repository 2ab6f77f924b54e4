using System;
using System.Collections.Generic;
using Achievements2;
using App.Core;
using Http;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Networking;

/// <summary>
/// Configurable state for network connections.
/// </summary>
public class StateNetworkTransfer : State
{
    #region Events

    /// <summary>
    /// Canvas with the cancel button.
    /// </summary>
    public Canvas CanvasCancel;

    /// <summary>
    /// Cancel and retry button.
    /// </summary>
    public Canvas CanvasCancelRetry;

    /// <summary>
    /// Ok button.
    /// </summary>
    public Canvas CanvasOk;

    /// <summary>
    /// Use this string instead of the default translated "Sending..." text.
    /// </summary>
    public string CustomSendingText;

    /// <summary>
    /// Image with spinner.
    /// </summary>
    [OptionalField]
    public Image ImageSpinner;

    /// <summary>
    /// Warning image.
    /// </summary>
    [OptionalField]
    public Image ImageWarning;

    /// <summary>
    /// Don't display error messages.
    /// </summary>
    public bool SilentError;

    /// <summary>
    /// The text.
    /// </summary>
    public Text Text;

    #endregion Events

    #region Members

    /// <summary>
    /// The backup batch.
    /// </summary>
    private BatchRequest backupBatch;

    /// <summary>
    /// Action invoked on cancel, ok or back.
    /// </summary>
    private Action cancelAction;

    /// <summary>
    /// The canvas.
    /// </summary>
    private Magic.Gui.Unity.Controls.Canvas canvas;

    /// <summary>
    /// Action that opens the connection before the batch is sent.
    /// </summary>
    private Action connectAction;

    /// <summary>
    /// The commands done.
    /// </summary>
    private int commandsDone;

    /// <summary>
    /// The controller.
    /// </summary>
    private Networking.ImageSpinner controller;

    /// <summary>
    /// The requests.
    /// </summary>
    private BatchRequest requests;

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="StateNetworkTransfer"/> had connection error.
    /// </summary>
    /// <value>
    /// <c>true</c> if had connection error; otherwise, <c>false</c>.
    /// </value>
    private bool hadConnectionError;

    /// <summary>
    /// The backup batch is valid, if only online commands are added.
    /// </summary>
    private bool isBackupBatchValid = true;

    /// <summary>
    /// The protocol.
    /// </summary>
    private GhostServerProtocol protocol;

    #endregion Members

    #region Properties

    /// <summary>
    /// Gets the batch request.
    /// </summary>
    /// <value>The batch request.</value>
    public BatchRequest BatchRequest
    {
        get
        {
            return requests;
        }

        private set
        {
            requests = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="StateNetworkTransfer"/> pressed cancel.
    /// </summary>
    /// <value>
    ///   <c>true</c> if cancel pressed; otherwise, <c>false</c>.
    /// </value>
    public bool CancelPressed { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="StateNetworkTransfer"/> had connection error.
    /// </summary>
    /// <value>
    /// <c>true</c> if had connection error; otherwise, <c>false</c>.
    /// </value>
    public bool HadConnectionError
    {
        get
        {
            return hadConnectionError;
        }

        private set
        {
            hadConnectionError = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="StateNetworkTransfer"/> had error.
    /// </summary>
    /// <value>
    ///   <c>true</c> if had error; otherwise, <c>false</c>.
    /// </value>
    public bool HadError { get; private set; }

    /// <summary>
    /// Gets the client that is processing our requests.
    /// </summary>
    /// <value>The protocol.</value>
    public GhostServerProtocol Protocol
    {
        get
        {
            return protocol;
        }

        private set
        {
            protocol = value;
        }
    }
    #endregion Properties

    #region Methods

    /// <summary>
    /// Begins execution when its Enabled property is set to true.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        // The batch lives past closing. The parent reads results with FindCommand, and the next
        // added command starts a fresh batch.
        BatchRequest = new BatchRequest();
        backupBatch = null; // for loggin purposes on timeout...
    }

    public override void OnChildChanged(ControlNode n)
    {
        base.OnChildChanged(n);
        if (n is StateCheckVersion)
        {
            Close();
        }
    }

    /// <summary>
    /// Frees all memory, this state needs.
    /// </summary>
    public override void OnHide()
    {
        // Destroys the pending display timer so that it cannot fire after hiding.
        Timer.Destroy();
        State.Get<MenuBarManager>().ShowLast(this);
        base.OnHide();
        // Per-transfer settings are reset, but BatchRequest is kept so that the parent can still
        // read the commands and their results.
        connectAction = null;
        commandsDone = 0;
        // A true value makes the first AddCommand after this drop the previous batch.
        isBackupBatchValid = true;
        SilentError = false;
        CustomSendingText = string.Empty;
    }

    /// <summary>
    /// Called every time the class instance becomes enabled, before being run.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        // A new spinner for each showing. Its image is attached only once the layout loads.
        controller = new Networking.ImageSpinner(null);
        KeepAlive(true);
        // Not modal yet. The dialog and modality come only with DisplayTransferCanvas.
        IsModal = false;
        CancelPressed = false;
        // By default Ok, Cancel and back close with HadError and CancelPressed set.
        cancelAction = CancelFirstContact;

        BlockInput(true);
        // The dialog appears only after 1 second, so a quick transfer closes without showing
        // anything. Input stays blocked until then.
        Timer.Create(DisplayTransferCanvas, 1.0f);
        DisplayProgressCanvas();
    }

    /// <summary>
    /// Fired whenever an event occurs.
    /// </summary>
    /// <param name="n">The n.</param>
    /// <param name="o">if set to <c>true</c> [o].</param>
    public override void OnNotify(object n, ref bool o)
    {
        base.OnNotify(n, ref o);

        // With SilentError the state closes at once without a message. The protocol is closed on
        // connection events and kept on server error events.
        if (SilentError && (n is ConnectionFailedEvent || n is ConnectionClosedEvent || n is ConnectionErrorEvent || n is ErrorEvent))
        {
            if (!(n is ErrorEvent))
            {
                CloseProtocol();
            }

            HadError = true;
            HadConnectionError = true;
            CancelAllAndClose();
        }
        else if (BatchRequest.GetCount() == 0 && n is ConnectionOpenedEvent)
        {
            // oh - this is the smartest way, buuut... I couldn't get an easier method :(
            if (backupBatch != null && backupBatch.GetCount() > 0)
            {
                // An opened connection with an empty batch is the login connection of a relogin.
                // The parked batch is restored and sent over it. connectAction is cleared so that
                // the login is not run again.
                Global.LogCategoryInfo(LogCat.NETWORK, "StateNetworkTransfer: relogin successfull", null);
                BatchRequest = backupBatch;
                backupBatch = null;
                connectAction = null;
                commandsDone = 0;
                DisplayProgressCanvas();
            }
            else
            {
                // A connection opened with nothing to send ends the transfer.
                CancelAllAndClose();
            }
        }
        else if (n is ConnectionFailedEvent)
        {
            HadError = true;
            HadConnectionError = true;
            DisplayTransferCanvas();
            Text.SetCaption(StringTable.Translate(Text.GetQualifiedId() + ".ConnectFailed"));
            DisplayCanvas(CanvasOk);
        }
        else if (n is ConnectionClosedEvent)
        {
            HadError = true;
            HadConnectionError = true;
            DisplayTransferCanvas();
            Text.SetCaption(StringTable.Translate(Text.GetQualifiedId() + ".ConnectionClosed"));
            DisplayCanvas(CanvasOk);
        }
        else if (n is ConnectionErrorEvent)
        {
            HadError = true;
            HadConnectionError = true;
            DisplayTransferCanvas();
            Text.SetCaption(StringTable.Translate(Text.GetQualifiedId() + ".ConnectionError"));
            // Retry is offered only when the protocol says it can retry.
            if (Protocol.CanRetry())
            {
                DisplayCanvas(CanvasCancelRetry);
            }
            else
            {
                DisplayCanvas(CanvasOk);
            }
        }
        else if (n is ErrorEvent)
        {
            #region 1 Error 2 Check What we get back

            ErrorEvent e = n as ErrorEvent;
            HadError = true;
            // Server error events also count as connection errors.
            HadConnectionError = true;

            DisplayTransferCanvas();
            Text.SetCaption(e.ErrorMessage);
            DisplayCanvas(CanvasOk);

            #region 2 Check What we get back

            // For an invalid version, Ok, Cancel and back reset the download and return to the
            // version check instead of closing.
            if (e.ErrorCode == ClientCommand.ErrorCodes.ERROR_INVALIDVERSION)
            {
                cancelAction = ExitAfterCancelRegister;
            }

            #endregion 2 Check What we get back

            #endregion 1 Error 2 Check What we get back
        }

        if (HadError)
        {
            // Any error here or earlier in this transfer stops the keep-alive.
            KeepAlive(false);
        }
    }

    /// <summary>
    /// Fired when the user 'escapes' the current state ('Esc', press back button).
    /// </summary>
    /// <param name="o">if set to <c>true</c> [o].</param>
    public override void HandleBackRequest(ref bool o)
    {
        // Back is always consumed. It acts only when the current canvas shows an enabled Cancel
        // button.
        o = true;
        Button cancelButton = canvas.GetControlById<Button>("ButtonCancel");
        if (cancelButton != null && ((Control)cancelButton).IsEnabledInTree() && cancelButton.Visible)
        {
            cancelAction();
        }
    }

    /// <summary>
    /// Fired whenever a command has been completed.
    /// </summary>
    /// <param name="n">The event object.</param>
    public override void OnCommandCompleted(object n)
    {
        #region 1 Search For Command / Update Button Status

        ClientCommand completed = (ClientCommand)n;
        // Only commands of the current batch are counted. Completions from other sources are
        // ignored.
        for (int i = 0; i < BatchRequest.GetCount(); i++)
        {
            if (BatchRequest.GetAt(i) == completed)
            {
                commandsDone++;

                #region 2 Proccess Things

                // update visual components
                if (completed.HasError())
                {
                    #region 3 Error

                    DisplayTransferCanvas();
                    HadError = true;
                    // The command's message is treated as a string key. Without a translation the
                    // raw message is shown.
                    string resultString = StringTable.TranslateWithFallback(completed.GetMessage(), string.Empty);
                    if (string.IsNullOrEmpty(resultString))
                    {
                        resultString = completed.GetMessage();
                    }

                    Text.SetCaption(resultString);
                    DisplayCanvas(CanvasOk);
                    #endregion 3 Error

                    Global.LogCategoryError(LogCat.NETWORK, completed.GetCommandName() + ": (" + completed.GetErrorCode() + ") " + completed.GetMessage(), null);
                }
                else if (completed is StatsIgaCommand && State.Exists<AdManagerIga>())
                {
                    State.Get<AdManagerIga>().ClearIgaData();
                }

                #endregion 2 Proccess Things

                break;
            }
        }

        #endregion 1 Search For Command / Update Button Status

        #region 1 Everything Done

        // All commands must complete and none may have failed. After a failure the state stays
        // open on the Ok canvas.
        if (!HadError && BatchRequest.GetCount() > 0 && BatchRequest.GetCount() == commandsDone)
        {
            KeepProfile();
            CancelAllAndClose();
        }

        #endregion 1 Everything Done

        base.OnCommandCompleted(n);
    }

    private void KeepProfile()
    {
        GhostServerProtocol protocol = State.Get<StateNetworkTransfer>().Protocol;
        if (protocol != null)
        {
            // Copies the protocol's IsFlagged into the profile after each fully successful batch.
            State.Get<ProfileManager>().CurrentProfile.Player.ShowAgb = protocol.IsFlagged;
        }
    }

    /// <summary>
    /// Called once per frame after LateUpdate, only gets called if state is visible.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // run our internal update timer and let him call show/hide when he want
        if (controller != null)
        {
            controller.Update();
        }
    }

    /// <summary>
    /// Adds the command.
    /// </summary>
    /// <param name="n">The request.</param>
    public void AddCommand(ClientCommand n)
    {
        // Commands must be added before the state opens. Adding while active is reported as a
        // failure but still added.
        if (this.IsActive())
        {
            Global.Fail("StateNetworkTransfer.AddCommand: don't add commands, if the state is active!");
        }

        AddCommandPrivate(n);
    }

    /// <summary>
    /// Creates the login command and initializes the language with the correct parameters.
    /// </summary>
    /// <param name="nick">The nickname.</param>
    /// <param name="pass">The password.</param>
    public void AddLoginCommand(string nick, string pass)
    {
        AddCommandLogin(nick, pass, false);
    }

    /// <summary>
    /// Adds the command register.
    /// </summary>
    /// <param name="n">The n.</param>
    public void AddRegisterCommand(RegistrationData n)
    {
        if (this.IsActive())
        {
            Global.Fail("StateNetworkTransfer.AddCommandRegister: don't add commands, if the state is active!");
        }

        // A register always starts from an empty batch. Any pending commands are dropped, and an
        // error is logged only when they came from AddCommand.
        if (BatchRequest.GetCount() > 0)
        {
            if (!isBackupBatchValid)
            {
                Global.LogError("StateNetworkTransfer.SetActionRegister: pending client commands detected -> clearing", null);
            }

            BatchRequest = new BatchRequest();
            backupBatch = null;
        }

        // Registration connects without logging in.
        connectAction = ConnectWithoutLogin;
        BatchRequest.Add(new RegisterCommand(State.Get<StateNetworkTransfer>(), n));
        // False, so that a following AddCommand appends to this batch instead of replacing it.
        isBackupBatchValid = false;
    }

    /// <summary>
    /// Adds this list of commands to the current request.
    /// </summary>
    /// <param name="commands">The commands.</param>
    public void AddCommands(List<ClientCommand> commands)
    {
        foreach (ClientCommand ht in commands)
        {
            AddCommand(ht);
        }
    }

    /// <summary>
    /// Adds the offline command.
    /// </summary>
    /// <param name="n">The n.</param>
    public void AddOfflineCommand(ClientCommand n)
    {
        if (this.IsActive())
        {
            Global.Fail("StateNetworkTransfer.AddOfflineCommand: don't add commands, if the state is active!");
        }

        // Offline commands connect without logging in, just like registration.
        connectAction = ConnectWithoutLogin;
        AddCommandPrivate(n);
    }

    /// <summary>
    /// Gets the HTT command without removing it.
    /// </summary>
    /// <typeparam name="T">The command-typ to look for</typeparam>
    /// <returns>The HTT command or null</returns>
    public T FindCommand<T>() where T : ClientCommand
    {
        for (int i = 0; i < BatchRequest.GetCount(); i++)
        {
            if (BatchRequest.GetAt(i) is T)
            {
                return BatchRequest.GetAt(i) as T;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets all HTT commands without removing them.
    /// </summary>
    /// <typeparam name="T">The command-typ to look for</typeparam>
    /// <returns>A List with the commands</returns>
    public List<T> FindCommands<T>() where T : ClientCommand
    {
        List<T> list = new List<T>();
        for (int i = 0; i < BatchRequest.GetCount(); i++)
        {
            if (BatchRequest.GetAt(i) is T)
            {
                list.Add(BatchRequest.GetAt(i) as T);
            }
        }

        return list;
    }

    /// <summary>
    /// Determines whether [is empty].
    /// </summary>
    /// <returns><c>true</c> if [is empty]; otherwise, <c>false</c>.</returns>
    public bool IsBatchEmpty()
    {
        return BatchRequest.GetCount() == 0;
    }

    /// <summary>
    /// Determines whether [is register action].
    /// </summary>
    /// <returns><c>true</c> if [is register action]; otherwise, <c>false</c>.</returns>
    public bool HasRegisterCommand()
    {
        return FindCommand<RegisterCommand>() != null;
    }

    /// <summary>
    /// Opens a new protocol and logs in with the given credentials.
    /// </summary>
    /// <param name="nick">The nick.</param>
    /// <param name="secret">The secret.</param>
    private void Login(string nick, string secret)
    {
        CloseProtocol();
        GameArgumentsBase args = State.Get<GameArgumentsBase>();
        Protocol = new GhostServerProtocol(new HttpConnection(this), args.GetServerHost(0), 0, args.Edition.FacebookGame);
        XmlUserConfig config = State.Get<UserConfigManager>().Config;
        string alternate = null;
        if (args.Edition.FacebookGame && State.Get<FbSession>().UserInfo != null)
        {
            alternate = State.Get<FbSession>().UserInfo.UserId;
            secret = null;
        }

        Protocol.Alternate = alternate;
        Protocol.SessionToken = nick;
        Protocol.AuthKey = secret;
        Protocol.Platform = config.Language;
        Protocol.Nickname = args.Edition.Id;
        Protocol.Device = args.VersionHash;
        Protocol.Locale = string.Empty;
        Protocol.Region = string.Empty;
        Protocol.Build = 1;
        Protocol.Open(true);
    }

    /// <summary>
    /// Opens a new protocol without logging in.
    /// </summary>
    private void ConnectWithoutLogin()
    {
        CloseProtocol();
        GameArgumentsBase args = State.Get<GameArgumentsBase>();
        Protocol = new GhostServerProtocol(new HttpConnection(this), args.GetServerHost(0), 0, args.Edition.FacebookGame);
        Protocol.Open(false);
    }

    /// <summary>
    /// Adds the command to the batch request.
    /// </summary>
    /// <param name="n">The command.</param>
    private void AddCommandPrivate(ClientCommand n)
    {
        // Null commands are ignored.
        if (n != null)
        {
            n.Owner = this;
            // The first command after a finished transfer starts a new batch, so results left for
            // the previous parent are dropped here.
            if (isBackupBatchValid)
            {
                BatchRequest = new BatchRequest();
                backupBatch = null;
                isBackupBatchValid = false;
            }

            BatchRequest.Add(n);
        }
    }

    /// <summary>
    /// Adds the command login without backup.
    /// </summary>
    /// <param name="nick">The nick.</param>
    /// <param name="pass">The pass.</param>
    /// <param name="forceNotValid">if set to <c>true</c> [force not valid].</param>
    private void AddCommandLogin(string nick, string pass, bool forceNotValid)
    {
        // Relogin from inside DisplayProgressCanvas passes true to skip the active check.
        if (!forceNotValid)
        {
            // speaks for itself [only if we call this from outside this class]
            if (this.IsActive())
            {
                Global.Fail("33");
            }
        }

        if (BatchRequest.GetCount() > 0)
        {
            if (!isBackupBatchValid)
            {
                isBackupBatchValid = false;
                Global.LogError("StateNetworkTransfer.AddCommandLogin: pending client commands detected -> clearing", null);
            }

            BatchRequest = new BatchRequest();
            backupBatch = null;
        }

        // Only queues the login. It runs when DisplayProgressCanvas calls connectAction.
        connectAction = () => Login(nick, pass);
    }

    /// <summary>
    /// Displays the progress canvas with the right label and init connection
    /// </summary>
    private void PerformMessage()
    {
        DisplayCanvas(CanvasCancel);
        if (protocol != null)
        {
            Text.SetCaption(string.IsNullOrEmpty(CustomSendingText) ? StringTable.Translate(Text.GetQualifiedId()) : CustomSendingText);
            HadError = false;
            HadConnectionError = false;
            KeepAlive(true);

            // Retry resends the current batch over the existing protocol. An empty batch goes
            // through the full connect again.
            if (BatchRequest.GetCount() > 0)
            {
                protocol.Retry();
            }
            else
            {
                DisplayProgressCanvas();
            }
        }
    }

    /// <summary>
    /// Closes the and remove the protocol.
    /// </summary>
    private void CloseProtocol()
    {
        if (protocol != null)
        {
            protocol.Close();
            protocol = null;
        }
    }

    /// <summary>
    /// Restores the backup batch and closes the state.
    /// </summary>
    private void CancelAllAndClose()
    {
        // Restores the parked batch so that the parent finds the commands it added, not the login
        // batch.
        if (backupBatch != null)
        {
            BatchRequest = backupBatch;
            backupBatch = null;
        }

        Timer.Destroy();
        Close();
    }

    /// <summary>
    /// Fired by cancel button after modal frame is open.
    /// </summary>
    private void CancelFirstContact()
    {
        CloseProtocol();

        HadError = true;
        CancelPressed = true;
        CancelAllAndClose();
    }

    /// <summary>
    /// Fired by cancel button.
    /// Resets the download and returns to the version check.
    /// </summary>
    private void ExitAfterCancelRegister()
    {
        CloseProtocol();

        HadError = true;
        CancelPressed = true;
        State.Get<UpdateManager>().ResetDownload();
        // This state stays open here. It closes in OnChildChanged once the version check state
        // reports a change.
        Find<StateCheckVersion>().ShowNetworkMessage(null);
    }

    /// <summary>
    /// Connects, if necessary, and sends the pending batch.
    /// </summary>
    private void DisplayProgressCanvas()
    {
        HadError = false;
        HadConnectionError = false;
        KeepAlive(true);

        // With nothing to connect and nothing to send, the state closes at once.
        if (connectAction == null && BatchRequest.GetCount() == 0)
        {
            CancelAllAndClose();
            return;
        }

        // do relogin, lets keep pending commands in mind
        if (connectAction == null && BatchRequest.GetCount() > 0)
        {
            // Pending commands but no live connection: for a non-default profile the batch is
            // parked in backupBatch and a login is queued. Facebook editions log in with the
            // SocialId instead of the password.
            if (protocol == null || !protocol.IsConnected())
            {
                XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;
                if (!profile.IsDefaultProfile)
                {
                    Global.LogCategoryInfo(LogCat.NETWORK, "StateNetworkTransfer: relogin necessary", null);
                    backupBatch = BatchRequest;
                    BatchRequest = new BatchRequest();

                    GameArgumentsBase args = State.Get<GameArgumentsBase>();
                    if (args.Edition.FacebookGame)
                    {
                        AddCommandLogin(profile.Player.Nickname, profile.Player.SocialId, true);
                    }
                    else
                    {
                        AddCommandLogin(profile.Player.Nickname, profile.Player.Password, true);
                    }
                }
            }
        }

        if (connectAction != null)
        {
            // Runs on every call, so Retry through an empty batch connects again.
            connectAction();
        }

        // 0! protection
        commandsDone = 0;
        // commandsDone is reset just above, before enqueueing, so completions count from zero.
        if (BatchRequest.GetCount() > 0)
        {
            if (protocol != null)
            {
                protocol.Enqueue(BatchRequest);
            }
            else
            {
                // A default profile with no connect action has no protocol, so the transfer ends
                // here.
                Global.LogCategoryError(LogCat.NETWORK, "StateNetworkTransfer: no protocol, might caused by: AddCommand without online profile", null);
                CancelAllAndClose();
                return;
            }
        }
    }

    /// <summary>
    /// Displays the send canvas with given texts.
    /// </summary>
    private void DisplayTransferCanvas()
    {
        // Returns when inactive or already shown, so the timer and every error path can call it
        // freely.
        if (!IsActive() || RootControl != null)
        {
            return;
        }

        State.Get<MenuBarManager>().Register(this);

        // attach controls and display canvas
        Show(GuiReader.LoadGui(this, "StateNetworkTransfer", null));
        if (RootControl != null)
        {
            RootControl.UpdateLanguage();
        }

        // attach control to our update timer
        if (ImageSpinner != null)
        {
            controller.Image = ImageSpinner;
        }

        DisplayCanvas(CanvasCancel);
        if (!string.IsNullOrEmpty(CustomSendingText))
        {
            Text.SetCaption(CustomSendingText);
        }

        // Input is released once the dialog is visible, and the dialog then becomes modal.
        BlockInput(false);

        // own to a modalframe
        IsModal = true;
    }

    /// <summary>
    /// Shows the given canvas and hides the others.
    /// </summary>
    /// <param name="n">Canvas</param>
    private void DisplayCanvas(Magic.Gui.Unity.Controls.Canvas n)
    {
        // start or stop gui timer
        if (n == CanvasCancel)
        {
            // The spinner runs only on the busy canvas. The Ok and Retry canvases show the warning
            // instead.
            controller.Start();
        }
        else
        {
            controller.Stop();
        }

        // set child visibility
        CanvasOk.Visible = CanvasCancel.Visible = CanvasCancelRetry.Visible = false;
        n.Visible = true;
        canvas = n;

        // set warning texture
        if (ImageWarning != null)
        {
            if (canvas == CanvasCancel)
            {
                ImageWarning.Visible = false;
            }
            else if (canvas == CanvasCancelRetry)
            {
                ImageWarning.Visible = true;
            }
            else if (canvas == CanvasOk)
            {
                ImageWarning.Visible = true;
            }
        }

        // Handlers are bound again on every DisplayCanvas call, for whichever canvas is shown.
        var okButton = n.GetControlById<Button>("ButtonOk");
        if (okButton != null)
        {
            okButton.OnClick = Ok;
        }

        var cancelButton = n.GetControlById<Button>("ButtonCancel");
        if (cancelButton != null)
        {
            cancelButton.OnClick = Cancel;
        }

        var retryButton = n.GetControlById<Button>("ButtonRetry");
        if (retryButton != null)
        {
            retryButton.OnClick = Retry;
        }
    }

    /// <summary>
    /// Fired by ok button on CanvasOk.
    /// </summary>
    /// <param name="n">The n.</param>
    private void Ok(Button n)
    {
        // Ok runs the same action as Cancel. After an error, acknowledging it closes with
        // CancelPressed set.
        cancelAction();
    }

    /// <summary>
    /// Fired by cancel button.
    /// </summary>
    /// <param name="n">The HTC.</param>
    private void Cancel(Button n)
    {
        cancelAction();
    }

    /// <summary>
    /// Fired by retry button.
    /// </summary>
    /// <param name="n">The n.</param>
    private void Retry(Button n)
    {
        PerformMessage();
    }
    #endregion Methods
}
