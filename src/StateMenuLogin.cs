/// <summary>
/// Drives a login either directly from stored credentials or from a modal form, then turns the
/// network reply into a logged-in profile and pulls that profile's online data. Initialize either
/// starts a login at once when SetCredentials supplied a nickname, or shows the form. On the form,
/// Next opens StateCheckVersion, and once that child allows online play a login command is queued
/// on StateNetworkTransfer. OnChildChanged handles each returning child: a clean login reply logs
/// the profile in, queues location and property fetches and runs the transfer again, and
/// ApplyNetworkResult then stores those results and picks the next screen. HadError stays true
/// unless online properties were applied.
/// </summary>
public class StateMenuLogin:State
{
	public StateMenuLogin()
		: base()
	{

	}

	public Magic.Gui.Unity.Controls.Button ButtonBack;

	public Magic.Gui.Unity.Controls.Button ButtonNext;

	/// <summary>
	/// Optional on the mobile platform, so it may be null; Initialize checks for that before wiring
	/// it.
	/// </summary>
	[OptionalField(new MagicPlatform[] { MagicPlatform.MOBILE })]
	public Magic.Gui.Unity.Controls.Button ButtonPassword;

	/// <summary>
	/// When set, a finished login without credentials goes on to StateMenuRegister in edit mode
	/// instead of closing; Deinit clears it.
	/// </summary>
	public System.Boolean EditData;

	public Magic.Gui.Unity.Controls.TextInput TextInputNickname;

	public Magic.Gui.Unity.Controls.TextInput TextInputPassword;

	/// <summary>
	/// Set by SetCredentials and passed to AddLoginCommand as given, unlike the form password,
	/// which goes through EncodeValue; cleared in Deinit.
	/// </summary>
	private System.String password;

	private System.String pendingToken;

	private System.String nickname;

	/// <summary>
	/// Backing field for HadError; Initialize sets it to true and only ApplyNetworkResult changes
	/// it afterwards.
	/// </summary>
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
		// If the version check does not allow online play, nothing is queued and the form stays
		// open for another attempt.
		if (commandNode is StateCheckVersion)
		{
			StateCheckVersion checkVersionState = commandNode as StateCheckVersion;
			if (checkVersionState.CanPlayOnline)
			{
				var passwordHashed = global::App.Core.Global.EncodeValue(TextInputPassword.GetCaption());
				Get<StateNetworkTransfer>().AddLoginCommand(TextInputNickname.GetCaption(), passwordHashed);
				Open<StateNetworkTransfer>();
			}
		}
		else if (commandNode is StateMenuRegister)
		{
			this.Close();
		}
		else
		{
			// Any other child that is not a network transfer is ignored.
			var networkTransfer = commandNode as StateNetworkTransfer;
			if (networkTransfer == null)
				return;

			// An empty batch means the login reply is in. A clean result logs the profile in and
			// queues follow-up fetches; a failed one closes only when the login came from stored
			// credentials, leaving the form open otherwise.
			if (networkTransfer.IsBatchEmpty())
			{
				if (!networkTransfer.HadError)
				{
					var protocol = Get<StateNetworkTransfer>().Protocol;
					var newProfile = Get<ProfileManager>().LoginProfile(protocol.SessionToken, protocol.AuthKey);
					newProfile.Player.SocialId = protocol.Locale;
					newProfile.Player.SocialNetworkType = protocol.Build;
					newProfile.Player.SocialName = protocol.Region;
					newProfile.Player.ShowAgb = protocol.IsFlagged;

					// Location is fetched only for a real profile whose player data is not yet
					// marked as saved online.
					if (!newProfile.IsDefaultProfile &&
						!newProfile.Player.OnlineSaved)
					{
						networkTransfer.AddCommand(new	Achievements2.GetLocationCommand());
					}

					// Properties are fetched for the default profile, or whenever the controls or
					// settings flag is not plainly false or the track list flag is set.
					if (newProfile.IsDefaultProfile ||
						newProfile.Controls.OnlineSaved != false ||
						newProfile.Settings.OnlineSaved != false ||
						newProfile.TrackList.OnlineSaved)
					{
						networkTransfer.AddCommand(new	Achievements2.GetPropertyCommand());
					}

					// Subclass hook; it runs before the queued follow-up commands are sent.
					this.OnTransferFinished(networkTransfer);
					
					Run(networkTransfer);
				}
				else if (HasCredentials())
				{
					this.Close();
				}
				return;
			}

			// Otherwise the results of the transfer's commands are applied.
			this.ApplyNetworkResult(networkTransfer);
		}
	}

	/// <summary>
	/// The fetched location is copied into the player, and marked OnlineSaved, only when that
	/// command exists and the transfer had no error. Online properties are applied next. Then the
	/// AGB screen runs if the player must see it; in edit mode without credentials the register
	/// screen opens; otherwise the state closes.
	/// </summary>
	protected virtual void ApplyNetworkResult(StateNetworkTransfer networkTransfer)
	{
		var profile = Get<ProfileManager>().CurrentProfile;

		Achievements2.GetLocationCommand getRegisterInfo = networkTransfer.FindCommand<Achievements2.GetLocationCommand>();
		if (getRegisterInfo != null && !networkTransfer.HadError)
		{
			profile.Player.Location = getRegisterInfo.LocationId;
			profile.Player.OnlineSaved = true;
		}

		Achievements2.GetPropertyCommand getSettings = networkTransfer.FindCommand<Achievements2.GetPropertyCommand>();
		// HadError becomes false only when a property command was queued; without one it stays
		// true.
		HadError = !ApplyOnlineProfile(networkTransfer, getSettings);

		if (profile.Player.ShowAgb)
		{
			Get<StateMenuAgb>().AgbChanged = Get<ProfileManager>().CurrentProfile.Player.ShowAgb;
			Run(Get<StateMenuAgb>());
		}
		else if (EditData && !HasCredentials())
		{
			Get<StateMenuRegister>().Register = false;
			this.SwitchTo<StateMenuRegister>();
		}
		else
		{
			this.Close();
		}
	}

	/// <summary>
	/// Returns the deserialized dictionary for one property, or null when the reply lacks that
	/// property or its text begins with an XML declaration. A found dictionary is flagged
	/// OnlineSaved, and a PropertyHolder naming the property is broadcast.
	/// </summary>
	private static XmlDictionary<System.String> ReadOnlineProperty(Property property, Achievements2.GetPropertyCommand command)
	{
		XmlDictionary<System.String> xmlDictionary = null;
		System.String xmlText;
		if (command.Properties.TryGetValue(property, out xmlText))
		{
			if (!xmlText.StartsWith("<?xml"))
			{
				xmlDictionary = XmlDictionary<System.String>.Deserialize(xmlText);
			}
			
			if (xmlDictionary != null)
			{
				xmlDictionary.OnlineSaved = true;
				ControlNode.Broadcast(new Achievements2.PropertyHolder {Property = property}, true);
			}
		}
		return xmlDictionary;
	}

	/// <summary>
	/// Returns false only when no property command exists. With a command and a clean transfer,
	/// downloaded appearance and controls replace the profile's Settings and Controls. Any
	/// still-unset OnlineSaved flag then becomes false. The profile is saved whenever a command
	/// exists, even after a transfer error.
	/// </summary>
	public static bool ApplyOnlineProfile(StateNetworkTransfer networkTransfer, Achievements2.GetPropertyCommand command)
	{
		if (command != null)
		{
			var profile = Get<ProfileManager>().CurrentProfile;
			if (!networkTransfer.HadError)
			{
				XmlDictionary<System.String> outgoingProperties = ReadOnlineProperty(Property.APPEARANCE, command);
				if (outgoingProperties != null)
					profile.Settings = outgoingProperties;

				outgoingProperties = ReadOnlineProperty(Property.CONTROLS, command);
				if (outgoingProperties != null)
					profile.Controls = outgoingProperties;

				if (!profile.Controls.OnlineSaved.HasValue())
					profile.Controls.OnlineSaved = false;

				if (!profile.Settings.OnlineSaved.HasValue())
					profile.Settings.OnlineSaved = false;
			}

			Get<ProfileManager>().Save();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Restores the menu bar registered in Initialize and forgets the credentials, so a later open
	/// does not log in automatically.
	/// </summary>
	public override void Deinit()
	{
		Get<MenuBarManager>().ShowLast(this);
		EditData = false;
		this.pendingToken = this.nickname = this.password = null;
		base.Deinit();
	}

	public override void Initialize()
	{
		base.Initialize();
		Get<MenuBarManager>().Register(this);

		HadError = true;
		// Given credentials skip the form entirely, and no layout is loaded on this path.
		if (HasCredentials())
		{
			StartLogin();
			return;
		}

		IsModal = true;
		this.SetLayout(Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateMenuLogin"));

		this.ButtonBack.OnClick = this.OnBackClicked;
		this.ButtonNext.OnClick = this.OnNextClicked;

		// Stays disabled until UpdateOrdered sees both inputs pass GetBottom.
		this.ButtonNext.SetEnabled(false);

		if (this.ButtonPassword != null)
		{
			// Any %lang% in the translated link is replaced with the configured language; an empty
			// result disables the button.
			var passwordForgotURL = global::App.Core.StringTable.Translate("ForgottenPwdLink");
			passwordForgotURL = passwordForgotURL.Replace("%lang%", Get<UserConfigManager>().Config.Language);
			if (string.IsNullOrEmpty(passwordForgotURL))
				ButtonPassword.SetEnabled(false);
			else
			{
				this.ButtonPassword.OnClick = delegate 
				{
					global::App.Core.Global.LogCategoryInfo(LogCat.NETWORK, "opening ForgottenPwdLink " + passwordForgotURL);
					UnityEngine.Application.OpenURL(passwordForgotURL);
				};
			}
		}

		var profile = Get<ProfileManager>().CurrentProfile;

		// An existing profile pins the nickname field, except when the player arrives from signup.
		if (!(PreviousState is StateMenuSignup) && !profile.IsDefaultProfile)
		{
			TextInputNickname.SetCaption(profile.Player.Nickname);
			TextInputNickname.SetEnabled(false);
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (ButtonNext != null)
			this.ButtonNext.SetEnabled(TextInputPassword.GetBottom() && TextInputNickname.GetBottom());
	}

	protected virtual void OnTransferFinished(StateNetworkTransfer networkTransfer)
	{

	}

	/// <summary>
	/// Must be called before Initialize for the state to log in without showing the form.
	/// </summary>
	public void SetCredentials(System.String newNickname, System.String newPassword)
	{
		nickname = newNickname;
		password = newPassword;
	}

	private void OnBackClicked(Magic.Gui.Unity.Controls.Button button)
	{
		if (PreviousState is StateMenuSignup)
		{
			this.SwitchTo<StateMenuSignup>();
		}
		else
		{
			this.Close();
		}
	}

	private void OnNextClicked(Magic.Gui.Unity.Controls.Button button)
	{
		this.Open<StateCheckVersion>();
	}

	private bool HasCredentials()
	{
		// True when a nickname or a pending token is present; the password is not checked.
		return (!string.IsNullOrEmpty(nickname) || !string.IsNullOrEmpty(pendingToken));
	}

	private void StartLogin()
	{
		Get<StateNetworkTransfer>().AddLoginCommand(nickname, password);
		this.Open<StateNetworkTransfer>();
	}
}
