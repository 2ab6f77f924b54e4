/*
 * Before a menu action runs, this code uploads achievement progress and every profile part not yet
 * stored online, then continues with the action. The parts to upload are queued as requests on the
 * shared StateNetworkTransfer. The action waits in PendingAction until OnTransferCompleted runs
 * it, and with nothing to upload it runs at once.
 */
using System;
using System.Collections.Generic;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Achievements2;

public class StateGameMenuBar : StateMenuBar
{
    protected Action PendingAction;
    
    protected override void SaveProfileThen(Action callback, bool playSound = true)
    {
        if (playSound)
        {
            PlayBlipSound();
        }

        State.Get<ServerSyncManager>().PutTriggeredAchievementProgress();

        // The default profile skips the uploads, and the callback runs right away.
        XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;
        if (!profile.IsDefaultProfile)
        {
            StateNetworkTransfer transfer = State.Get<StateNetworkTransfer>();
            bool hasRequests = false;
            // Each part not yet marked as saved online adds one request. Appearance, controls and
            // the track list go as properties, and the player location as its own request.
            if (profile.Settings.OnlineSaved==false)
            {
                transfer.AddCommand(new SetPropertyRequest(Property.APPEARANCE,profile.Settings.ToString()));
                hasRequests = true;
            }
            if (profile.Controls.OnlineSaved==false)
            {
                transfer.AddCommand(new SetPropertyRequest(Property.CONTROLS, profile.Controls.ToString()));
                hasRequests = true;
            }
            if (!profile.TrackList.OnlineSaved)
            {
                transfer.AddCommand(new SetPropertyRequest(Property.TRACKLIST, profile.TrackList.ToString()));
                hasRequests = true;
            }
            if (!profile.Player.OnlineSaved)
            {
                transfer.AddCommand(new SetLocationRequest(profile.Player.Location));
                hasRequests = true;
            }
            if (hasRequests)
            {
                // Errors stay quiet, and the callback waits for the transfer to finish.
                this.PendingAction = callback;
                transfer.SilentError = true;
                this.ActivateState(transfer);
                return;
            }
        }
        if (callback != null)
        {
            callback();
        }
    }


    public override void OnTransferCompleted(ControlNode newState)
    {
        StateNetworkTransfer transfer = newState as StateNetworkTransfer;
        if (transfer != null)
        {
            // Saved flags are set only if the whole transfer had no error, so the parts of a
            // failed transfer are sent again next time.
            SetLocationRequest location = transfer.FindCommand<SetLocationRequest>();
            if (location != null)
            {
                XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;
                if (!transfer.HadError) profile.Player.OnlineSaved = true;
            }
            List<SetPropertyRequest> messages = transfer.FindCommands<SetPropertyRequest>();
            if (messages.Count > 0 && !transfer.HadError)
            {
                foreach (SetPropertyRequest message in messages)
                {
                    XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;
                    // The request's first key-value string names the property and picks which
                    // profile part is marked saved, compared without case.
                    List<string> strs = message.GetKeyValue();
                    if (strs.Count > 0 && strs[0].Equals(Property.APPEARANCE.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        profile.Settings.OnlineSaved = true;
                    }
                    else if (strs.Count > 0 && strs[0].Equals(Property.CONTROLS.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        profile.Controls.OnlineSaved = true;
                    }
                    else if (strs.Count > 0 && strs[0].Equals(Property.TRACKLIST.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        profile.TrackList.OnlineSaved = true;
                    }
                }
            }
            // The pending action runs whether or not the transfer failed, then is cleared so that
            // it runs only once.
            if (this.PendingAction != null)
            {
                this.PendingAction();
                this.PendingAction = null;
            }
        }
        base.OnTransferCompleted(newState);
    }
}
