/*
 * Lets the player pick a ghost to race against, by mode and optional search text, and start a
 * replay with it. Initialize restores the last mode and search text, preferring the race mode's
 * own setting over the user config. The ghost type button cycles through six modes and
 * reconfigures the search input. Replay queues a ghost request and opens the network transfer; on
 * a clean finish, FetchGhost loads the result into the replay start state. Deactivate writes the
 * choices back to the config and the race mode, then saves the config.
 */
using Client;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Achievements2;
using App.Core;
using Networking;
using RaceControls;
using GhostMode = Achievements2.GhostData.GhostModes;

public class StateGameMobileRaceGhost : StateGameRaceGhost
{
    public Button ButtonGhostType;
    public Button ButtonReplay;
    public Canvas CanvasSearch;
    public Canvas CanvasShowGhost;
    public Label LabelGhostTypeValue;
    public TextInput TextInput;

    /// <summary>
    /// The ghost type button cycles through modes in this list's order.
    /// </summary>
    protected List<GhostMode> ghostModeList;
    private ToggleButton showGhostToggle;
    protected ModeGameRace raceMode;
    protected bool showGhost;
    protected GhostMode ghostMode;
    protected string lastSearchText;

    public override void OnTransferCompleted(ControlNode sender)
    {
        base.OnTransferCompleted(sender);
        var ghostDataResult = sender as StateNetworkTransfer;
        // Transfers that failed, or that carry no GhostData command, are ignored.
        if (ghostDataResult != null && !ghostDataResult.HadError)
        {
            var ghostData = ghostDataResult.FindCommand<GhostData>();
            if (ghostData != null)
            {
                this.FetchGhost(ghostData.Result);
            }
        }
    }

    public override void Deactivate()
    {
        var config = State.Get<UserConfigManager>().Config as XmlGameUserConfig;
        if (config != null)
        {
            config.ShowGhost = this.showGhost;

            // Mode and search text are stored only while the search canvas is visible; a hidden
            // text input stores an empty string.
            if (this.CanvasSearch.Visible)
            {
                config.GhostMode = this.ghostMode.ToString();
                config.GhostParam = this.TextInput.Visible ? this.TextInput.GetCaption() : string.Empty;
                this.raceMode.SingleGhostMode = this.ghostMode;
                this.raceMode.SingleGhostModeParameter = this.TextInput.Visible ? this.TextInput.GetCaption() : string.Empty;
            }

            // The config is saved on every deactivation, so the show-ghost setting persists even
            // when the search canvas is hidden.
            State.Get<UserConfigManager>().Save();
        }
        base.Deactivate();
    }

    public override void Initialize()
    {
        base.Initialize();
        // ForceNewGame is set on the start menu whenever this screen initializes.
        State.Get<StateGameRaceStartMenu>().ForceNewGame = true;
        this.raceMode = State.Get<ModeGameRace>();
        this.ghostModeList = new List<GhostMode>
        {
            GhostMode.NEXT,
            GhostMode.BEST,
            GhostMode.OWN,
            GhostMode.RANK,
            GhostMode.NAME,
            GhostMode.TIME
        };

        this.MapLayoutRootToParent(GuiReader.LoadGui(this, "StateGameRaceGhost", null));
        this.showGhostToggle = new ToggleButton(this.CanvasShowGhost, this.ShowToggle);

        this.ButtonGhostType.OnClick = this.ButtonGhostTypeOnClick;
        this.ButtonReplay.OnClick = this.ButtonReplayOnClick;

        var userConfig = (XmlGameUserConfig) State.Get<UserConfigManager>().Config;
        this.showGhost = userConfig.ShowGhost;
        this.showGhostToggle.SetOn(this.showGhost);

        // Order of preference: the race mode's mode if it is set and in the list, then the config
        // value if it parses and is in the list, otherwise NEXT.
        if (this.raceMode.SingleGhostMode != GhostMode.NULL && this.ghostModeList.Contains(this.raceMode.SingleGhostMode))
        {
            this.ghostMode = this.raceMode.SingleGhostMode;
        }
        else
        {
            bool couldParseGhostMode = Global.TryParseEnum<GhostMode>(userConfig.GhostMode, ref this.ghostMode);
            couldParseGhostMode = couldParseGhostMode && this.ghostModeList.Contains(this.ghostMode);

            if (!couldParseGhostMode)
            {
                this.ghostMode = GhostMode.NEXT;
            }
        }

        this.LabelGhostTypeValue.SetCaption(StringTable.Translate(this.LabelGhostTypeValue.GetQualifiedId() + "." + this.ghostMode));
        this.TextInput.SetCaption(userConfig.GhostParam);
        // Search text applies only to NAME, RANK and TIME. RANK accepts digits only, TIME takes 3
        // to 7 characters, and the others take 1 to 13.
        this.TextInput.Visible = this.ghostMode == GhostMode.NAME || this.ghostMode == GhostMode.RANK || this.ghostMode == GhostMode.TIME;
        this.TextInput.Constraint = this.ghostMode == GhostMode.RANK ? "digits" : string.Empty;
        this.TextInput.MaxChars = this.ghostMode == GhostMode.TIME ? 7 : 13;
        this.TextInput.MinChars = this.ghostMode == GhostMode.TIME ? 3 : 1;
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        // Validation reruns only when the caption differs from the last one checked.
        if (this.lastSearchText != this.TextInput.GetCaption())
        {
            this.lastSearchText = this.TextInput.GetCaption();
            // Replay is enabled when no search text is needed or when the text passes
            // SearchTextIsValid.
            this.ButtonReplay.SetEnabled(!this.TextInput.Visible || this.SearchTextIsValid());
        }
    }

    private void ButtonOnClick()
    {
        int num = this.ghostModeList.Count;
        // The next mode follows the current one and wraps around. TIME is at index 5, and 5 + 1 =
        // 6 equals the count, so it returns to NEXT at 0. A mode not in the list gives -1 + 1 = 0,
        // which is also NEXT.
        int index = this.ghostModeList.FindIndex(new Predicate<GhostMode>(this.FindIndex)) + 1;
        index = (index == num) ? 0 : index;
        this.ghostMode = this.ghostModeList[index];
        this.LabelGhostTypeValue.SetCaption(StringTable.Translate(this.LabelGhostTypeValue.GetQualifiedId() + "." + this.ghostMode));
        // Switching to TIME prefills "01:00.0", which is seven characters, the TIME maximum; other
        // modes start empty.
        this.TextInput.SetCaption(this.ghostMode == GhostMode.TIME ? "01:00.0" : string.Empty);
        this.TextInput.Visible = this.ghostMode == GhostMode.NAME || this.ghostMode == GhostMode.RANK || this.ghostMode == GhostMode.TIME;
        this.TextInput.Constraint = this.ghostMode == GhostMode.RANK ? "digits" : string.Empty;
        this.TextInput.MaxChars = this.ghostMode == GhostMode.TIME ? 7 : 13;
        this.TextInput.MinChars = this.ghostMode == GhostMode.TIME ? 3 : 1;
    }

    private void OnReplay()
    {
        int currentTournamentId = this.raceMode.CurrentTournamentId;
        // A tournament id of -1 means no tournament, so the request names the track, weather and
        // game mode; otherwise it names the tournament.
        if (currentTournamentId == -1)
        {
            State.Get<StateNetworkTransfer>().AddCommand(new GhostData(null, this.ghostMode, this.TextInput.GetCaption(), this.raceMode.CurrentTrackId, (int) this.raceMode.CurrentWeather, this.raceMode.CurrentGameMode));
        }
        else
        {
            State.Get<StateNetworkTransfer>().AddCommand(new GhostData(null, this.ghostMode, this.TextInput.GetCaption(), currentTournamentId, false));
        }
        // Opening the transfer state starts the request, and its result comes back through
        // OnTransferCompleted.
        this.Open<StateNetworkTransfer>();
    }

    private void ToggleShowGhost()
    {
        this.showGhost = !this.showGhost;
    }

    private void FetchGhost(GhostData.Ghost result)
    {
        StateGameRaceStartReplay stateGameRaceStartReplay = State.Get<StateGameRaceStartReplay>();
        // The ghost data is parsed straight into the replay start state's ReplayData. Only on
        // success is that state flagged as a single-ghost replay and added to the race mode;
        // otherwise an error screen opens.
        if (RaceGameData.TryParse(result.Data, out stateGameRaceStartReplay.ReplayData))
        {
            stateGameRaceStartReplay.IsSingleGhostReplay = true;
            this.raceMode.HandleSinglePlayerArgs();
            this.raceMode.Add(stateGameRaceStartReplay);
        }
        else
        {
            this.Open<StateError>().Text.SetCaption(StringTable.Translate("StateGameRaceGhost.InvalidGhost"));
        }
    }

    private bool SearchTextIsValid()
    {
        // GetBottom() must be true. For TIME, the text must also match up to two digits, a colon,
        // up to two digits, a separator character and at most one digit, as in "01:00.0" or
        // "1:5.0".
        return this.TextInput.GetBottom() && (this.ghostMode != GhostMode.TIME || Regex.IsMatch(this.TextInput.GetCaption(), "^\\d{0,2}:\\d{0,2}.\\d{0,1}$"));
    }

    private void ShowToggle()
    {
        this.ToggleShowGhost();
    }

    private void ButtonGhostTypeOnClick(Button sender)
    {
        this.ButtonOnClick();
    }

    private void ButtonReplayOnClick(Button sender)
    {
        this.OnReplay();
    }

    private bool FindIndex(GhostMode g)
    {
        return g.Equals(this.ghostMode);
    }
}
