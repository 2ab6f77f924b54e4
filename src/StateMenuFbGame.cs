/*
 * Sign-in flow for Facebook game editions. On entry it closes unless this is a Facebook game with
 * no session user yet. It fetches user info silently once FbPluginManager is initialized, either
 * at once or on InitCompletedMessage. Returning child states drive the rest: user info leads to a
 * matching or switchable profile, or else to a lookup of players by Facebook id; a found nick logs
 * in, and none shows a registration prompt; login or registration closes the state.
 */
using App.Core;
using Magic.Game.Common.Profile;

public class StateMenuFbGame : State
{
	public StateMenuFbGame()
	{
	}

	public override void OnControlNodeChanged(ControlNode sender)
	{
		base.OnControlNodeChanged(sender);
		if (sender is StateGetPlayersByFbId)
		{
			StateGetPlayersByFbId stateGetPlayersByFbId = sender as StateGetPlayersByFbId;
			if (stateGetPlayersByFbId.Nicks != null && stateGetPlayersByFbId.Nicks.Count > 0)
			{
				// Only the first nick found is used.
				string text = stateGetPlayersByFbId.Nicks[0];
				Global.LogCategoryMessage(LogCat.FACEBOOK, "nick found, logging in");
				State.GetManager<StateMenuLoginFb>().Nick = text;
				base.Activate<StateMenuLoginFb>();
			}
			else
			{
				Global.LogCategoryMessage(LogCat.FACEBOOK, "no nicknames found, registering");
				this.ShowRegistrationMessage();
			}
		}
		else
		{
			if (sender is StateMenuLoginFb)
			{
				// After the Facebook login, the profile takes the session's AccessToken and
				// UserName and is saved.
				XmlProfile currentProfile = State.GetManager<ProfileManager>().CurrentProfile;
				currentProfile.Player.SocialNetworkType = 2;
				currentProfile.Player.SocialId = State.GetManager<FbSession>().UserInfo.AccessToken;
				currentProfile.Player.SocialName = State.GetManager<FbSession>().UserInfo.UserName;
				State.GetManager<ProfileManager>().Save();
				base.Close();
			}
			else
			{
				if (sender is StateMenuFbGetUserInfo)
				{
					StateMenuFbGetUserInfo stateMenuFbGetUserInfo = sender as StateMenuFbGetUserInfo;
					if (stateMenuFbGetUserInfo.UserInfo != null)
					{
						State.GetManager<FbSession>().UserInfo = stateMenuFbGetUserInfo.UserInfo;
						// A default profile skips both profile checks and goes straight to the
						// player lookup.
						bool isDefaultProfile = State.GetManager<ProfileManager>().CurrentProfile.IsDefaultProfile;
						if (!isDefaultProfile)
						{
							if (State.GetManager<ProfileManager>().CurrentProfile.Player.SocialId == stateMenuFbGetUserInfo.UserInfo.AccessToken)
							{
								Global.LogCategoryMessage(LogCat.FACEBOOK, string.Concat(new string[]
								{
									"logged in with existing profile: ",
									stateMenuFbGetUserInfo.UserInfo.AccessToken,
									" name: ",
									stateMenuFbGetUserInfo.UserInfo.UserName
								}));
								base.Close();
								return;
							}
							// A true result means the manager switched to a profile with this
							// social id.
							if (State.GetManager<ProfileManager>().SelectBySocialId(stateMenuFbGetUserInfo.UserInfo.AccessToken))
							{
								Global.LogCategoryMessage(LogCat.FACEBOOK, string.Concat(new string[]
								{
									"profile found, switched to profile with social id: ",
									stateMenuFbGetUserInfo.UserInfo.AccessToken,
									" name: ",
									stateMenuFbGetUserInfo.UserInfo.UserName
								}));
								base.Close();
								return;
							}
						}
						State.GetManager<StateGetPlayersByFbId>().Fbid = stateMenuFbGetUserInfo.UserInfo.AccessToken;
						base.Activate<StateGetPlayersByFbId>();
					}
					else
					{
						// Without user info the state closes.
						base.Close();
					}
				}
				else
				{
					if (sender is StateMenuRegisterFb)
					{
						base.Close();
					}
				}
			}
		}
	}

	private void ShowRegistrationMessage()
	{
		// The message box is activated before StateMenuRegisterFb, whose return closes this state.
		base.Activate<StateMultiMessage>();
		State.GetManager<StateMultiMessage>().Type = StateMultiMessage.MessageType.ConfirmNo;
		State.GetManager<StateMultiMessage>().AddButton(StateMultiMessage.EMessageButtons.NoYes);
		State.GetManager<StateMultiMessage>().AddImage(StateMultiMessage.EMessageImages.Tracker);
		State.GetManager<StateMultiMessage>().SetMessage(StringTable.Translate("StateMenuFbGame.Registration"));
		base.Activate<StateMenuRegisterFb>();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		XmlAppEdition edition = State.GetManager<GameArgumentsBase>().Edition;
		if (!edition.FacebookGame)
		{
			base.Close();
			return;
		}
		if (State.GetManager<FbSession>().UserInfo != null)
		{
			base.Close();
			return;
		}
		// If the plugin is not ready yet, OnNotify starts the fetch when InitCompletedMessage
		// arrives.
		if (State.GetManager<FbPluginManager>().Initialized)
		{
			this.GetUserInfo();
			return;
		}
	}

	private void GetUserInfo()
	{
		Global.LogCategoryMessage(LogCat.FACEBOOK, "GET USERINFO");
		// Silent with no confirmation, so StateMenuFbGetUserInfo fetches without any message box.
		State.GetManager<StateMenuFbGetUserInfo>().ConfirmMessage = null;
		State.GetManager<StateMenuFbGetUserInfo>().IsSilent = true;
		base.Activate<StateMenuFbGetUserInfo>();
	}

	public override void OnNotify(object param, ref bool disposeParam)
	{
		base.OnNotify(param, ref disposeParam);
		if (param is FbPluginManager.InitCompletedMessage)
		{
			this.GetUserInfo();
		}
	}
}
