/*
 * Runs the mobile ghost-training screen for the current track, weather and game mode, letting the
 * player toggle ghost display, replay the stored training ghost, or delete it. OnEnter reads the
 * saved show-ghost flag from the user config and looks up the ghost in the offline profile. It
 * enables the delete, replay and show-ghost controls only when that ghost has data. Toggling
 * changes only the in-memory showGhost field, which OnLeave writes back to the config and saves.
 * Replaying parses the ghost into the shared replay state and adds that state under the race mode
 * node.
 */
using Client;
using System;
using System.Collections.Generic;
using Achievements2;
using App.Core;
using Magic.Game;
using Magic.Game.Common.User;
using Magic.Gui;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Networking;
using RaceControls;

public class StateGameMobileRaceGhostTraining : StateGameRaceGhostTraining
{
    public Button ButtonDelete;
    public Button ButtonReplayOwnGhost;
    public Canvas CanvasShowGhost;

    /// <summary>
    /// Wraps CanvasShowGhost as a toggle whose callback flips showGhost; it is created fresh in
    /// every OnEnter.
    /// </summary>
    private ToggleButton ghostNetLabelBestPlayer;
    protected XmlGameUserConfig userConfig;
    protected XmlGameOfflineProfile offlineProfile;
    protected ModeGameRace raceMode;
    /// <summary>
    /// Working copy of the config flag: it is read in OnEnter and changed by the toggle, and it
    /// reaches the config only in OnLeave.
    /// </summary>
    protected bool showGhost;

    public StateGameMobileRaceGhostTraining()
    {
    }

    /////////////////////////////////////////////////////////////////////////////

    public override void OnLeave()
    {
        // userConfig is assigned only in OnEnter, so the check skips the save if the state is left
        // before it has ever been entered.
        if (userConfig != null)
        {
            userConfig.ShowGhost = showGhost;
            State.Get<UserConfigManager>().Save();
        }
        base.OnLeave();
    }

    /////////////////////////////////////////////////////////////////////////////

    public override void OnEnter()
    {
        base.OnEnter();
        raceMode = State.Get<ModeGameRace>();

        List<string> sub = null;

        // Loading the GUI comes before any use of the button and canvas fields below.
        SetGui(GuiReader.LoadGui(this, "StateGameRaceGhostTraining", sub));

        this.userConfig = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;
        this.ghostNetLabelBestPlayer = new ToggleButton(this.CanvasShowGhost, new Action(this.ButtonShowGhost_OnMouseUp));

        this.ButtonReplayOwnGhost.OnClick = new Action<global::Magic.Gui.Unity.Controls.Button>(this.ButtonReplayOwnGhost_OnMouseUp);
        this.ButtonDelete.OnClick = new Action<global::Magic.Gui.Unity.Controls.Button>(this.ButtonDelete_OnMouseUp);
        // The field is set before SetOn so the toggle's visual state and showGhost start out
        // matching the stored config.
        this.showGhost = this.userConfig.ShowGhost;
        this.ghostNetLabelBestPlayer.SetOn(this.showGhost);
        var currentTrackName = this.raceMode.CurrentTrackName;
        var currentWeather = this.raceMode.CurrentWeather;
        var currentGameMode = this.raceMode.CurrentGameMode;
        string data = string.Empty;
        this.offlineProfile = (XmlGameOfflineProfile)State.Get<OfflineProfileManager>().CurrentProfile;
        // The training ghost is keyed by the track, weather and game mode triple; the delete and
        // replay handlers rebuild the same key from raceMode each time.
        XmlGameOfflineProfile.GhostDataPair trainingGhost = this.offlineProfile.GetTrainingGhost(currentTrackName, currentWeather, currentGameMode);
        
        if (trainingGhost != null)
        {
            data = trainingGhost.Data;
        }

        // A ghost entry whose Data is null or empty counts as no ghost, so every ghost control is
        // hidden or disabled.
        bool hasGhost = !string.IsNullOrEmpty(data);
        this.ghostNetLabelBestPlayer.SetVisible(hasGhost);

        ButtonDelete.SetEnabled(hasGhost);
        ButtonReplayOwnGhost.SetEnabled(hasGhost);
        CanvasShowGhost.SetEnabled(!string.IsNullOrEmpty(data));
    }

    /////////////////////////////////////////////////////////////////////////////

    private void ButtonDelete_Click()
    {
        var currentTrackName = this.raceMode.CurrentTrackName;
        var currentWeather = this.raceMode.CurrentWeather;
        var currentGameMode = this.raceMode.CurrentGameMode;
        // Removes the ghost from the offline profile, then turns off the same controls that
        // OnEnter turns off when no ghost exists.
        this.offlineProfile.RemoveTrainingGhost(currentTrackName, currentWeather, currentGameMode);

        bool visible = false;
        this.ButtonDelete.SetEnabled(visible);
        this.ghostNetLabelBestPlayer.SetVisible(visible);
        this.ButtonReplayOwnGhost.SetEnabled(visible);


        this.CanvasShowGhost.SetEnabled(false);
    }

    /////////////////////////////////////////////////////////////////////////////

    private void ButtonReplayOwnGhost_Click()
    {
        var currentTrackName = this.raceMode.CurrentTrackName;
        var currentWeather = this.raceMode.CurrentWeather;
        var currentGameMode = this.raceMode.CurrentGameMode;
        string data = string.Empty;

        // The lookup is repeated at click time, so the ghost stored now is the one replayed; when
        // none exists data stays empty, but the replay button is disabled in that case.
        XmlGameOfflineProfile.GhostDataPair trainingGhost = this.offlineProfile.GetTrainingGhost(currentTrackName, currentWeather, currentGameMode);
        
        if (trainingGhost != null)
        {
            data = trainingGhost.Data;
        }

		GhostData.Ghost leaderBoardGetUserInfoResponse;
		// Wraps the raw ghost string in a GhostData.Ghost so StartGhostReplay receives a single
		// value.
		leaderBoardGetUserInfoResponse = new GhostData.Ghost();
        GhostData.Ghost value = leaderBoardGetUserInfoResponse;
        value.Data = data;
        leaderBoardGetUserInfoResponse = value;
        this.StartGhostReplay(leaderBoardGetUserInfoResponse);
    }

    /////////////////////////////////////////////////////////////////////////////

    private void ButtonShowGhost_Click()
    {
        this.showGhost = !this.showGhost;
    }
    

    /// <summary>
    /// Parses the ghost straight into the ReplayData field of the shared StateGameRaceStartReplay
    /// instance. If parsing fails, an error dialog with a translated message opens and no replay
    /// starts.
    /// </summary>
    private void StartGhostReplay(GhostData.Ghost allLeaderBoardGetUserInfoResponse)
    {
        StateGameRaceStartReplay ghostingStartReplay = State.Get<StateGameRaceStartReplay>();

        if (!RaceGameData.TryParse(allLeaderBoardGetUserInfoResponse.Data, out ghostingStartReplay.ReplayData))
        {
            this.Open<StateError>().Text.SetCaption(StringTable.Translate("StateGameRaceGhost.InvalidGhost"));
        }
        
        else
        {
            // The single-ghost flag and the race-mode setup come before the replay state is
            // attached as a child of the race mode node.
            ghostingStartReplay.IsSingleGhostReplay = true;
            
			this.raceMode.HandleSinglePlayerArgs();
            
            ((ControlNode)this.raceMode).AddChild(ghostingStartReplay);
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    private void ButtonShowGhost_OnMouseUp()
    {
        this.ButtonShowGhost_Click();
    }

    /////////////////////////////////////////////////////////////////////////////

    private void ButtonReplayOwnGhost_OnMouseUp(global::Magic.Gui.Unity.Controls.Button sender)
    {
        this.ButtonReplayOwnGhost_Click();
    }

    /////////////////////////////////////////////////////////////////////////////

    private void ButtonDelete_OnMouseUp(global::Magic.Gui.Unity.Controls.Button sender)
    {
        this.ButtonDelete_Click();
    }
}
