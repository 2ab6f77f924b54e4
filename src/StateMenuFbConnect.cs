/*
 * Links the current profile to a Facebook account. Entry closes at once if Facebook is disabled or
 * the profile already has a SocialId; otherwise the base login flow runs, with a confirmation only
 * outside Facebook game editions. After login a FacebookConnect command is sent through
 * StateNetworkTransfer. When that command completes without error, the profile's social fields are
 * filled in and saved.
 */
using System;
using System.Text;
using AdGeometry;
using App.Core;
using Magic.Game.Common.Profile;

public class StateMenuFbConnect : StateFb
{
	private string socialId;
	private string socialName;
	
	public StateMenuFbConnect()
	{
	}

	protected override void OnLoggedIn()
	{
		Global.LogCategoryMessage(LogCat.FACEBOOK, "Fb connect getUserInfo success");
		// The user name is sent base64-encoded alongside the AccessToken value.
		string fb64id = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.socialName));
		FacebookConnect socialAuthentication = new FacebookConnect(this.socialId, fb64id);
		State.GetManager<StateNetworkTransfer>().AddCommand(socialAuthentication);
		base.Activate<StateNetworkTransfer>();
	}

	protected override string GetMessage()
	{
		return StringTable.Translate("StateMenuFbConnect.Connect");
	}

	public override void OnControlNodeChanged(ControlNode sender)
	{
		base.OnControlNodeChanged(sender);
		StateNetworkTransfer stateNetworkTransfer = sender as StateNetworkTransfer;
		if (stateNetworkTransfer != null)
		{
			if (!stateNetworkTransfer.HadError)
			{
				FacebookConnect command = stateNetworkTransfer.FindCommand<FacebookConnect>();
				if (command != null && !command.HasError())
				{
					XmlProfile currentProfile = State.GetManager<ProfileManager>().CurrentProfile;
					// SocialId takes the value returned by the command's GetErrorCode; type 2 is
					// the same value StateMenuFbGame writes.
					currentProfile.Player.SocialNetworkType = 2;
					currentProfile.Player.SocialId = command.GetErrorCode();
					currentProfile.Player.SocialName = this.socialName;
					State.GetManager<ProfileManager>().Save();
					string message = StringTable.Translate("Facebook.Success");
					message = message.Replace("%name%", this.socialName);
					this.SetState(StateFb.FbLoginStep.Succeeded, message, new Action(this.successCallback));
					return;
				}
			}
			this.Fail();
		}
	}

	public override void OnEnter()
	{
		XmlAppEdition edition = State.GetManager<GameArgumentsBase>().Edition;
		if (!edition.IsFacebookEnabled())
		{
			this.Close();
			return;
		}
		if (!string.IsNullOrEmpty(State.GetManager<ProfileManager>().CurrentProfile.Player.SocialId))
		{
			this.Close();
			return;
		}
		// Must be set before base.OnEnter, which reads it.
		this.ConfirmMessage = (edition.FacebookGame ? null : StringTable.Translate("StateMenuFbConnect.Confirm"));
		base.OnEnter();
	}

	protected override void OnError()
	{
		// Clears the social fields and sets the type to -1 before the base shows the error.
		XmlProfile currentProfile = State.GetManager<ProfileManager>().CurrentProfile;
		currentProfile.Player.SocialId = string.Empty;
		currentProfile.Player.SocialName = string.Empty;
		currentProfile.Player.SocialNetworkType = -1;
		base.OnError();
	}

	protected override void OnUserInfoReceived(FbSession.FbUserDetails p_userInfo)
	{
		// Stored before the base call, because the base may run OnLoggedIn, which reads them.
		this.socialName = p_userInfo.UserName;
		this.socialId = p_userInfo.AccessToken;
		base.OnUserInfoReceived(p_userInfo);
	}

	private void successCallback()
	{
		this.OnSuccess();
	}
}
