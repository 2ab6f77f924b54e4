/// <summary>
/// Runs the registration or profile-edit form: it validates fields on every update, collects
/// optional consent toggles and, after submission, logs in and updates the current profile.
/// OnRegisterSubmit is left to subclasses. When a transfer carrying a register command returns
/// cleanly, StateCheckVersion opens and its approval queues a login using GetRegistrationPassword.
/// The empty batch that follows updates or logs in the profile and closes. HadError starts true and
/// turns false only on that last path; Register picks the Next caption and whether the nickname is
/// checked.
/// </summary>
public class StateMenuRegister:State
{
	public StateMenuRegister()
		: base()
	{

	}

	public Magic.Gui.Unity.Controls.Button ButtonBack;

	public Magic.Gui.Unity.Controls.Button ButtonChangePwd;

	public Magic.Gui.Unity.Controls.Button ButtonNext;

	public Magic.Gui.Unity.Controls.Canvas CanvasPasswordInvisible;

	public Magic.Gui.Unity.Controls.Canvas CanvasPasswordVisible;

	public Magic.Gui.Unity.Controls.Label LabelConfirmD;

	public Magic.Gui.Unity.Controls.Label LabelEmailD;

	public Magic.Gui.Unity.Controls.Label LabelNicknameD;

	public Magic.Gui.Unity.Controls.Label LabelPasswordD;

	public Magic.Gui.Unity.Controls.Label LabelTitel;

	public System.Boolean Register;

	public Magic.Gui.Unity.Controls.TextInput TextInputConfirm;

	public Magic.Gui.Unity.Controls.TextInput TextInputEmail;

	public Magic.Gui.Unity.Controls.TextInput TextInputNickname;

	public Magic.Gui.Unity.Controls.TextInput TextInputPassword;

	/// <summary>
	/// Static, so all instances share these colors; Initialize overwrites them from styling labels
	/// in the layout.
	/// </summary>
	protected static UnityEngine.Color ErrorColor = new UnityEngine.Color(1, 0, 0);

	protected static UnityEngine.Color ValidColor = new UnityEngine.Color(0, 1, 0);

	/// <summary>
	/// One entry per CanvasInfo canvas, with index 0 for CanvasInfo1; true means accepted.
	/// </summary>
	private System.Collections.Generic.List<System.Boolean> infoAccepted;

	private System.Boolean hadError;

	public System.Boolean HadError
	{
		get
		{
			return hadError;
		}
		private set
		{
			hadError = value;
		}
	}

	public override void OnChildChanged(ControlNode commandNode)
	{
		base.OnChildChanged(commandNode);

		if (commandNode is StateCheckVersion)
		{
			StateCheckVersion checkVersionState = commandNode as StateCheckVersion;
			if (checkVersionState.CanPlayOnline)
			{
				// Logs in with the password from the form or from the profile; a refused version
				// check closes the form.
				var passwordHashed = this.GetRegistrationPassword();
				Get<StateNetworkTransfer>().AddLoginCommand(TextInputNickname.GetCaption(), passwordHashed);
				Open<StateNetworkTransfer>();
			}
			else
			{
				Close();
			}
		}

		var networkTransfer = commandNode as StateNetworkTransfer;
		// Failed transfers are ignored here, which leaves HadError true and the form open.
		if (networkTransfer != null && !networkTransfer.HadError)
		{
			var registerInfo = networkTransfer.FindCommand<Achievements2.SetRegisterDataRequest>();
			// A returned register command is followed by a version check, which in turn leads to
			// the login above.
			if (networkTransfer.HasRegisterCommand() || registerInfo != null)
			{
				TrackOnlineEvent(true);
				Open<StateCheckVersion>();
				return;
			}

			if (networkTransfer.IsBatchEmpty())
			{
				TrackOnlineEvent(true);
				var protocolResult = Get<StateNetworkTransfer>().Protocol;
				global::App.Core.Global.Assert(networkTransfer.HadError || protocolResult != null);
				if (!networkTransfer.HadError && protocolResult != null)
				{
					var profiles = Get<ProfileManager>();
					var profile = Get<ProfileManager>().CurrentProfile;
					// A default profile becomes the new player with its online flags cleared; an
					// existing profile is logged in instead.
					if (profile.IsDefaultProfile)
					{
						profiles.UpdateCurrentPlayer(protocolResult.SessionToken, protocolResult.AuthKey);
						profile.Settings.OnlineSaved = false;
						profile.Controls.OnlineSaved = false;
						profile.TrackList.OnlineSaved = false;
						
					}
					else
					{
						profiles.LoginProfile(protocolResult.SessionToken, protocolResult.AuthKey);
					}

					HadError = false;
					profiles.Save();
				}

				// Closes after an empty batch even when the protocol result was missing.
				this.Close();
			}
		}
	}

	public virtual Achievements2.RegistrationData CreateRegistrationRequest()
	{
		return null;
	}

	public override void Deinit()
	{
		Get<MenuBarManager>().ShowLast(this);
		base.Deinit();
	}

	public override void Initialize()
	{
		base.Initialize();

		HadError = true;
		this.IsModal = true;
		this.SetLayout(Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateMenuRegister"));
		Get<MenuBarManager>().Register(this);

		this.ButtonBack.OnClick = this.OnBackClicked;

		// The caption key ends in .Register or .Save depending on Register, with an empty
		// fallback.
		this.ButtonNext.SetCaption(global::App.Core.StringTable.TranslateWithFallback(this.ButtonNext.GetQualifiedId() + (Register ? ".Register" : ".Save"), string.Empty));
		this.ButtonNext.OnClick = this.OnNextClicked;
		this.ButtonNext.SetEnabled(false);

		infoAccepted = new System.Collections.Generic.List<System.Boolean>();

		// Walks CanvasInfo1, CanvasInfo2 and onward until one is missing, so the list holds one
		// entry per canvas found.
		for (int i = 1; ; i++)
		{
			var canvas = this.RootControl.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasInfo" + i);
			if (canvas == null)
				break;

			var text = global::App.Core.StringTable.TranslateWithFallback("RegistrationInfoText" + i, string.Empty);
			// A canvas without text is hidden but still gets a false entry, which keeps list
			// indices aligned with canvas numbers.
			canvas.Visible = !string.IsNullOrEmpty(text);
			if (string.IsNullOrEmpty(text))
				infoAccepted.Add(false);

			if (!string.IsNullOrEmpty(text))
			{
				// Text beginning with |+| starts out accepted; both |+| and |-| markers are
				// stripped before display.
				var defaultState = text.StartsWith("|+|");
				infoAccepted.Add(defaultState);
				text = text.Replace("|+|", string.Empty).Replace("|-|", string.Empty).Trim();

				var button = canvas.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonInfo");
				var label = canvas.GetControlById<Magic.Gui.Unity.Controls.Text>("TextInfo");
				global::App.Core.Global.Assert(button != null && label != null);

				label.SetCaption(text);
				button.OnClick = OnInfoButtonClicked;

				SetInfoState(canvas, defaultState);
			}
		}
		
		// Styling labels are read for their color and then removed, so they never show.
		var rootControl = RootControl as	Magic.Gui.Unity.Controls.Control;
		if (rootControl != null)
		{
			var labelColorRegisterGood = rootControl.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelColorRegisterGood");
			if (labelColorRegisterGood != null)
			{
				ValidColor = labelColorRegisterGood.GetTextColor();
				labelColorRegisterGood.GetParent().GetChildren().Remove(labelColorRegisterGood);
			}

			var labelColorRegisterBad = rootControl.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelColorRegisterBad");
			if (labelColorRegisterBad != null)
			{
				ErrorColor = labelColorRegisterBad.GetTextColor();
				labelColorRegisterBad.GetParent().GetChildren().Remove(labelColorRegisterBad);
			}
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// Validation runs on every update, and that also recolors the field labels.
		this.ButtonNext.SetEnabled(ValidateForm());
	}

	protected virtual void OnRegisterSubmit()
	{

	}

	/// <summary>
	/// Uses the typed password, encoded with EncodeValue, when the field is shown; otherwise it
	/// falls back to the current profile's stored password.
	/// </summary>
	protected virtual System.String GetRegistrationPassword()
	{
		var passwordHashed = TextInputPassword != null && TextInputPassword.Visible ? global::App.Core.Global.EncodeValue(TextInputPassword.GetCaption()) : Get<ProfileManager>().CurrentProfile.Player.Password;
		return passwordHashed;
	}

	/// <summary>
	/// Builds a comma list of accepted zero-based indices, e.g. [true, false, true] gives "0,2";
	/// with nothing accepted or no list, the result is empty.
	/// </summary>
	protected System.String GetAcceptedInfoIndices()
	{
		var clicked = string.Empty;

		if (infoAccepted != null)
		{
			for (int i = 0; i < infoAccepted.Count; i++)
			{
				if (infoAccepted[i])
					clicked = clicked + i + ",";
			}
		}

		return clicked.TrimEnd(new char[] { ',' });
	}

	/// <summary>
	/// Every entry is first reset to its text's default, then each listed index is set to true.
	/// With three entries and flags "2,x,5", only index 2 is set, because non-numbers and indices
	/// at or past the count are skipped. Canvases are redrawn using one-based ids, and Initialize
	/// must have built the list.
	/// </summary>
	public void SetInfoFlags(System.String flags)
	{
		for (int i = 0; i < infoAccepted.Count; i++)
		{
			var text = global::App.Core.StringTable.TranslateWithFallback("RegistrationInfoText" + (i + 1), string.Empty);
			var defaultState = text.StartsWith("|+|");
			infoAccepted[i] = defaultState;
		}
		
		var actives = flags.Split(new char[] { ',' });
		if (actives != null)
		{
			foreach (var active in actives)
			{
				int index;
				if ((int.TryParse(active, out index)) && (index < infoAccepted.Count))
					infoAccepted[index] = true;
			}
		}

		for (int j = 0; j < infoAccepted.Count; j++)
		{
			var canvas = this.RootControl.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasInfo" + (j + 1));
			SetInfoState(canvas, infoAccepted[j]);
		}
	}

	public virtual void OnRegistrationStepChanged(System.Int32 step)
	{

	}

	/// <summary>
	/// Accepts dotted word-and-hyphen parts, then an @, one or more dotted domain labels and a
	/// final part of 2 to 7 letters; the field must also pass GetBottom.
	/// </summary>
	protected System.Boolean IsEmailValid()
	{
		var email = TextInputEmail.GetCaption();
		var isEmail = false;
		if (email != null)
			isEmail = System.Text.RegularExpressions.Regex.IsMatch(email, @"^[\w-]+(?:\.[\w-]+)*@(?:[\w-]+\.)+[a-zA-Z]{2,7}$");
		return (isEmail && TextInputEmail.GetBottom());
	}

	/// <summary>
	/// Every label is recolored on each call. A hidden password field makes both password checks
	/// pass, which matches the fallback to the stored password in GetRegistrationPassword.
	/// </summary>
	protected virtual System.Boolean ValidateForm()
	{
		var nicknameValidate = Register ? IsNicknameValid() : true;
		LabelNicknameD.SetTextColor(nicknameValidate ? ValidColor : ErrorColor);

		var passwordValidate = (!TextInputPassword.Visible) || TextInputPassword.GetBottom();
		LabelPasswordD.SetTextColor(passwordValidate ? ValidColor : ErrorColor);

		var passwordConfirmValidate = (!TextInputPassword.Visible) || 
										(TextInputConfirm.GetBottom() &&
										TextInputPassword.GetCaption() == TextInputConfirm.GetCaption());

		LabelConfirmD.SetTextColor(passwordConfirmValidate ? ValidColor : ErrorColor);

		var emailValidate = IsEmailValid();
		LabelEmailD.SetTextColor(emailValidate ? ValidColor : ErrorColor);

		// Password rules count here only while the visible-password canvas is shown, but the
		// confirm check still applies on its own in the result.
		var passwordVisibleValidate = (CanvasPasswordVisible != null && CanvasPasswordVisible.Visible) ? (passwordValidate && passwordConfirmValidate) : true;

		return (nicknameValidate && passwordVisibleValidate && passwordConfirmValidate && emailValidate);
	}

	protected System.Boolean IsNicknameValid()
	{
		var nickname = TextInputNickname.GetCaption();
		var isValidNickname = false;
		// Requires 3 to 13 ASCII letters, digits or underscores, e.g. "ab" fails and "ab_1"
		// passes.
		if (nickname != null)
			isValidNickname = System.Text.RegularExpressions.Regex.IsMatch(nickname, @"^[A-Za-z0-9_]{3,13}$");

		return (isValidNickname && TextInputNickname.GetBottom());
	}

	/// <summary>
	/// Flips the accepted and declined images and stores the new state; the canvas id gives the
	/// index, e.g. CanvasInfo3 maps to entry 2.
	/// </summary>
	private void OnInfoButtonClicked(Magic.Gui.Unity.Controls.Button button)
	{
		var canvas = button.GetParent() as Magic.Gui.Unity.Controls.Canvas;
		var imageAccepted = button.GetParent().GetControlById<Magic.Gui.Unity.Controls.Image>("ImageAccepted");
		var imageDeclined = button.GetParent().GetControlById<Magic.Gui.Unity.Controls.Image>("ImageDeclined");
		
		global::App.Core.Global.Assert(canvas != null  && imageAccepted != null && imageDeclined != null);

		imageAccepted.Visible = !imageAccepted.Visible;
		imageDeclined.Visible = !imageDeclined.Visible;
		
		var index = System.Convert.ToInt32(canvas.GetId().Replace("CanvasInfo", string.Empty));
		infoAccepted[index-1] = imageAccepted.Visible;
	}

	private void SetInfoState(Magic.Gui.Unity.Controls.Canvas canvas, System.Boolean accepted)
	{
		var imageAccepted = canvas.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageAccepted");
		var imageDeclined = canvas.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageDeclined");
		global::App.Core.Global.Assert(imageAccepted != null && imageDeclined != null);

		imageAccepted.Visible = accepted;
		imageDeclined.Visible = !accepted;
	}

	private void TrackOnlineEvent(bool register)
	{
		// Reports an "online" event with the edition, language, the player's location and the
		// country from StateCheckCountry.
		var profile = Get<ProfileManager>().CurrentProfile;
		var userConfig = Get<UserConfigManager>().Config;

		var eventName = "online";
		var eventArguments = new System.Collections.Generic.Dictionary<System.String, System.String>();
		eventArguments.Add("register", register ? "1" : "0");
		eventArguments.Add("edition", Get<GameArgumentsBase>().Edition.Id);
		eventArguments.Add("language", userConfig.Language);
		eventArguments.Add("location", string.Empty + profile.Player.Location);
		eventArguments.Add("country", Get<StateCheckCountry>().Country);

		State.TrackEvent(eventName, eventArguments);
	}

	private void OnBackClicked(Magic.Gui.Unity.Controls.Button button)
	{
		// Returns to the state that opened the form rather than just closing.
		this.ReturnTo(PreviousState);
	}

	private void OnNextClicked(Magic.Gui.Unity.Controls.Button button)
	{
		this.OnRegisterSubmit();
	}
}
