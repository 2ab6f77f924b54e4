/// <summary>
/// Asks for confirmation, removes a profile and, if another real profile becomes current, logs that
/// one in before saving. Initialize opens StateConfirm, whose answer leads to DeleteProfile or a
/// cancel. The return of the login transfer ends in FinishDelete.
/// </summary>
public class StateMenuProfileDelete:State
{
	public StateMenuProfileDelete()
		: base()
	{

	}

	public Magic.Game.Common.Profile.XmlProfile Profile;

	public Magic.Gui.Unity.Controls.Button ButtonCancel;

	public Magic.Gui.Unity.Controls.Button ButtonDelete;

	public Magic.Gui.Unity.Controls.Text Text;

	public System.Boolean Cancelled;

	public override void OnChildChanged(ControlNode commandNode)
	{
		if (commandNode is StateConfirm)
		{
			var confirmState = commandNode as StateConfirm;
			if (confirmState.Confirmed)
			{
				this.DeleteProfile();
			}
			else
			{
				Cancelled = true;
				this.Close();
			}
		}
		else if (commandNode is StateNetworkTransfer)
		{
			this.FinishDelete();
		}

		base.OnChildChanged(commandNode);
	}

	public override void Deinit()
	{
		Profile = null;
		base.Deinit();
	}

	public override void Initialize()
	{
		Cancelled = false;

		// Defaults to the current profile when the caller set none; Deinit clears it, so the next
		// open defaults again.
		if (Profile == null)
			Profile = Get<ProfileManager>().CurrentProfile;

		var text = global::App.Core.StringTable.Translate("StateMenuProfileDelete.Text");
		text = string.Format(text, Profile.Player.Nickname);
		this.Open<StateConfirm>().Text.SetCaption(text);
	}

	protected virtual void OnSocialProfileDelete()
	{
	}

	private void DeleteProfile()
	{
		// The social hook runs only for a profile with a social id and that network type value.
		if (!string.IsNullOrEmpty(Profile.Player.SocialId) && Profile.Player.SocialNetworkType == 2)
		{
			OnSocialProfileDelete();
		}

		Get<ProfileManager>().RemoveProfile(Profile);
		// The current profile is read again after removal, and its stored nickname and password
		// are used for the login.
		Profile = Get<ProfileManager>().CurrentProfile;
		if (!Profile.IsDefaultProfile)
		{
			Get<StateNetworkTransfer>().AddLoginCommand(Profile.Player.Nickname, Profile.Player.Password);
			this.Open<StateNetworkTransfer>();
		}
		else
		{
			// No real profile is left to log in, so the state saves and closes directly.
			this.FinishDelete();
		}
	}

	private void FinishDelete()
	{
		Get<ProfileManager>().Save();
		this.Close();
	}
}
