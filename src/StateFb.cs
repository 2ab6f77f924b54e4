/*
 * Base state for Facebook login flows, specialised by subclasses through OnLoggedIn and
 * GetMessage. On entry it either asks for confirmation or goes straight to fetching user info, and
 * step records the current phase. Results arrive through OnControlNodeChanged from two senders:
 * FbPluginManager, whose ReturnParams[0] names the finished command, and the StateMultiMessage
 * box, whose close is read according to the current step. With IsSilent set, no message box is
 * shown and SetState runs the given callback at once.
 */
using System;
using App.Core;

public class StateFb : State
{
	protected enum FbLoginStep
	{
		Confirming,
		LoggingIn,
		Failed,
		Succeeded,
		Retry
	}
	
	/// <summary>
	/// If non-empty at entry, the user is first asked with this text; it is cleared on exit, so
	/// callers set it before each activation.
	/// </summary>
	public string ConfirmMessage;
	/// <summary>
	/// Skips the modal message box and the menu bar registration; reset to false on exit.
	/// </summary>
	public bool IsSilent;
	public bool WasSuccess
	{
		get
		{
			return this.step == StateFb.FbLoginStep.Succeeded;
		}
	}
	public FbSession.FbUserDetails FbGameUserInfo;
	
	protected XmlAppEdition edition;
	
	protected StateFb.FbLoginStep step;
	protected FbSession.FbUserDetails currentUserInfo;

	public StateFb()
	{
	}

	public FbSession.FbUserDetails FbUserInfo
	{
		get
		{
			return this.currentUserInfo;
		}
	}

	public override void OnControlNodeChanged(ControlNode sender)
	{
		base.OnControlNodeChanged(sender);
		FbPluginManager fbPluginManager = sender as FbPluginManager;
		if (fbPluginManager != null && fbPluginManager.HasReturnParams())
		{
			fbPluginManager.PrintParams();
			// ReturnParams[0] names the plugin command that finished; getUserInfo carries the
			// access token, user name and user id at indexes 1 to 3.
			switch (fbPluginManager.ReturnParams[0])
			{
				case "logout":
				{
					this.RequestLogin();
					break;
				}

				case "login":
				{
					this.RequestUserInfo();
					break;
				}

				case "getUserInfo":
				{
					FbSession.FbUserDetails fbSession = new FbSession.FbUserDetails();
					fbSession.AccessToken = fbPluginManager.ReturnParams[1];
					fbSession.UserName = fbPluginManager.ReturnParams[2];
					fbSession.UserId = fbPluginManager.ReturnParams[3];
					this.OnUserInfoReceived(fbSession);
					break;
				}

				case "general":
				{
					// Only error, facebook-error and cancel are acted on; other general results
					// are ignored.
					if (fbPluginManager.ReturnParams[1] == "error" || fbPluginManager.ReturnParams[1] == "facebook-error")
					{
						Global.LogCategoryMessage(LogCat.FACEBOOK, "Fb error");
						this.OnError();
					}
					else
					{
						if (fbPluginManager.ReturnParams[1] == "cancel")
						{
							Global.LogCategoryMessage(LogCat.FACEBOOK, "Fb cancel");
							this.OnCancel();
						}
					}
					break;
				}
			}
			// Plugin results stop here so they are not also treated as a message box close.
			return;
		}
		StateMultiMessage stateMultiMessage = sender as StateMultiMessage;
		if (stateMultiMessage == null)
		{
			return;
		}
		// The meaning of a message box close depends on the step: only a confirmed Confirming
		// step, a Succeeded step and a Retry answered yes continue; every other case fails the
		// state.
		switch (this.step)
		{
			case StateFb.FbLoginStep.Confirming:
			{
				if (stateMultiMessage.Confirmed)
				{
					this.OnConfirmed();
				}
				else
				{
					this.Fail();
				}
				break;
			}

			case StateFb.FbLoginStep.LoggingIn:
			{
				this.Fail();
				break;
			}

			case StateFb.FbLoginStep.Failed:
			{
				this.Fail();
				break;
			}

			case StateFb.FbLoginStep.Succeeded:
			{
				this.OnSuccess();
				break;
			}

			case StateFb.FbLoginStep.Retry:
			{
				if (!stateMultiMessage.Retry)
				{
					this.Fail();
				}
				else
				{
					// On retry, saves the config and starts a fresh login through the plugin.
					State.GetManager<UserConfigManager>().Save();
					this.SetState(StateFb.FbLoginStep.LoggingIn, this.GetMessage(), null);
					base.Activate<FbPluginManager>().Call("login", new string[0]);
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Always false in Facebook game editions, otherwise the stored user setting. The setter does
	/// not save, so callers call Save afterwards.
	/// </summary>
	public bool ShowSocialLogin
	{
		get
		{
			if (State.GetManager<GameArgumentsBase>().Edition.FacebookGame)
			{
				return false;
			}
			return State.GetManager<UserConfigManager>().Config.ShowSocialLogin;
		}
		set
		{
			State.GetManager<UserConfigManager>().Config.ShowSocialLogin = value;
		}
	}
	public override void OnExit()
	{
		State.GetManager<MenuBarManager>().ShowLast(this);
		this.IsSilent = false;
		this.ConfirmMessage = null;
		base.OnExit();
	}
	public override void OnEnter()
	{
		base.OnEnter();
		this.edition = State.GetManager<GameArgumentsBase>().Edition;
		// Clears user details from a previous run.
		this.currentUserInfo = null;
		base.IsModal = !this.IsSilent;
		if (!this.IsSilent)
		{
			State.GetManager<MenuBarManager>().Register(this);
		}
		if (!string.IsNullOrEmpty(this.ConfirmMessage))
		{
			this.SetState(StateFb.FbLoginStep.Confirming, this.ConfirmMessage, new Action(this.handleConfirmationConfirmedCallback));
		}
		else
		{
			this.getUserInfoInternal();
		}
	}

	protected virtual void OnLoggedIn()
	{
	}

	protected virtual void OnConfirmed()
	{
		this.getUserInfoInternal();
	}

	protected virtual void Fail()
	{
		this.step = StateFb.FbLoginStep.Failed;
		this.Close();
	}

	protected virtual string GetMessage()
	{
		return string.Empty;
	}

	protected virtual void OnCancel()
	{
		this.Fail();
	}

	protected virtual void OnError()
	{
		string message = StringTable.Translate("Facebook.Error");
		this.SetState(StateFb.FbLoginStep.Failed, message, new Action(this.finishCallback));
	}

	/// <summary>
	/// If the profile already holds a SocialId that differs from the received AccessToken (stored
	/// "A", received "B"), the Retry prompt names the stored SocialName; otherwise, and always in a
	/// Facebook game edition, the flow goes on to OnLoggedIn.
	/// </summary>
	protected virtual void OnUserInfoReceived(FbSession.FbUserDetails p_userInfo)
	{
		this.currentUserInfo = p_userInfo;
		string socialId = State.GetManager<ProfileManager>().CurrentProfile.Player.SocialId;
		string socialName = State.GetManager<ProfileManager>().CurrentProfile.Player.SocialName;
		if (State.GetManager<GameArgumentsBase>().Edition.FacebookGame)
		{
			this.OnLoggedIn();
			return;
		}
		if (!string.IsNullOrEmpty(socialId) && !socialId.Equals(p_userInfo.AccessToken))
		{
			string text = StringTable.Translate("Facebook.Retry");
			text = text.Replace("%name%", socialName);
			this.SetState(StateFb.FbLoginStep.Retry, text, new Action(this.RetryCallback));
			return;
		}
		this.OnLoggedIn();
	}

	/// <summary>
	/// Clears ShowSocialLogin and saves that setting before asking the plugin for user info.
	/// </summary>
	protected virtual void RequestUserInfo()
	{
		this.ShowSocialLogin = false;
		State.GetManager<UserConfigManager>().Save();
		Global.LogCategoryMessage(LogCat.FACEBOOK, "calling getUserInfo");
		base.Activate<FbPluginManager>().Call("getUserInfo", new string[0]);
	}

	protected virtual void RequestLogin()
	{
		this.ShowSocialLogin = true;
		State.GetManager<UserConfigManager>().Save();
	}

	/// <summary>
	/// Sets step first, because setupMessageBoxContent reads it. In silent mode the callback runs
	/// instead of showing msg; otherwise the box is activated only if it is not already shown, so
	/// successive steps reuse the same box.
	/// </summary>
	protected virtual void SetState(StateFb.FbLoginStep type, string msg, Action callBack)
	{
		this.step = type;
		if (this.IsSilent)
		{
			if (callBack != null)
			{
				callBack();
			}
			return;
		}
		StateMultiMessage stateMultiMessage = State.GetManager<StateMultiMessage>();
		if (!stateMultiMessage.IsInState())
		{
			base.Activate<StateMultiMessage>();
		}
		this.setupMessageBoxContent();
		stateMultiMessage.SetMessage(msg);
	}

	protected void ReturnToMenu()
	{
		StateMultiMessage stateMultiMessage = State.GetManager<StateMultiMessage>();
		if (stateMultiMessage.IsInState())
		{
			base.LeaveState(stateMultiMessage);
		}
	}

	/// <summary>
	/// Maps step to a box type; Retry also adds the Facebook icon and Yes/No buttons.
	/// </summary>
	private void setupMessageBoxContent()
	{
		StateMultiMessage stateMultiMessage = State.GetManager<StateMultiMessage>();
		if (this.step == StateFb.FbLoginStep.Confirming)
		{
			stateMultiMessage.Type = StateMultiMessage.MessageType.Confirm;
		}
		else
		{
			if (this.step == StateFb.FbLoginStep.Retry)
			{
				stateMultiMessage.Type = StateMultiMessage.MessageType.ConfirmNo;
				stateMultiMessage.AddIcon(StateMultiMessage.EMessageIcons.Facebook);
				stateMultiMessage.AddButton(StateMultiMessage.EMessageButtons.No | StateMultiMessage.EMessageButtons.Yes);
			}
			else
			{
				if (this.step == StateFb.FbLoginStep.LoggingIn)
				{
					stateMultiMessage.Type = StateMultiMessage.MessageType.Confirm;
				}
				else
				{
					if (this.step == StateFb.FbLoginStep.Failed)
					{
						stateMultiMessage.Type = StateMultiMessage.MessageType.Error;
					}
					else
					{
						if (this.step == StateFb.FbLoginStep.Succeeded)
						{
							stateMultiMessage.Type = StateMultiMessage.MessageType.Success;
						}
					}
				}
			}
		}
	}

	protected override void OnSuccess()
	{
		this.step = StateFb.FbLoginStep.Succeeded;
		this.Close();
	}

	/// <summary>
	/// Shows the logging-in message, then asks the plugin for user info if already logged in, or
	/// for a login if ShowSocialLogin is set; in any other case it asks for user info.
	/// </summary>
	private void getUserInfoInternal()
	{
		this.SetState(StateFb.FbLoginStep.LoggingIn, this.GetMessage(), null);
		if (FB.IsLoggedIn)
		{
			Global.LogCategoryMessage(LogCat.FACEBOOK, "calling getUserInfo");
			base.Activate<FbPluginManager>().Call("getUserInfo", new string[0]);
			return;
		}
		if (this.ShowSocialLogin)
		{
			Global.LogCategoryMessage(LogCat.FACEBOOK, "calling login because of ShowSocialLogin");
			base.Activate<FbPluginManager>().Call("login", new string[0]);
			return;
		}
		Global.LogCategoryMessage(LogCat.FACEBOOK, "calling getUserInfo");
		base.Activate<FbPluginManager>().Call("getUserInfo", new string[0]);
	}

	/// <summary>
	/// Passed to SetState when confirming, so in silent mode the confirmation is taken as given.
	/// </summary>
	private void handleConfirmationConfirmedCallback()
	{
		this.OnConfirmed();
	}

	/// <summary>
	/// finishCallback and RetryCallback are passed to SetState, which runs callbacks only in silent
	/// mode, so there a failure or a retry prompt fails the state directly.
	/// </summary>
	private void finishCallback()
	{
		this.Fail();
	}

	private void RetryCallback()
	{
		this.Fail();
	}
}
