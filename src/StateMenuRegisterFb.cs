/*
 * Registers a new account for a Facebook user by chaining child states. OnEnter opens nickname
 * creation. A non-empty nickname triggers a register command, built from StateMenuRegister's
 * request plus the Facebook user info and sent through StateNetworkTransfer. After a successful
 * registration the login is tracked, the nickname is handed to StateMenuLoginFb and that state is
 * opened. When it reports back, a silent StateMenuFbConnect is opened, and its completion closes
 * this state.
 */
using App.Core;

public class StateMenuRegisterFb : State
{	
	///////////////////////////////////////////////////////////////////////////
	// <-------------------------------- PRIVATE ----------------------------->
	///////////////////////////////////////////////////////////////////////////
	
	private string Nick = null;
	
	///////////////////////////////////////////////////////////////////////////
	// <-------------------------------- EVENTS ------------------------------>
	///////////////////////////////////////////////////////////////////////////
	
	public override void OnChildChanged (ControlNode n)
	{
		base.OnChildChanged (n);
		
		// Each branch reacts to the child that just changed, and each branch opens the next state
		// of the chain.
		if (n is StateMenuFbConnect) {
			Close ();
		} else if (n is StateCreateNickname) {
			StateCreateNickname stck = n as StateCreateNickname;
			// An empty nickname leaves this state open with nothing further started.
			if (!string.IsNullOrEmpty (stck.Nick)) {
				Nick = stck.Nick;
				Register ();
			}
		} else if (n is StateMenuLoginFb) {
			ConnectFacebook ();
		} else if (n is StateNetworkTransfer) {
			StateNetworkTransfer stnt = n as StateNetworkTransfer;
			if (stnt != null && !stnt.HadError && stnt.HasRegisterCommand ()) {
				Achievements2.RegisterCommand reg = stnt.FindCommand<Achievements2.RegisterCommand> ();
				// The early return keeps this state open while the login child runs. Every other
				// transfer outcome, including a register error, falls through to Close.
				if (!reg.HasError ()) { 
					TrackLogin (true);

					Get<StateMenuLoginFb> ().Nick = Nick;
					Open<StateMenuLoginFb> ();

					return;
				}
			}
			Close ();
		}
	}

	///////////////////////////////////////////////////////////////////////////
	// <-------------------------------- FLOW -------------------------------->
	///////////////////////////////////////////////////////////////////////////

	public override void OnEnter ()
	{
		base.OnEnter ();
		
		Nick = null;
		GenerateNickname ();
	}

	///////////////////////////////////////////////////////////////////////////
	// <-------------------------------- METHODS ----------------------------->
	///////////////////////////////////////////////////////////////////////////
	
	private void ConnectFacebook ()
	{
		Global.LogCategoryMessage (LogCat.FACEBOOK, "FB CONNECT");

		// The connect state is configured with no confirm message and silent mode before it is
		// opened.
		Get<StateMenuFbConnect> ().ConfirmMessage = null;
		Get<StateMenuFbConnect> ().IsSilent = true;
		Open<StateMenuFbConnect> ();
	}
	
	private void GenerateNickname ()
	{
		Global.LogCategoryMessage (LogCat.FACEBOOK, "GENERATE NICK");
		Open<StateCreateNickname> ();
	}

	private void Register ()
	{
		Global.LogCategoryMessage (LogCat.FACEBOOK, "REGISTER");
		
		Achievements2.RegistrationData mr = Get<StateMenuRegister> ().CreateRegistrationRequest ();
		mr.Nickname = Nick;
		mr.FbId = Get<FbSession> ().UserInfo.UserId;
		mr.Email = Get<FbSession> ().UserInfo.aKD;
		// Password stays null for this registration; FbId and the Email field are taken from the
		// FbSession user info.
		mr.Password = null;
		
		Get<StateNetworkTransfer> ().AddRegisterCommand (mr);
		Open<StateNetworkTransfer> ();
	}

	/// <summary>
	/// Sends an "online" tracking event. reg becomes "1" or "0" in the register parameter, next to
	/// edition, language, player location and country.
	/// </summary>
	private void TrackLogin (bool reg)
	{
		Magic.Game.Common.Profile.XmlProfile prof = Get<ProfileManager> ().CurrentProfile;
		Magic.Game.Common.User.XmlUserConfig cfg = Get<UserConfigManager> ().Config;

		string eventId = 
				"online";
		
		System.Collections.Generic.Dictionary<string, string> parameters =
				new System.Collections.Generic.Dictionary<string, string> ();
		parameters.Add ("register", reg ? "1" : "0");
		parameters.Add ("edition", Get<GameArgumentsBase> ().Edition.Id);
		parameters.Add ("language", cfg.Language);
		parameters.Add ("location", "" + prof.Player.Location);
		parameters.Add ("country", Get<StateCheckCountry> ().Country);

		State.TrackEvent (eventId, parameters);
	}
}
