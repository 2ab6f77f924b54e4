using Achievements2;
using App.Core;
using System.Collections.Generic;
using Magic.Game.Common.Profile;
using System.Linq;

/// <summary>
/// Class state game menu update duel tracks.
/// </summary>
public class StateGameMenuUpdateDuelTracks : State
{
    /// <summary>
    /// The user configuration.
    /// </summary>
    private XmlGameUserConfig mUserConfig;

    /// <summary>
    /// The application edition.
    /// </summary>
    private XmlGameEdition mEdition;

    /// <summary>
    /// The player profile.
    /// </summary>
    private XmlProfile mProfile;

    /// <summary>
    /// Ons the finished child.
    /// </summary>
    /// <param name="node">The child that finished.</param>
    public override void OnControlNodeChanged(ControlNode node)
    {
        base.OnControlNodeChanged(node);

        // The activation test opened in OnEnter reports back here, so the track list is only
        // rebuilt after that test finishes.
        if (node is StateGameMenuActivateTracks)
        {
            this.UpdateTrackList();
        }

        StateNetworkTransfer transfer = node as StateNetworkTransfer;

        if (transfer != null)
        {
            // Only the tracklist upload queued by SaveTrackList ends this state; other property
            // requests in the same transfer are ignored.
            List<SetPropertyRequest> requests = transfer.FindCommands<SetPropertyRequest>();

            if (requests.Count > 0)
            {
                foreach (SetPropertyRequest request in requests)
                {
                    XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;
                    List<string> values = request.GetParameterValues();

                    // profile change tracklist -> flag tracklist online saved
                    if (values.Count > 0 && values[0].Equals(Property.TRACKLIST.ToString(), System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The state finishes even when the transfer failed; OnlineSaved then stays
                        // false, so the next entry uploads the list again.
                        if (!transfer.HadError) profile.TrackList.OnlineSaved = true;
                        this.Finish();
                    }
                }
            }
        }
    }

    /// <summary>
    /// In stack.
    /// </summary>
    public override void OnEnter()
    {
        base.OnEnter();

        this.mEdition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
        this.mUserConfig = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;
        this.mProfile = State.Get<ProfileManager>().CurrentProfile;

        List<XmlAppTrack> tracks = this.mEdition.GetTracks();
        List<string> tracksToTest = new List<string>();

        // Only calendar tracks that are not already active need a test; bonus tracks and enabled
        // default tracks are skipped.
        foreach (XmlAppTrack track in tracks)
        {
            bool isCalendarTrack = track.Setting.IsRaceCalendarTrack();

            // bonus or default tracks
            if (this.IsTrackActivated(track))
            {
                continue;
            }
            else if (isCalendarTrack)
            {
                tracksToTest.Add(track.Name);
            }
        }

        // start a test for maximum of tracks installed at the same time
        if (tracksToTest.Count > 0)
        {
            // The child's completion calls UpdateTrackList through OnControlNodeChanged, so the
            // list is not updated on this path.
            State.Get<StateGameMenuActivateTracks>().TracksToTest = tracksToTest;
            this.OpenChild<StateGameMenuActivateTracks>();
        }
        else
        {
            this.UpdateTrackList();
        }
    }

    /// <summary>
    /// Determines if track should be activated or not.
    /// </summary>
    /// <returns>True if the track should be activated, false otherwise.</returns>
    /// <param name="track">The track.</param>
    protected virtual bool IsTrackActivated(XmlAppTrack track)
    {
        XmlTrackActivatorEntry[] entries = this.mUserConfig.TrackActivation.GetDecoded().Tracks;

        if (track != null)
        {
            // default track
            if (track.Setting.IsDefault())
            {
                // A default track counts as active only with an entry matching its id that is both
                // a qualifier and enabled; no such entry means inactive.
                XmlTrackActivatorEntry entry = entries.FirstOrDefault(e => e.TrackId == track.Id && e.IsQualifier && e.IsEnabled);
                
                return !(entry == null);
            }
            // bonus track
            else if (track.Setting.IsBonus())
            {
                // Bonus tracks are always active, whatever the activation config holds.
                return true;
            }

            // NOT one of the two types, shouldn't do anything
            return false;
        }

        // invalid track
        return false;
    }

    /// <summary>
    /// Saves the tracklist when profile changes, or just returns false.
    /// </summary>
    /// <returns>True if changes are saving, false otherwise.</returns>
    private bool SaveTrackList()
    {
        // True means a transfer child was opened and finishing is left to OnControlNodeChanged;
        // false lets the caller finish at once.
        if (!this.mProfile.TrackList.OnlineSaved)
        {
            // The list is persisted locally before the upload is queued.
            this.mProfile.TrackList.Save();

            State.Get<ProfileManager>().SaveProfiles();
            State.Get<StateNetworkTransfer>().AddCommand(new SetPropertyRequest(Property.TRACKLIST, this.mProfile.TrackList.ToString()));
            this.OpenChild<StateNetworkTransfer>();
            
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Check tracks and update files.
    /// </summary>
    private void UpdateTrackList()
    {
        List<XmlAppTrack> tracks = this.mEdition.GetTracks();

        foreach (XmlAppTrack track in tracks)
        {
            // Every edition track is reconciled: inactive ones removed, active ones added. A log
            // line is written only when the call reports an actual change.
            if (!this.IsTrackActivated(track))
            {
                if (this.mProfile.TrackList.RemoveTrack(track.Id))
                { 
                    Global.LogCategoryMessage(LogCat.TRACK_ACTIVATION, "removing track from track list: " + track.Name);
                }
            }
            else if (this.mProfile.TrackList.AddTrack(track.Id))
            {
                Global.LogCategoryMessage(LogCat.TRACK_ACTIVATION, "duel track list, adding track " + track.Name);
            }
        }

        if (!this.SaveTrackList())
        {
            this.Finish();
        }
    }
}
