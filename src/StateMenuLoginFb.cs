/*
 * Logs in with a nickname that the caller supplies. It checks the game version, queues a login
 * command for Nick with an empty password, and on a successful transfer stores the session token
 * and auth key in the current profile. Nick must be set before each opening, because OnExit clears
 * it and OnEnter closes immediately when it is empty.
 */
using App.Core;

public class StateMenuLoginFb : State
{
	public string Nick = null;
	
	///////////////////////////////////////////////////////////////////////////
	// <-------------------------------- INIT -------------------------------->
	///////////////////////////////////////////////////////////////////////////
	
	public override void OnEnter ()
	{
		base.OnEnter ();
		if (string.IsNullOrEmpty (Nick)) {
			Global.LogCategoryMessage (LogCat.FACEBOOK, "fblogin can't login because nick is null or empty");
			Close ();
		} else {
			Open<StateCheckVersion> ();
		}
	}

	public override void OnExit ()
	{
		Nick = null;
		base.OnExit ();
	}

	///////////////////////////////////////////////////////////////////////////
	// <-------------------------------- EVENTS ------------------------------>
	///////////////////////////////////////////////////////////////////////////
	
	public override void OnChildChanged (ControlNode n)
	{
		base.OnChildChanged (n);
		
		if (n is StateCheckVersion) {
			StateCheckVersion stckv = n as StateCheckVersion;
			
			if (stckv.CanPlayOnline) {
				Global.LogCategoryMessage (LogCat.FACEBOOK, "LOGIN");
				
				Get<StateNetworkTransfer> ().AddLoginCommand (Nick, string.Empty);
				Open<StateNetworkTransfer> ();
			} else {
				Close ();
			}
		}
		
		if (n is StateNetworkTransfer) {
			StateNetworkTransfer stnt = n as StateNetworkTransfer;
			
			// The profile is touched only after a transfer with no error whose batch is empty.
			if (stnt != null && !stnt.HadError && stnt.IsBatchEmpty ()) {
				Http.GhostServerProtocol p = Get<StateNetworkTransfer> ().Protocol;
				Global.Assert ((stnt.HadError || p != null));
				
				if (!stnt.HadError && p != null) {
					ProfileManager pm = Get<ProfileManager> ();
					Magic.Game.Common.Profile.XmlProfile prof = Get<ProfileManager> ().CurrentProfile;
					
					// For a default profile the player record is first moved to the new session,
					// and settings, controls and track list are flagged as not saved online.
					if (prof.IsDefaultProfile) {
						pm.UpdateCurrentPlayer (p.SessionToken, p.AuthKey);
						prof.Settings.OnlineSaved = false;
						prof.Controls.OnlineSaved = false;
						prof.TrackList.OnlineSaved = false;
					}
					
					pm.LoginProfile (p.SessionToken, p.AuthKey);
					pm.Save ();
				}
			}
			
			// Closes after every transfer result, success or failure.
			Close ();
		}
	}
}
