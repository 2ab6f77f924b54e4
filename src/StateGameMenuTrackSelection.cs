/*
 * Drives the track-selection menu. It clones a page template into swipeable pages of track slots,
 * keeps a TrackEntry for each track, and shows the lock, qualification and tournament details of
 * the selected one. OnLateEnable loads the GUI, builds the pages, wires the buttons and may queue
 * rank and event downloads; LayoutPages then enables RefreshTracks, which matches each track to
 * its activator entries and picks the current track. A Training, Qualification or Tournament click
 * stores the pressed button in a shared field and walks through online, version-check, activation
 * and network sub-states, whose results come back through OnTransferCompleted until
 * HandleLoadingRace writes the race settings into the user config and starts loading.
 * UpdateOrdered rechecks the current track once a second, so date-driven unlocks and tournament
 * phases change on screen without input.
 */
using App.Core;

using Magic.Game;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMenuTrackSelection : StateGameMenuBar {
    /// <summary>
    /// Seconds between the periodic status checks in UpdateOrdered; the countdown in mTimeCounter
    /// is reset to this value each time it drops below zero.
    /// </summary>
    private const float DOTS_BLINK_INTERVALL = 1.0f;
    #region properties
    // menu elements
    public Image ImageDiscipline;

    public Image ImageDiscipline2;

    public Button ButtonAchievements;

    public Button ButtonAvatar;

    public Button ButtonBack;

    public Button ButtonCredits;

    public Button ButtonEdit;

    public Label LabelBonusTrack;

    /// <summary>
    /// This button and ButtonFbInvite may be absent from the layout, so both are checked for null
    /// before OnLateEnable wires them and before RefreshProfileInfo toggles their visibility.
    /// </summary>
    [OptionalField]
    public Button ButtonFbConnect;

    [OptionalField]
    public Button ButtonFbInvite;

    public Button ButtonLogin;

    public Button ButtonLogout;

    public Button ButtonQualification;

    public Button ButtonRanking;

    public Button ButtonSettings;

    public Button ButtonToggleUserMenu;

    public Button ButtonTournament;

    public Button ButtonTraining;

    /// <summary>
    /// May be absent from the layout; OnLateEnable only assigns its click handler when it exists.
    /// </summary>
    [OptionalField]
    public Button ButtonWeather;

    public Canvas CanvasDataDefault;

    public Canvas CanvasDataMiniMode;

    public Canvas CanvasLoggedIn;

    public Canvas CanvasLoggedOut;

    public Canvas CanvasPage;

    public Canvas CanvasSubUserMenu;

    public Canvas CanvasSwipeContent;

    public Canvas CanvasTournamentClosed;

    public Canvas CanvasTournamentNotStarted;

    public Canvas CanvasTournamentRunning;

    public Canvas CanvasTrackSwipe;

    /// <summary>
    /// The selected entry. It stays null until MoveToTrack or a radio click sets it, and
    /// RefreshTrackInfo and UpdateTrackStatus return at once while it is null.
    /// </summary>
    public StateGameMenuTrackSelection.TrackEntry CurrentTrack;

    public Image ImageUserUp;

    /// <summary>
    /// May be absent from the layout; ApplyWeatherImage returns early when it is null.
    /// </summary>
    [OptionalField]
    public Image ImageWeather;

    public Label LabelQualificationTimeValue;

    public Label LabelUsername;

    public Text TextPremium;

    public Text TextTournamentInfo;

    public Text TextUnlock;
    public Text TextMode;
    public Image ImageDots;
    public Canvas CanvasDots;

    #endregion
    /// <summary>
    /// The UserConfigManager config cast in Initialize; writes here, such as TrackName in
    /// RefreshTrackInfo, reach the config that OnHide saves.
    /// </summary>
    protected XmlGameUserConfig UserConfig;
    private XmlGameEdition mEdition;
    protected bool IsListReady;
    /// <summary>
    /// Snapshot of the config's game mode taken in OnLateEnable; activator lookups in RefreshTracks
    /// and FindLastActivatedTrack filter on it.
    /// </summary>
    protected GameMode GameMode;
    protected bool IsNetworkPending;
    /// <summary>
    /// Last seen value of IsDisabledByModalState; UpdateOrdered compares against it so the menu bar
    /// is shown or hidden only when the value changes.
    /// </summary>
    private bool mIsDisabledByModalState;
    // minimode handling
    private bool mIsMiniMode;
    /// <summary>
    /// False until LayoutPages runs, so RefreshTracks does nothing before the pages have their
    /// final positions and the swipe input is active.
    /// </summary>
    private bool mIsInitialized;
    private MenuBarManager mMenuBarManager;
    protected List<StateGameMenuTrackSelection.TrackPage> TrackPages;
    /// <summary>
    /// The action button that started the current online flow, compared by reference. Null means no
    /// race should start when a sub-state closes, which is why several paths clear it before
    /// showing a message.
    /// </summary>
    private Button button;
    private ProfileManager mProfileManager;
    /// <summary>
    /// Tournament returned by the last successful StartTournamentModeRequest; closing its message
    /// checks Capacity and IsOpen, and HandleLoadingRace reads Players and Mode from it and then
    /// clears it.
    /// </summary>
    private global::GameServerCalls.StartTournamentModeRequest.TournamentData StateCurrentlySelectedTournament;
    private global::Networking.SwipeAnimator mSwipeInput;
    /// <summary>
    /// Number of slots with id CanvasTrack in one page template, counted in
    /// InitializeTrackCanvases.
    /// </summary>
    private int mTrackPerCanvasCount;
    private float mTimeCounter;
    protected global::Networking.FadeTransition MenuRouter;
    /// <summary>
    /// Order in which the weather button cycles. WeatherIndex points into this array and the user
    /// config stores the matching enum value as an int.
    /// </summary>
    protected Weather[] WeatherCycle = new Weather[] {
        Weather.SUN,
        Weather.SNOW,
        Weather.ICE,
    };
    protected int WeatherIndex;

    #region properties
    /// <summary>
    /// Decodes the activation data on every call and returns its track activators, which the
    /// qualification, tournament and last-activated lookups search.
    /// </summary>
    protected XmlTrackActivatorEntry[] GetTrackActivators() {
        return this.UserConfig.TrackActivation.GetDecoded().Tracks;
    }
    #endregion
    #region implement StateGameMenuBar
    /// <summary>
    /// When IsAdByMenu reports true, only makes CanvasContent visible again and stays on this menu;
    /// otherwise leaves through GoBack.
    /// </summary>
    protected override void HandleBack() {
        if (IsAdByMenu()) {
            this.CanvasContent.Visible = true;
        } else {
            GoBack();
        }
    }
    /// <summary>
    /// Picks a two-letter texture suffix. A parallel track uses its own suffix whatever the game
    /// mode; otherwise each mini mode has one, and DEFAULT or any other mode falls to the last
    /// case. Both discipline images receive the same texture.
    /// </summary>
    protected virtual void UpdateModeTexture() {
        string id;
        bool isParallelTrack = this.CurrentTrack.IsParallel();
        if (isParallelTrack) {
            id = "Pa";
        } else {
            switch (this.UserConfig.GameMode) {
                case GameMode.MINIMODE_ARCADE:
                    id = "Ar";
                    break;
                case GameMode.MINIMODE_EXTREME:
                    id = "Ex";
                    break;
                case GameMode.MINIMODE_EXTREMEICE:
                    id = "Bi";
                    break;
                case GameMode.MINIMODE_LASTDOWNSWING:
                    id = "Ld";
                    break;
                case GameMode.MINIMODE_ROWDY:
                    id = "Fr";
                    break;
                case GameMode.MINIMODE_TIMEATTACK:
                    id = "Ta";
                    break;
                default:
                    id = "Dh";
                    break;
            }
        }
        var tex = AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/LoadingBar" + id + ".png") as Texture2D;
        this.ImageDiscipline.SetTexture(tex);
        this.ImageDiscipline2.SetTexture(tex);
    }

    /// <summary>
    /// Places page i at x = i times its own width so the pages lie side by side for swiping; pages
    /// 400 wide land at 0, 400 and 800.
    /// </summary>
    protected override void LayoutPages() {
        base.LayoutPages();
        for (int i = 0; i < this.TrackPages.Count; i++) {
            var canv = this.TrackPages[i];
            canv.Canvas.SetX(i * canv.Canvas.GetBounds().width);
        }
        // Centres the dots strip. ImageDots shows only a fraction of its texture, so the canvas
        // shifts by half the unused width: a 200-wide image with texture-coordinate width 0.3
        // moves by 200 × 0.7 × 0.5 = 70.
        var dots = this.ImageDots.GetBounds();
        var cr = this.CanvasDots.GetBounds();
        var posx = dots.width * (1f - this.ImageDots.GetTextureCoords().width) * 0.5f;
        this.CanvasDots.SetX(cr.xMin + posx);
        // The swipe input is activated and mIsInitialized is set before RefreshTracks, because
        // RefreshTracks returns early while the flag is false.
        this.mSwipeInput.Activate();
        this.mIsInitialized = true;
        this.RefreshTracks();
    }
    /// <summary>
    /// Dispatcher for every sub-state that finishes. The node type decides the next step, and the
    /// button field carries the pending race action across the chain of online login, version
    /// check, track activation, server request and race start.
    /// </summary>
    public override void OnTransferCompleted(ControlNode node) {
        base.OnTransferCompleted(node);

        if (node is StateMenuOnline) {
            var stateSignup = node as StateMenuOnline;
            this.RefreshProfileInfo();
            // A default profile cannot continue online, so the pending action is dropped; the
            // branches below then see a null button.
            if (this.mProfileManager.CurrentProfile.IsDefaultProfile==true) {
                this.button = null;
            }

            // A signup error ends the flow, a fresh registration opens the Facebook connect
            // prompt, and a pending action goes on to the version check.
            if (stateSignup.SignupHadError) {
                this.button = null;
            }
            else if (stateSignup.WasRegister) {
                this.CreateState<StateMenuFbConnect>();
            }
            else if (this.button != null) {
                this.OnCheckOnlineStatus();
            }
            else if (this.AskedForState is StateGameAchievements) {
                // the player returned from achievements menu, so we just refresh his state
                GetState<StateGameAchievements>().Reload();
            }
            else if (GetState<GameDataManager>().CompetitionRanks == null) {
                // When ranks were never downloaded, queues a silent rank request for logged-in
                // profiles. The track info is refreshed now and again when that transfer
                // completes.
                if (this.mProfileManager.CurrentProfile.IsDefaultProfile==false) {
                    GetState<StateNetworkTransfer>().AddCommand(new global::Achievements2.GetRankInfoCommand(null));
                    GetState<StateNetworkTransfer>().SilentError = true;
                    this.CreateState<StateNetworkTransfer>();
                }
                this.RefreshTrackInfo();
            }
        }
        else if (node is StateMenuFbConnect) {
            this.RefreshProfileInfo();
            if ((node as StateMenuFbConnect).WasSuccess) {
                this.CreateState<StateMenuFbInvite>();
            } else if (this.button!=null) {
                this.OnCheckOnlineStatus();
            }
        } else if ((node is StateMenuFbInvite) && this.button != null) {
            this.OnCheckOnlineStatus();
        }

        // One transfer can hold several commands, so each is looked up separately and its result
        // is used only when neither the transfer nor the command failed.
        var networkState = node as StateNetworkTransfer;
        if (networkState != null) {
            var ccrs = networkState.FindCommand<global::Achievements2.GetRankInfoCommand>();
            if (ccrs != null && !ccrs.HasError() && !networkState.HadError) {
                GetState<GameDataManager>().CompetitionRanks = ccrs.RankInfos;
                // Ranks arrived, so every entry's rank and qualification flag are recomputed
                // before the current track is redrawn.
                foreach (var canv in from tms in this.TrackPages from track in tms.Tracks select track) {
                    this.UpdateCompetitionState(canv);
                }
                this.RefreshTrackInfo();
            }

            // The event request's VideoModes become TournamentData, which OnLateEnable checks so
            // the download is not repeated.
            var cgrm = networkState.FindCommand<global::GameServerCalls.StartVideoModeRequest>();
            if (!networkState.HadError && cgrm != null) {
                if (!cgrm.HasError()) {
                    GetState<GameDataManager>().TournamentData = cgrm.VideoModes;
                }
            }
            // Qualification start: a non-empty FirstValue that differs from the remembered
            // MessageOfTheDay is stored and shown first, and the race starts when that message
            // closes; an empty or repeated value starts the race directly.
            var cgetMotd = networkState.FindCommand<global::GameServerCalls.StartQualifyingModeRequest>();
            if(!networkState.HadError && cgetMotd != null) {
				if(!cgetMotd.HasError()) {
					if(!string.IsNullOrEmpty(cgetMotd.FirstValue) && !(GetState<ModeGameMenu>().MessageOfTheDay.Equals(cgetMotd.FirstValue))) {
						GetState<ModeGameMenu>().MessageOfTheDay = cgetMotd.FirstValue;
						this.CreateState<StateMessage>().Text.SetCaption(cgetMotd.FirstValue);
					}
					else {
						this.HandleLoadingRace();
					}
				}

            }
            var tevent = networkState.FindCommand<global::GameServerCalls.StartTournamentModeRequest>();
            if (!networkState.HadError && tevent != null) {
                if (!tevent.HasError() && tevent.Tournament != null) {
                    this.StateCurrentlySelectedTournament = tevent.Tournament;
                    // The tournament's Entries value is written to the config's TournamentId,
                    // which LogTrackActivation later reports.
                    GetState<UserConfigManager>().Config.TournamentId = tevent.Tournament.Entries;

                    // A non-empty Location is shown as a message instead of starting the race; an
                    // empty Location starts the race at once.
                    if (!string.IsNullOrEmpty(this.StateCurrentlySelectedTournament.Location)) {
                        var message = this.StateCurrentlySelectedTournament.Location;

                        // With Capacity 1 and IsOpen the start lies ahead. StartTime is shifted by
                        // the server offset in ms, ms = (now − start) ticks / 10000 and is then
                        // negated, giving the time left: a start 90 minutes ahead yields ms =
                        // −5,400,000 and ts = 1:30:00.
                        if (this.StateCurrentlySelectedTournament.Capacity == 1 && this.StateCurrentlySelectedTournament.IsOpen) {
                            var offset = GetState<StateGameMenuActivateTracks>().ServerDiffMs;
                            var t = this.StateCurrentlySelectedTournament.StartTime.AddMilliseconds((double) offset);
                            var ms = (DateTime.Now.Ticks - t.Ticks)/10000L;
                            var ts = TimeSpan.FromMilliseconds((double) ms*-1L);

                            // Less than six hours ahead shows an hh:mm:ss countdown such as
                            // 01:30:00. A start that has passed or is six or more hours away shows
                            // the localized start date. Either way an error state appears, and the
                            // race does not start when it closes.
                            if (ts.TotalHours > 0 && ts.TotalHours < 6) {
                                message = StringTable.Translate("StateMenuTrackSelection.TournamentNotStarted.Span");
                                var time = ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" +
                                           ts.Seconds.ToString("00");
                                message = message.Replace("%timespan%", time);
                            }
                            else {
                                message = StringTable.Translate("StateMenuTrackSelection.TournamentNotStarted.Date");
                                message = message.Replace("%date%", this.TranslateDateTime(this.StateCurrentlySelectedTournament.StartTime));
                            }

                            message += " " + StringTable.Translate("TryAgainLater");
                            this.CreateState<StateError>().Text.SetCaption(message);
                        } else {
                            this.CreateState<StateMessage>().Text.SetCaption(message);
                        }
                    } else {
                        this.HandleLoadingRace();
                    }
                } else {
                    // A season-over error disables the tournament button; other tournament errors
                    // change nothing here.
                    if (tevent.GetErrorCode() == global::Networking.ClientCommand.ErrorCodes.ERROR_SEASONOVER) {
                        this.ButtonTournament.SetEnabled(false);
                    }
                }
            }
        } else {
            // A finished single-track activation refreshes all tracks when it reports active or
            // inactive; only an active result continues the online flow with the stored button.
            var state = (node as StateGameMenuActivateSingleTrack);
            if (state != null && (state.Result == StateGameMenuActivateTracks.ActivationResult.RESULT_TRACK_ACTIVE ||
                                  state.Result == StateGameMenuActivateTracks.ActivationResult.RESULT_TRACK_INACTIVE)) {
                this.RefreshTracks();
                if (state.Result == StateGameMenuActivateTracks.ActivationResult.RESULT_TRACK_ACTIVE) {
                    this.ContinueOnlinePlay();
                }
            }
            else {
                // Closing a message or error starts the race for Qualification, and for Tournament
                // only when the stored tournament has Capacity 0 and IsOpen; every other case
                // leaves the menu open.
                var ok = node is StateMessage;
                ok |= node is StateError;
                if (ok) {
                    if (ReferenceEquals(this.button, this.ButtonQualification)) {
                        // close qualification message
                        this.HandleLoadingRace();
                    } else if (ReferenceEquals(this.button, this.ButtonTournament) && this.StateCurrentlySelectedTournament != null && this.StateCurrentlySelectedTournament.Capacity == 0 && this.StateCurrentlySelectedTournament.IsOpen) {
                        this.HandleLoadingRace();
                    }
                }
                else {
                    // A passed version check first activates the current track if it needs
                    // activation, and the activation result comes back through the branch above;
                    // otherwise the online request is sent at once.
                    if (node is StateCheckVersion) {
                        if (((StateCheckVersion)node).CanPlayOnline) {
                            var sca = this.CurrentTrack;
                            if (sca.NeedsActivation()) {
                                GetState<StateGameMenuActivateSingleTrack>().Track = sca.Name;
                                this.CreateState<StateGameMenuActivateSingleTrack>();
                            }
                            else {
                                this.ContinueOnlinePlay();
                            }
                        }
                    }
                    // Account sub-states refresh the profile display; a register without error
                    // also opens the Facebook connect prompt.
                    var logout = this.IsAccountNode(node);
                    if (logout) {
                        this.RefreshProfileInfo();
                        if (!this.HasNodeError(node)) {
                            if (node is StateMenuRegister) {
                                // this is a silent register which also requires the fb connect popup
                                this.CreateState<StateMenuFbConnect>();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reports failure for account sub-states: login and register by HadError, profile delete by
    /// Cancelled. Any other node counts as an error, so callers treat only those three types as
    /// possible successes.
    /// </summary>
    protected virtual bool HasNodeError(ControlNode node) {
        var stateLogin = node as StateMenuLogin;
        if (stateLogin != null) {
            return stateLogin.HadError;
        }
        var signup = node as StateMenuRegister;
        if (signup != null) {
            return signup.HadError;
        } else {
            var logout = node as StateMenuProfileDelete;
            if (logout != null) {
                return logout.Cancelled;
            }
        }
        return true;
    }

    /// <summary>
    /// Signup, register and profile delete count as account nodes; login is not included here even
    /// though HasNodeError handles it.
    /// </summary>
    protected virtual bool IsAccountNode(ControlNode node) {
        return node is StateMenuSignup || node is StateMenuRegister || node is StateMenuProfileDelete;

    }

    /// <summary>
    /// A selected track that still needs activation is not kept as TrackName, so the next visit
    /// falls back through SetTrackToLastActivated. The config is saved, the previous menu bar
    /// restored, and the list marked not ready so the timer stops updating track status.
    /// </summary>
    public override void OnHide() {
        if (this.CurrentTrack != null && this.CurrentTrack.NeedsActivation()) {
            GetState<UserConfigManager>().Config.TrackName = string.Empty;
        }
        GetState<UserConfigManager>().SaveConfig();
        GetState<MenuBarManager>().ShowLast(this);
        this.IsListReady = false;
        base.OnHide();
    }

    /// <summary>
    /// Caches the user config and profile manager and clears the network flag; OnLateEnable relies
    /// on both cached references.
    /// </summary>
    public override void Initialize() {
        base.Initialize();
        this.IsNetworkPending = false;
        this.UserConfig = (XmlGameUserConfig) GetState<UserConfigManager>().Config;
        this.mProfileManager = GetState<ProfileManager>();
    }

	/// <summary>
	/// A profile refresh recomputes every entry's rank data, and a locale change retranslates both
	/// name labels of every entry; both then redraw the current track and profile area before the
	/// base class handles the message.
	/// </summary>
	public override void HandleMessage(object args, ref bool handled)
	{
        if (args is global::ProfileManager.ProfileRefreshArgs) {
            foreach (var tr in from sstm in this.TrackPages from track in sstm.Tracks select track) {
                this.UpdateCompetitionState(tr);
            }
            this.RefreshTrackInfo();
            this.RefreshProfileInfo();
        }
        if (args is CultureProvider.LocaleTag) {
            foreach (var tr in from sstm in this.TrackPages from track in sstm.Tracks select track) {
                tr.LabelNameLocked.SetCaption(StringTable.Translate(tr.Name));
				tr.LabelName.SetCaption(StringTable.Translate(tr.Name));
            }
            this.RefreshTrackInfo();
            this.RefreshProfileInfo();
        }
        base.HandleMessage(args, ref handled);
    }

    /// <summary>
    /// Builds the screen each time it is enabled. mIsMiniMode and mEdition must be set before
    /// LoadGui because GetStateTags reads both to choose layout tags, and the track pages can only
    /// be cloned once the GUI exists.
    /// </summary>
    protected override void OnLateEnable() {
        base.OnLateEnable();

        State.TrackEvent("trackselection", null);

        this.GameMode = this.UserConfig.GameMode;
        this.mIsMiniMode = this.GameMode != GameMode.DEFAULT || this.UserConfig.TrackTypeIsParallel;
        this.mEdition = (XmlGameEdition) GetState<GameArgumentsBase>().Edition;
        GetState<ModeGameMenu>().EnabledCameraAds = false;

        this.Initialize((GuiLayout) GuiReader.LoadGui(this, "StateMenuTrackSelection", this.GetStateTags()));
        this.SetupMenuBar();
        this.InitializeTrackCanvases();

        this.mMenuBarManager = GetState<MenuBarManager>();
        this.mMenuBarManager.Register(this);

        // Records the modal state and resets the ready flags; the info areas stay hidden until
        // RefreshTrackInfo decides which ones apply to the selected track.
        this.mIsDisabledByModalState = this.IsDisabledByModalState;
        this.mIsInitialized = false;
        this.IsListReady = false;
        this.CanvasDataDefault.Visible = false;
        this.CanvasDataMiniMode.Visible = false;
        this.TextTournamentInfo.Visible = false;
        this.TextPremium.Visible = false;
        this.TextUnlock.Visible = false;

        this.MenuRouter = this.CreateToggleUserMenu(
            this.ButtonToggleUserMenu, this.CanvasSubUserMenu, this.ImageUserUp, (Action) null, (Action<float>) null);

        // Horizontal swipe over the track pages with middle snapping; page index changes go to
        // OnPageChanged.
        this.mSwipeInput = new global::Networking.SwipeAnimator(this.CanvasTrackSwipe, global::Networking.SwipeAnimatorBase.SwipeAxis.Horizontal, global::Networking.SwipeAnimator.SnapAlignment.Middle);
        this.mSwipeInput.IndexChanged = this.OnPageChanged;

        // The avatar button is hidden when the edition has no dress customization, although its
        // click handler is still assigned below.
        if (!this.mEdition.DressCustomization) {
            this.ButtonAvatar.Visible = false;
        }

        this.ButtonTraining.OnClick = this.HandleButtonClicked_Training;
        this.ButtonQualification.OnClick = this.HandleButtonClicked_Qualification;
        this.ButtonTournament.OnClick = this.HandleButtonClicked_Tournament;
        if (this.ButtonWeather != null) {
            this.ButtonWeather.OnClick = this.HandleButtonClicked_Weather;
        }
        this.button = null;

        this.ButtonBack.OnClick = this.HandleButtonClicked_Back;
        this.ButtonSettings.OnClick = this.HandleButtonClicked_Settings;
        this.ButtonCredits.OnClick = this.HandleButtonClicked_Credits;
        this.ButtonLogin.OnClick = this.HandleUserMenuClicked_UserEntrySelected;
        this.ButtonEdit.OnClick = this.HandleUserMenuClicked_EditUser;
        this.ButtonLogout.OnClick = this.HandleUserMenuClicked_Logout;
        this.ButtonAvatar.OnClick = this.HandleUserMenuClicked_Avatar;

        if (this.ButtonFbConnect != null && this.ButtonFbInvite != null) {
            this.ButtonFbConnect.OnClick = this.HandleUserMenuClicked_ConnectFacebook;
            this.ButtonFbInvite.OnClick = this.HandleUserMenuClicked_ConnectInvite;
        }

        this.ButtonAchievements.OnClick = this.HandleUserMenuClicked_Achievements;

        this.RefreshProfileInfo();

        // weather
        switch (this.UserConfig.Weather) {
            // Maps the stored weather to an index into WeatherCycle; any value other than SNOW or
            // ICE, including unknown ints, is written back as SUN with index 0.
            case (int)Weather.SNOW:
                this.WeatherIndex = 1;
                break;
            case (int)Weather.ICE:
                this.WeatherIndex = 2;
                break;
            default:
                this.UserConfig.Weather = (int)Weather.SUN;
                this.WeatherIndex = 0;
                break;
        }
        this.ApplyWeatherImage();

        // Only missing data is fetched. Rank and event requests share one transfer and are both
        // skipped for the default profile; when anything was queued, the transfer runs silently
        // with the race calendar text.
        var hasNoEventInformation = GetState<GameDataManager>().TournamentData == null;
        var hasNoCompetitionTimesInformation = GetState<GameDataManager>().CompetitionRanks == null;

        // download data from the server if it's a fresh session
        if (hasNoCompetitionTimesInformation) {
            if (this.mProfileManager.CurrentProfile.IsDefaultProfile==false) {
                GetState<StateNetworkTransfer>().AddCommand(new global::Achievements2.GetRankInfoCommand(this));
                this.IsNetworkPending = true;
            }
        }

        if (hasNoEventInformation) {
            if (this.mProfileManager.CurrentProfile.IsDefaultProfile==false) {//only do this for non demos
                GetState<StateNetworkTransfer>().AddCommand(new global::GameServerCalls.StartVideoModeRequest(this));
                this.IsNetworkPending = true;
            }
        }

        if (this.IsNetworkPending) {
            GetState<StateNetworkTransfer>().SilentError = true;
            GetState<StateNetworkTransfer>().CustomSendingText = StringTable.Translate("StateMenuTrackSelection.MessageRaceCalendar");
            this.CreateState<StateNetworkTransfer>();
        }
    }

    /// <summary>
    /// Moves Training to Tournament's vertical position and hides Tournament, so in mini mode or on
    /// extra tracks Training takes that slot.
    /// </summary>
    protected void SyncTrainingButtons() {
        this.ButtonTraining.SetTop(this.ButtonTournament.GetTop());
        this.ButtonTournament.Visible = false;
        this.ButtonTraining.RefreshLayout();
    }

    public override void UpdateOrdered() {
        base.UpdateOrdered();

        // Swipe input is processed only while the content is visible and no modal state covers the
        // menu.
        if (this.mSwipeInput != null && this.CanvasContent != null && this.CanvasContent.Visible && !this.IsDisabledByModalState) {
            this.mSwipeInput.Update();
        }

        // Counts down by frame time; every DOTS_BLINK_INTERVALL seconds the current track is
        // rechecked so time-based unlocks and tournament phases appear without input.
        this.mTimeCounter -= Time.deltaTime;
        if (this.mTimeCounter < 0f) {
            this.mTimeCounter = DOTS_BLINK_INTERVALL;
            this.UpdateTrackStatus(this.CurrentTrack);
        }

        // When the modal state flips while no sub-state is requested, shows or hides the menu bar;
        // storing the new value first makes this fire once per change.
        if (this.RootControl != null && this.AskedForState == null &&
            (this.mIsDisabledByModalState != this.IsDisabledByModalState)) {
            var enabled = !this.IsDisabledByModalState;
            this.mIsDisabledByModalState = this.IsDisabledByModalState;
            this.mMenuBarManager.ShowBar(this, enabled);
        }
    }

    #endregion
    #region methods
    /// <summary>
    /// Receives the swipe animator's new and old page index; empty here so subclasses can react.
    /// </summary>
    protected virtual void OnPageChanged(int index, int oldIndex) {}

    /// <summary>
    /// Hides the content before switching. Credits saves the profile and then changes state, while
    /// settings, avatar and achievements load their state over this one; avatar and achievements
    /// also show the back button.
    /// </summary>
    protected virtual void OnMenuButton(Button btn) {
        this.CanvasContent.Visible = false;
        if (btn == this.ButtonCredits) {
            this.SaveProfileThen((Action) this.OnStateChangeCredits, true);
        } else if (btn == this.ButtonSettings) {
            this.LoadState(GetState<StateGameOptions>());
        } else if (btn == this.ButtonAvatar) {
            this.ButtonBack.Visible = true;
            this.LoadState(GetState<StateGameAvatar>());
        } else if (btn == this.ButtonAchievements) {
            this.ButtonBack.Visible = true;
            this.LoadState(GetState<StateGameAchievements>());
        }
    }

    /// <summary>
    /// Two layout tags, Facebook or not and mini mode or default, select the GUI variant loaded in
    /// OnLateEnable.
    /// </summary>
    protected virtual List<String> GetStateTags() {
        var modi = this.mEdition.IsFacebookEnabled() ? "facebook" : "non-facebook";
        var miniMode = this.mIsMiniMode ? "minimode" : "default";
        return new List<string>() {modi, miniMode};
    }

    /// <summary>
    /// Rebuilds each entry's state. It finds the qualifier activator (IsQualifier true) and the
    /// tournament activator (false) for the current game mode, clears qualification and rank so
    /// UpdateCompetitionState starts fresh, and then chooses the locked or unlocked look.
    /// </summary>
    protected virtual void RefreshTracks() {
        if (!this.mIsInitialized) {
            return;
        }
        this.IsListReady = true;
        foreach (var entry in from trackSwipes in this.TrackPages from track in trackSwipes.Tracks select track) {

            entry.QualifierEntry = this.TryFindCurrentQualificationEntry(this.GameMode, entry.TrackId, true);
            entry.TournamentEntry = this.TryFindCurrentQualificationEntry(this.GameMode, entry.TrackId, false);

            entry.IsQualified = false;
            entry.CompetitionRankEntry = null;

            this.UpdateCompetitionState(entry);

            // With UnlockAllTracks every track is shown unlocked. Otherwise an enabled qualifier
            // or tournament entry unlocks only playable tracks, and all remaining cases go through
            // ApplyTrackState, which also honours the stored LockState.
            if (Global.IsRuntimeFlagEnabled(global::AppConfig.FeatureFlags.UnlockAllTracks)) {
                this.ShowUnlockedTrack(entry);
            }
            else if (entry.QualifierEntry != null && entry.QualifierEntry.IsEnabled ||
                entry.TournamentEntry != null && entry.TournamentEntry.IsEnabled) {
                if (entry.IsPlayable()) {
                    this.ShowUnlockedTrack(entry);
                } else {
                    this.ApplyTrackState(entry);
                }
            }
            else {
                this.ApplyTrackState(entry);
            }

            this.UpdateTrackStatus(entry);
        }
        // UpdateTracks may move to a newly activated track; SetTrackToLastActivated then makes
        // sure CurrentTrack matches TrackName.
        this.UpdateTracks();
        this.SetTrackToLastActivated();
    }

    /// <summary>
    /// Only for the DEFAULT group and only once a last activated track was stored. When the newest
    /// activated track differs from both the stored one and TrackName, it becomes the selection and
    /// a new-track message is shown; the button is cleared so closing that message starts no race.
    /// </summary>
    private void UpdateTracks() {
        if (this.UserConfig.TrackGroup != TrackGroup.DEFAULT) {
            return;
        }
        if (!string.IsNullOrEmpty(this.UserConfig.LastActivatedTrack)) {
            var trackName = this.FindLastActivatedTrack();
            if (!trackName.Equals(this.UserConfig.LastActivatedTrack) && !trackName.Equals(this.UserConfig.TrackName)) {
                this.UserConfig.LastActivatedTrack = trackName;
                this.UserConfig.TrackName = trackName;
                this.MoveToTrack(trackName);
                this.button = null;
                var message = StringTable.Translate("StateMessage.NewTrackMessage");
                message = message.Replace("%track%", StringTable.Translate(trackName));
                this.CreateState<StateMessage>().Text.SetCaption(message);
            }
        }
    }

    /// <summary>
    /// Moves to the entry named by TrackName. When the loop reaches the last entry without a match,
    /// TrackName falls back to the last activated track, or to the first entry if none exists, and
    /// LastActivatedTrack is updated only in the first case. An empty track list does nothing.
    /// </summary>
    private void SetTrackToLastActivated() {
		var sc = (from tms in this.TrackPages from track in tms.Tracks select track).ToList();
        for (var i = 0; i < sc.Count; i++) {
            if (i == sc.Count - 1 && this.UserConfig.TrackName != sc[i].Name) {
                this.UserConfig.TrackName = this.FindLastActivatedTrack();
                if (string.IsNullOrEmpty(this.UserConfig.TrackName)) {
                    this.UserConfig.TrackName = sc.First().Name;
                } else {
                    this.UserConfig.LastActivatedTrack = this.UserConfig.TrackName;
                }
                this.MoveToTrack(sc.FirstOrDefault(t => t.Name.Equals(this.UserConfig.TrackName)));
                break;
            }
            if (this.UserConfig.TrackName == sc[i].Name) {
                this.MoveToTrack(sc[i]);
                break;
            }
        }
    }

    /// <summary>
    /// File extension of the track map textures loaded in InitializeTrackCanvases; subclasses can
    /// override it.
    /// </summary>
    protected virtual string GetMapExtension() {
        return ".jpg";
    }

    /// <summary>
    /// Scans the activators backwards, keeping only race-calendar tracks of the current group whose
    /// RaceClass equals the current game mode.
    /// </summary>
    protected string FindLastActivatedTrack() {
        var activators = this.GetTrackActivators();
        var edition = (XmlGameEdition) GetState<GameArgumentsBase>().Edition;
        var tracks = edition.GetTracksByGroup(this.UserConfig.TrackGroup);
        var lastIndex = -1;
        for (var i = activators.Length - 1; i >= 0; i--) {
            var activator = activators[i];
            var isCalendarTrack = tracks.Any(t => t.Id == activator.TrackId && t.Setting.IsRaceCalendarTrack());
            if (!isCalendarTrack || activator.RaceClass != (int) this.GameMode) {
                continue;
            }
            // An activator counts when it is enabled or its local start date has passed; among
            // those the latest start date wins, and because the scan runs backwards a tie keeps
            // the higher index.
            if (activator.IsEnabled || DateTime.Now > activator.LocalStartDate) {
                if (lastIndex < 0 || activator.LocalStartDate > activators[lastIndex].LocalStartDate) {
                    lastIndex = i;
                }
            }
        }
        // Returns an empty string when no activator qualifies, which callers treat as no activated
        // track.
        var trackName = string.Empty;
        if (lastIndex >= 0) {
            trackName = GetState<GameArgumentsBase>().FindTrackNameById(activators[lastIndex].TrackId);
        }
        Global.LogCategoryMessage(LogCat.GAMEPLAY, "last activated track: " + trackName);
        return trackName;
    }

    /// <summary>
    /// First entry in page order whose tournament entry starts after now. It returns null when the
    /// pages were never built or no such entry exists; page order follows the edition's track list,
    /// not the dates.
    /// </summary>
    public StateGameMenuTrackSelection.TrackEntry FindUpcomingTrack() {
        var cutoff = DateTime.Now;
        return this.TrackPages != null ? (from swipe in TrackPages from track in swipe.Tracks where track.TournamentEntry != null && cutoff < track.TournamentEntry.LocalStartDate select track).FirstOrDefault() : null;
    }

    /// <summary>
    /// Called once for each entry as InitializeTrackCanvases creates it, not on clicks; empty here.
    /// </summary>
    protected virtual void OnTrackSelected(StateGameMenuTrackSelection.TrackEntry track) {
        
    }

    /// <summary>
    /// The DEFAULT and CHAMPIONSHIP groups return to the main menu, and every other group returns
    /// to mode selection; the profile is saved first in both cases.
    /// </summary>
    protected virtual void GoBack() {
        if (this.UserConfig.TrackGroup == TrackGroup.DEFAULT || this.UserConfig.TrackGroup == TrackGroup.CHAMPIONSHIP) {
            this.SaveProfileThen((Action) this.OnStateChangeMenu, true);
        }
        else {
            this.SaveProfileThen((Action) this.OnStateChangeModeSelection, true);
        }
    }

    /// <summary>
    /// Activatable means playable or already marked Unlocked in LockState, so a track unlocked
    /// earlier by date stays unlocked across refreshes.
    /// </summary>
    protected void ApplyTrackState(StateGameMenuTrackSelection.TrackEntry track) {
        if (track.IsActivatable()) {
            this.ShowUnlockedTrack(track);
            return;
        }

        this.ShowLockedTrack(track);
    }

    /// <summary>
    /// Shows the qualifier start date as the unlock date, replaced by the BonusTrack text for extra
    /// tracks; race-calendar tracks get the locked overlay and all others the premium overlay.
    /// </summary>
    protected void ShowLockedTrack(StateGameMenuTrackSelection.TrackEntry track) {
        if (track.QualifierEntry != null) {
            var startDate = track.QualifierEntry.LocalStartDate;
            track.LabelActivationDate.SetCaption(this.TranslateDateTime(startDate));
        }
        if (track.Setting.IsExtraTrack()) {
            track.LabelActivationDate.SetCaption(StringTable.Translate("BonusTrack"));
        }

        track.ImageLocked.Visible = true;
        track.ImageLocked.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/" + (track.Setting.IsRaceCalendarTrack() ? "MapLocked.png" : "MapPremium.png")) as Texture2D);
        track.LabelNameLocked.Visible = true;
		track.LabelName.Visible = false;
    }

    /// <summary>
    /// Hides the lock overlay, locked name and activation date and shows the normal name;
    /// UpdateTrackStatus and RefreshTrackInfo read ImageLocked.Visible as the lock state.
    /// </summary>
    protected virtual void ShowUnlockedTrack(StateGameMenuTrackSelection.TrackEntry track) {
        track.ImageLocked.Visible = false;
        track.LabelNameLocked.Visible = false;
		track.LabelName.Visible = true;

        track.LabelActivationDate.Visible = false;
    }

    /// <summary>
    /// update UI after all qualification / competition data gets assigned in track activation
    /// </summary>
    protected virtual void RefreshTrackInfo() {
        // Also writes the selected name back to TrackName, so every refresh persists the current
        // selection.
        if (this.CurrentTrack == null) {
            return;
        }

        string mapName = this.CurrentTrack.Name;

        this.UserConfig.TrackName = mapName;


        // Starts from the placeholder and shows the tournament entry's qualification threshold
        // when one exists.
        this.LabelQualificationTimeValue.SetCaption("--:--.---");

        var ce = this.CurrentTrack.TournamentEntry;
        if (ce != null) {
            var threshold = ce.QualificationThreshold;
            this.LabelQualificationTimeValue.SetCaption(ModeGameRace.FormatTime(threshold));

            var startDate = ce.LocalStartDate;
            var endDate = ce.LocalEndDate;

            // UpdateTrackStatus sets one of three phases, each with its own canvas. The canvas
            // variable starts at the not-started one and is switched to the visible one, and the
            // labels below are looked up inside it.
            this.CanvasTournamentNotStarted.Visible = this.CurrentTrack.TournamentStatusValue == global::GameServerCalls.StartTournamentModeRequest.TournamentState.NOTSTARTED;
            this.CanvasTournamentRunning.Visible = this.CurrentTrack.TournamentStatusValue == global::GameServerCalls.StartTournamentModeRequest.TournamentState.ISRUNNING;
            this.CanvasTournamentClosed.Visible = this.CurrentTrack.TournamentStatusValue == global::GameServerCalls.StartTournamentModeRequest.TournamentState.ISOVER;

            Canvas canvas = this.CanvasTournamentNotStarted;
            if (this.CanvasTournamentNotStarted.Visible) {
                // Before the start, a locked track shows no text and an unlocked one shows whether
                // the player qualified.
                if(this.CurrentTrack.ImageLocked.Visible) {
                    this.TextTournamentInfo.SetCaption(string.Empty);
				}
				else if(this.CurrentTrack.IsQualified) {
					this.TextTournamentInfo.SetCaption(StringTable.Translate(((Control) this.TextTournamentInfo).GetQualifiedId() + ".Qualified"));
				}
				else {
					this.TextTournamentInfo.SetCaption(StringTable.Translate(((Control) this.TextTournamentInfo).GetQualifiedId() + ".NotQualified"));
				}

            } else if (this.CanvasTournamentRunning.Visible) {
                canvas = this.CanvasTournamentRunning;

                var qualInfo = string.Empty;
                if (!this.CurrentTrack.IsQualified) {
                    qualInfo = StringTable.Translate(((Control) this.TextTournamentInfo).GetQualifiedId() + ".NotQualified");
                }

                this.TextTournamentInfo.SetCaption(qualInfo);
            } else if (this.CanvasTournamentClosed.Visible) {
                canvas = this.CanvasTournamentClosed;
                this.TextTournamentInfo.SetCaption(StringTable.Translate(((Control) this.TextTournamentInfo).GetQualifiedId() + ".Over"));
            }

            // The date, time and weather labels exist only in some phase canvases, so each lookup
            // is checked for null.
            var label = canvas.GetControlById<Label>("LabelTournamentStartValue");
            if (label != null) {
                label.SetCaption(this.TranslateDateTime(startDate));
            }
            label = canvas.GetControlById<Label>("LabelTournamentEndValue");
            if (label != null) {
                label.SetCaption(this.TranslateDateTime(endDate));
            }

            var time = canvas.GetControlById<Label>("LabelTimeValue");
            if(time != null) {
                var tme = this.CurrentTrack.CompetitionRankEntry;
                // The rank's Level is a time in ms and Score its position: Level 83456 gives
                // 83.456 s, 1 minute and 23.456 s left over, shown as "1:23.456 (Score.)". Zero or
                // missing values show the placeholder.
                if(tme != null && tme.Level > 0 && tme.Score > 0) {
                    var t = tme.Level;
                    var fTimeInSec = t / 1000.0f;
                    var timeMinutes = (int)(fTimeInSec / 60f);
                    fTimeInSec = fTimeInSec - timeMinutes * 60;
                    var sTimeString = timeMinutes + ":" + (fTimeInSec).ToString("00.000");
                    var rankString = "(" + tme.Score + ".)";
                    time.SetCaption(sTimeString + " "+ rankString );
                } else {
                    time.SetCaption("--:--.---");
                }
            }
            // The entry's WeatherId is cast to Weather; SNOW and ICE get their own label and any
            // other value shows sun.
            var w = canvas.GetControlById<Label>("LabelTournamentWeatherValue");
            if (w != null) {
                var weat = (Weather)ce.WeatherId;
                var ws = "LabelSun";
                if (weat == Weather.SNOW) {
                    ws = "LabelSnow";
                } else if (weat == Weather.ICE) {
                    ws = "LabelIce";
                }
                w.SetCaption(StringTable.Translate(ws));
            }
        } else {
            this.CanvasTournamentNotStarted.Visible = this.CanvasTournamentRunning.Visible = this.CanvasTournamentClosed.Visible = false;
        }

        var stakesCredentialsSufficient = false;
        var accessToTournament = false;
        var accessToQualification = false;
        // A locked track disables all three race buttons.
        if (this.CurrentTrack.IsLocked()) {
            Global.LogCategoryMessage(LogCat.TRACK_ACTIVATION, "current track " + this.CurrentTrack.Name +
                      " locked because Qualifierstate says it's locked");
            this.ButtonTournament.SetEnabled(false);
			this.ButtonQualification.SetEnabled(false);
            this.ButtonTraining.SetEnabled(false);
        }
		else {
			this.ButtonQualification.SetEnabled(this.CurrentTrack.QualifierEntry != null);

            this.ButtonTraining.SetEnabled(true);

			if(this.CurrentTrack.QualifierEntry == null)
			{
				Global.LogCategoryMessage(LogCat.TRACK_ACTIVATION, "current track " + this.CurrentTrack.Name + " QualifierEntry is null");
			}

            // Tournament is enabled only when the status equals the enum's zero value and three
            // conditions hold: now lies between start and end, the rank entry is promoted, and the
            // tournament entry's TrackId is this track.
            this.ButtonTournament.SetEnabled(false);
            if (this.CurrentTrack.TournamentEntry != null &&
                this.CurrentTrack.TournamentStatusValue == 0) {
                stakesCredentialsSufficient = DateTime.Now > this.CurrentTrack.TournamentEntry.LocalStartDate && DateTime.Now < this.CurrentTrack.TournamentEntry.LocalEndDate;
                accessToTournament = (this.CurrentTrack.CompetitionRankEntry != null) && this.CurrentTrack.CompetitionRankEntry.IsPromoted;
                accessToQualification = (this.CurrentTrack.TrackId == this.CurrentTrack.TournamentEntry.TrackId);

                if( (stakesCredentialsSufficient == true) && (accessToTournament == true) && (accessToQualification == true) )
                {
                    this.ButtonTournament.SetEnabled(true);
                }
            }
        }


        // The special texture marks Tournament when it is enabled or the event is inside its time
        // window, even if the button itself is disabled.
        this.ButtonTournament.SetTextures((((Control) this.ButtonTournament).IsEnabledInTree() ||
                                            (stakesCredentialsSufficient == true)) ? "Button3Special" : "Button3", "png");
        // Locked here means a paid track whose lock overlay is visible. Such tracks hide Training
        // and Qualification, and Tournament is also hidden in mini mode and on extra tracks.
        var lockState = this.CurrentTrack.ImageLocked.Visible ? TrackLockState.Locked : TrackLockState.Unlocked;
        var isDefault = this.CurrentTrack.IsPlayable();
        var isPaid = this.CurrentTrack.IsPaid();
        var locked = isPaid && lockState == TrackLockState.Locked;
        var isExtra = this.CurrentTrack.Setting.IsExtraTrack();
        var raceCalendarTrack = this.CurrentTrack.Setting.IsRaceCalendarTrack();

        this.ButtonTraining.Visible = this.ButtonQualification.Visible = !locked;
        this.ButtonTournament.Visible = !locked && !(this.mIsMiniMode || this.CurrentTrack.Setting.IsExtraTrack());
        if (this.mIsMiniMode || this.CurrentTrack.Setting.IsExtraTrack()) {
            this.SyncTrainingButtons();
        }
        // Fills the unlock text's placeholders %date% and %track% from the qualifier start date
        // and the translated track name.
        if (this.CurrentTrack.QualifierEntry != null) {
            var startDate = this.CurrentTrack.QualifierEntry.LocalStartDate;
            var unlockDate = this.TranslateDateTime(startDate);
            var text = StringTable.Translate(((Control) this.TextUnlock).GetQualifiedId());
            text = text.Replace("%date%", unlockDate);
            text = text.Replace("%track%", StringTable.Translate(this.CurrentTrack.Name));
            this.TextUnlock.SetCaption(text);
        }
        // The premium text is optional: an empty fallback leaves the caption unchanged.
        var premium = StringTable.TranslateWithFallback(((Control) this.TextPremium).GetQualifiedId(), string.Empty);
        if (!string.IsNullOrEmpty(premium)) {
            premium = premium.Replace("%track%", StringTable.Translate(this.CurrentTrack.Name));
            this.TextPremium.SetCaption(premium);
        }
		// Premium text needs a paid, non-playable premium track. The unlock text appears only when
		// the premium text is hidden on a locked race-calendar track, and tournament info only on
		// race-calendar tracks outside mini mode while the unlock text is hidden.
		this.TextPremium.Visible = isPaid && !isDefault && this.CurrentTrack.Setting.IsPremium();
		this.TextUnlock.Visible = !this.TextPremium.Visible && raceCalendarTrack && this.CurrentTrack.IsLocked();
		this.TextTournamentInfo.Visible = raceCalendarTrack && !this.mIsMiniMode && !this.TextUnlock.Visible;//dont print if unlock date is shown
        this.LabelBonusTrack.Visible = this.CurrentTrack.Setting.IsExtraTrack() && isDefault;

        // A parallel track overrides the game mode name in the mode label's string key.
        var mode = this.UserConfig.GameMode.ToString();
        if (this.CurrentTrack.IsParallel()) {
            mode = "PARALLEL";
        }
        this.TextMode.SetCaption(StringTable.Translate("StateMenuModeSelection." + mode));

        // disciplin bar
        this.UpdateModeTexture();

        // right data bar
        this.CanvasDataDefault.Visible = raceCalendarTrack && !this.mIsMiniMode;
        // Extra tracks and mini mode use the compact data panel, where Qualification is captioned
        // as online play.
        this.CanvasDataMiniMode.Visible = this.mIsMiniMode || isExtra;

        if (isExtra || this.mIsMiniMode) {
            this.ButtonQualification.SetCaption(StringTable.Translate("Online"));
        } else {
            this.ButtonQualification.SetCaption(StringTable.Translate("Qualification"));
        }

        // Without an EditionRankingUrl translation the ranking button is disabled. Otherwise
        // %nick% is the nickname (empty for the default profile), %id% the running tournament's id
        // or else the qualifier's id, and %lang% the configured language.
        var url = StringTable.TranslateWithFallback("EditionRankingUrl", string.Empty);
        if (string.IsNullOrEmpty(url)) {
            this.ButtonRanking.SetEnabled(false);
        } else {
            var nickName = string.Empty;
            var trackSetId = string.Empty;

            var profile = this.mProfileManager.CurrentProfile;
            if (!profile.IsDefaultProfile) {
                nickName = profile.Player.Nickname;
            }

            if (this.CanvasTournamentRunning.Visible && ce != null) {
                trackSetId = ce.Id.ToString();
            } else if (this.CurrentTrack.QualifierEntry != null) {
                trackSetId = this.CurrentTrack.QualifierEntry.Id.ToString();
            }
            url = url.Replace("%nick%", nickName);
            url = url.Replace("%id%", trackSetId);
            url = url.Replace("%lang%", this.UserConfig.Language);
            this.ButtonRanking.SetEnabled(true);
            // The handler captures this refresh's finished url and is replaced on every refresh,
            // so it always opens the URL for the current track.
            this.ButtonRanking.OnClick = btn => {
                this.CreateState<WebViewPluginManager>().SendCommand("Open", new string[] { url });
            };

        }
   }

    /// <summary>
    /// Derives the track's tournament phase and lock state from the clock. It does nothing for null
    /// or before RefreshTracks has run, since IsListReady is set there.
    /// </summary>
    protected virtual void UpdateTrackStatus(TrackEntry track) {
        if (track == null || !this.IsListReady) {
            return;
        }
        // ISOVER is the default, so a track without a tournament entry or past its end date counts
        // as over.
        var EventState = global::GameServerCalls.StartTournamentModeRequest.TournamentState.ISOVER;
        var trackState = track.ImageLocked.Visible ? TrackLockState.Locked : TrackLockState.Unlocked;
        if (track.TournamentEntry != null) {
            var startDate = track.TournamentEntry.LocalStartDate;
            var endDate = track.TournamentEntry.LocalEndDate;
            if (DateTime.Now < startDate) {
                EventState = global::GameServerCalls.StartTournamentModeRequest.TournamentState.NOTSTARTED;
            } else if (DateTime.Now >= startDate && DateTime.Now < endDate) {
                EventState = global::GameServerCalls.StartTournamentModeRequest.TournamentState.ISRUNNING;

                // While the event runs, a qualified player sees the remaining time in the
                // tournament info text.
                if (track.IsQualified) {
                    var timeLeft = track.TournamentEntry.LocalEndDate - DateTime.Now;
                    if (timeLeft.TotalSeconds >= 0 && this.TextTournamentInfo != null) {
                        var text = StringTable.Translate(((Control) this.TextTournamentInfo).GetQualifiedId() + ".Running");
                        text = text.Replace("%time%", this.TranslateTimeSpan(timeLeft));
                        this.TextTournamentInfo.SetCaption(text);
                    }
                }
            }
        }

        // A race-calendar track with a qualifier entry becomes available once its local start date
        // passes while it is still shown locked; available tracks are switched to the unlocked
        // look.
        var available = track.IsPlayable();
		if (track.Setting.IsRaceCalendarTrack() && track.QualifierEntry != null) {
			var unlockDate = track.QualifierEntry.LocalStartDate;
			var dateCondition = trackState == TrackLockState.Locked && DateTime.Now > unlockDate;
			available |= dateCondition;
		}

        if (available) {
            trackState = TrackLockState.Unlocked;
            this.ShowUnlockedTrack(track);
        }

        // Only a change of phase or lock state against the stored values triggers
        // RefreshTrackInfo, so the once-per-second call does not rebuild the info each time;
        // RefreshTrackInfo redraws CurrentTrack, whichever entry changed.
        var somethingChanged = false;
        somethingChanged |= (EventState != track.TournamentStatusValue);
        somethingChanged |= (trackState != track.LockState);
        track.LockState = trackState;
        track.TournamentStatusValue = EventState;

        if (somethingChanged) {
            this.RefreshTrackInfo();
        }
    }

    /// <summary>
    /// Logged in means not the default profile. The default profile's nickname is used as a
    /// translation key with itself as fallback, and the connect and invite buttons swap depending
    /// on whether a SocialId exists.
    /// </summary>
    protected virtual void RefreshProfileInfo() {
        var profile = this.mProfileManager.CurrentProfile;
        var loggedIn = !profile.IsDefaultProfile;
        this.CanvasLoggedIn.Visible = loggedIn;
        this.CanvasLoggedOut.Visible = !loggedIn;
        this.LabelUsername.SetCaption(loggedIn ? profile.Player.Nickname : StringTable.TranslateWithFallback(profile.Player.Nickname, profile.Player.Nickname));

        if (this.ButtonFbConnect != null && this.ButtonFbInvite != null) {
            this.ButtonFbConnect.Visible = string.IsNullOrEmpty(profile.Player.SocialId);
            this.ButtonFbInvite.Visible = !this.ButtonFbConnect.Visible;
        }
    }

    /// <summary>
    /// Sets the texture for the current WeatherCycle entry; a value outside the three cases leaves
    /// the image unchanged.
    /// </summary>
    protected void ApplyWeatherImage() {
		if (this.ImageWeather == null) {
			return;
		}
        switch (this.WeatherCycle[this.WeatherIndex]) {
            case Weather.SUN:
                this.ImageWeather.SetTexture(
                    AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/WeatherSun.png") as Texture2D);
                break;
            case Weather.ICE:
                this.ImageWeather.SetTexture(
                    AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/WeatherIce.png") as Texture2D);
                break;
            case Weather.SNOW:
                this.ImageWeather.SetTexture(
                    AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/WeatherSnow.png") as Texture2D);
                break;
        }
    }

    /// <summary>
    /// Stores the pressed button for the rest of the flow. Training skips the online login and only
    /// activates the track if needed before loading; Qualification and Tournament first open the
    /// online state, whose completion continues in OnTransferCompleted.
    /// </summary>
    private void ContinueOnlineButtonClickedAfterActivationCheck(Button btn) {
        this.button = btn;

        if (ReferenceEquals(this.button, this.ButtonTraining)) {
            if (this.CurrentTrack.NeedsActivation()) {
                GetState<StateGameMenuActivateSingleTrack>().Track = this.CurrentTrack.Name;
                this.CreateState<StateGameMenuActivateSingleTrack>();
            } else {
                this.HandleLoadingRace();
            }
        } else {
            this.CreateState<StateMenuOnline>();
        }
    }

    /// <summary>
    /// A radio click selects this entry and redraws the info panel, which also stores the name as
    /// TrackName.
    /// </summary>
    private void HandleSelectionOfTrack(TrackEntry track) {
        this.CurrentTrack = track;

        this.RefreshTrackInfo();
    }

    /// <summary>
    /// Advances and wraps the index: from index 2 (ICE) it goes to 3, which wraps to 0 (SUN). The
    /// new value is written to the config immediately.
    /// </summary>
    private void ButtonClickedCycleWeather() {
        var config = GetState<UserConfigManager>().Config;
        this.WeatherIndex++;
        if (this.WeatherIndex >= this.WeatherCycle.Length) {
            this.WeatherIndex = 0;
        }
        config.Weather = (int)this.WeatherCycle[this.WeatherIndex];
        this.ApplyWeatherImage();
    }

    /// <summary>
    /// The version check's result returns through OnTransferCompleted, where a passing check leads
    /// to activation or the online request.
    /// </summary>
    private void OnCheckOnlineStatus() {
        this.CreateState<StateCheckVersion>();
    }

    /// <summary>
    /// Formats with the standard "g" pattern (short date plus short time) in the culture built from
    /// the edition culture and the configured language.
    /// </summary>
    private string TranslateDateTime(DateTime date) {
        var lang = GetState<UserConfigManager>().Config.Language;
        var edition = GetState<GameArgumentsBase>().Edition.Culture;
        var provider = CultureProvider.GetCulture(edition, lang);

        return date.ToString("g", provider);
    }

    /// <summary>
    /// Qualification sends a qualifying request and Tournament a tournament request for the current
    /// track id and game mode; each result is handled in OnTransferCompleted, and any other button
    /// loads the race directly.
    /// </summary>
    private void ContinueOnlinePlay() {
        if (ReferenceEquals(this.button, this.ButtonQualification)) {
            GetState<StateNetworkTransfer>().AddCommand(new global::GameServerCalls.StartQualifyingModeRequest(null));
            this.CreateState<StateNetworkTransfer>();
        }
        else if (ReferenceEquals(this.button, this.ButtonTournament)) {
            var track = GetState<GameArgumentsBase>().FindTrackIdByName(this.CurrentTrack.Name);
            var gamemode = GetState<UserConfigManager>().Config.GameMode;
            GetState<StateNetworkTransfer>().AddCommand(new global::GameServerCalls.StartTournamentModeRequest((State) null, track, gamemode));
            this.CreateState<StateNetworkTransfer>();
        }
        else {
            this.HandleLoadingRace();
        }
    }

    /// <summary>
    /// Returns the first activator matching game mode, track id and the qualifier flag, or null
    /// when there is none.
    /// </summary>
    private XmlTrackActivatorEntry TryFindCurrentQualificationEntry(GameMode mode, int track, bool isQualifier) {
        return
            this.GetTrackActivators().FirstOrDefault(
                t => t.RaceClass == (int)mode && t.TrackId == track && t.IsQualifier == isQualifier);
    }


	/// <summary>
	/// Does nothing without a pending button. It sets the race type from the button; Tournament
	/// also takes the weather and track from the stored tournament's Players and Mode fields and
	/// then clears it. This state becomes the loading fallback before the settings check starts the
	/// race, and the choice is logged.
	/// </summary>
	private void HandleLoadingRace()
    {
        if (this.button == null) {
            return;
        }
        var config = GetState<UserConfigManager>().Config;
        if (ReferenceEquals(this.button, this.ButtonTraining)) {
            config.RaceType = (int)RaceType.TRAINING;
        } else if (ReferenceEquals(this.button, this.ButtonQualification)) {
            config.RaceType = (int)RaceType.QUALIFYING;
        } else if (ReferenceEquals(this.button, this.ButtonTournament)) {
            config.RaceType = (int)RaceType.TOURNAMENT;
            config.Weather = this.StateCurrentlySelectedTournament.Players;
            config.TrackName = GetState<GameArgumentsBase>().FindTrackNameById(this.StateCurrentlySelectedTournament.Mode);
            this.StateCurrentlySelectedTournament = null;
        }
        GetState<StateLoading>().FallbackState = this;
        GetState<ModeMenu>().CheckSettingsAndContinue();
        this.LogTrackActivation();
    }

	/// <summary>
	/// Splits the group's tracks over clones of CanvasPage, one track per slot. The page count is
	/// rounded up: 7 tracks at 3 slots per page give 7/3 = 2 plus 1 for the remainder, so 3 pages.
	/// </summary>
	private void InitializeTrackCanvases()
    {
        var ed = (XmlGameEdition) GetState<GameArgumentsBase>().Edition;
        var tracks = ed.GetTracksByGroup(this.UserConfig.TrackGroup);
        
        var current = 0;
        this.mTrackPerCanvasCount = this.CanvasPage.GetAllControlsByType<Canvas>().Where(q => q.GetId().Equals("CanvasTrack")).Count();
        var size = (int) ((float) tracks.Count/(float) this.mTrackPerCanvasCount);
        var overlapped = tracks.Count%this.mTrackPerCanvasCount;
        if (overlapped > 0) {
            size++;
        }

        this.TrackPages = new List<StateGameMenuTrackSelection.TrackPage>();
        // The template itself stays hidden; each page is a deep clone added under the swipe
        // content with id Content plus the page index.
        this.CanvasPage.Visible = false;
        for (var i = 0 ; i < size ; ++i) {
            var canvasHandheld = new StateGameMenuTrackSelection.TrackPage();

            var newCanvas = (Canvas) this.CanvasPage.Clone(true);
            this.CanvasSwipeContent.AddChild(newCanvas);
            newCanvas.Visible = true;
            newCanvas.SetId("Content" + i);
            canvasHandheld.Canvas = newCanvas;

            var possibleTracks = newCanvas.GetAllControlsByType<Canvas>().Where(q => q.GetId().Equals("CanvasTrack")).ToList();
            for (var j = 0; j < possibleTracks.Count; j++) {
                var ctrack = possibleTracks[j];
                // Slots past the last track are hidden and get no entry, so a page's Tracks list
                // can be shorter than its slot count.
                var track = current < tracks.Count ? tracks[current] : null;
                current++;
                if (track == null) {
                    ctrack.Visible = false;
                } else {
                    var trackImage = ctrack.GetControlById<Image>("ImageTrack");
                    if (trackImage != null) {
                        // The map texture uses the track's UnityTrack name when set, otherwise its
                        // Name, plus GetMapExtension.
                        var mapName = string.IsNullOrEmpty(track.UnityTrack) ? track.Name : track.UnityTrack;
                        trackImage.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Map"+mapName+this.GetMapExtension()) as Texture2D);
				
                    }
                    var trackName = StringTable.Translate(track.Name);
                    var label = ctrack.GetControlById<Label>("LabelName");
                    label.Visible = false;
                    var labelLocked = ctrack.GetControlById<Label>("LabelNameLocked");
                    var labelActivation = ctrack.GetControlById<Label>("LabelActivationDate");
                    label.SetCaption(trackName);
                    labelLocked.SetCaption(trackName);
                    labelActivation.SetCaption(string.Empty);
                    var labelProgress = ctrack.GetControlById<Label>("LabelProgress");
                    // we need to make a closure here, because the RadioButton needs to know where it belongs

                    var trackmap = this.CreateTrackEntry();

                    trackmap.Name = track.Name;
                    trackmap.TrackId = track.Id;
                    trackmap.Setting = track.Setting;
                    trackmap.Canvas = ctrack;
                    trackmap.Canvas.Visible = true;
                    trackmap.ImageLocked = ctrack.GetControlById<Image>("ImageLocked");
                    trackmap.LabelActivationDate = labelActivation;
                    trackmap.LabelName = label;
                    trackmap.LabelNameLocked = labelLocked;
                    trackmap.LabelProgress = labelProgress;
                    // Only the first radio button in the slot is used. Its id becomes the track
                    // name and its click selects this entry; trackmap is declared inside the loop,
                    // so each closure refers to its own entry.
                    trackmap.RadioButton = ctrack.GetAllControlsByType<RadioButton>().FirstOrDefault();
                    if (trackmap.RadioButton != null) {
                        ((Control) trackmap.RadioButton).SetId(track.Name);
                        trackmap.RadioButton.OnClick = btn => this.HandleSelectionOfTrack(trackmap);
                    }
                    this.OnTrackSelected(trackmap);

                    canvasHandheld.Tracks.Add(trackmap);
                }
            }

            this.TrackPages.Add(canvasHandheld);
        }
        // The dots strip shows 10% of its texture per page, clamped to 1: 3 pages give width 0.3,
        // and 10 or more pages show it fully.
        var barRect = this.ImageDots.GetTextureCoords();
        barRect.width = Mathf.Clamp01(this.TrackPages.Count * 0.1f);
        this.ImageDots.SetTextureCoords(barRect);
    }
    
    /// <summary>
    /// Factory for entries so subclasses can supply a derived TrackEntry.
    /// </summary>
    protected virtual TrackEntry CreateTrackEntry() {
        return new StateGameMenuTrackSelection.TrackEntry();
    }

    /// <summary>
    /// Selects every entry whose name matches, so with duplicate names the last match stays
    /// current; each selection enables its radio button and redraws the info.
    /// </summary>
    private void MoveToTrack(string track) {
        foreach (var swipe in this.TrackPages) {
            foreach (var trackMap in swipe.Tracks.Where(entry => entry.Name.Equals(track))) {
                this.CurrentTrack = trackMap;
                this.mSwipeInput.GetItemSize(swipe.Canvas);
                if (this.CurrentTrack.RadioButton != null) {
                    this.CurrentTrack.RadioButton.SetEnabled(true);
                }
                this.RefreshTrackInfo();
            }
        }
    }

    /// <summary>
    /// Selects the given entry on whichever page contains it, enables its radio button and redraws
    /// the info; an entry on no page changes nothing after the log line.
    /// </summary>
    private void MoveToTrack(TrackEntry track)
    {
        Global.LogCategoryMessage(LogCat.GAMEPLAY, "move to track: " + track.Name);
        foreach (var swipe in this.TrackPages)
        {
            if (swipe.Tracks.Contains(track))
            {
                this.mSwipeInput.GetItemSize(swipe.Canvas);
                this.CurrentTrack = track;
                if (this.CurrentTrack.RadioButton != null)
                {
                    this.CurrentTrack.RadioButton.SetEnabled(true);
                }
                this.RefreshTrackInfo();
            }
        }
    }

    /// <summary>
    /// Splits whole seconds into hours, minutes and seconds: 3725 s gives 62 min, then 1 h with 2
    /// min and 5 s left, shown as "1:02:05". Hours are not padded or capped.
    /// </summary>
    private String TranslateTimeSpan(TimeSpan ti) {
        // TimeSpan has no localization
        var secs = (int) ti.TotalSeconds;
        var min = secs/60;
        var h = min/60;
        min = min - h*60;
        secs = secs - (h*3600 + min*60);
        return h + ":" + min.ToString("00") + ":" + secs.ToString("00");
    }

    /// <summary>
    /// Sends a loadtrack event with track, weather, mode, race type and tournament id, read from
    /// the config after HandleLoadingRace has filled it.
    /// </summary>
    private void LogTrackActivation() {
        var config = GetState<UserConfigManager>().Config;

        var stateName = "loadtrack";
        var dict = new Dictionary<string, string>();
        dict.Add("track", config.TrackName);
        dict.Add("weather", ((Weather) config.Weather).ToString());
        dict.Add("mode", config.GameMode.ToString());
        dict.Add("racetype", ((RaceType) config.RaceType).ToString());
        dict.Add("tournament", ""+config.TournamentId);

        State.TrackEvent(stateName, dict);
    }

    /// <summary>
    /// The default profile has no rank and is never qualified. Otherwise the tournament entry's id
    /// is looked up in the downloaded ranks and qualification follows IsPromoted; with no
    /// tournament entry nothing changes, and when no ranks exist the existing entry is kept.
    /// </summary>
    private void UpdateCompetitionState(StateGameMenuTrackSelection.TrackEntry track) {
        var profile = this.mProfileManager.CurrentProfile;            
		if (profile.IsDefaultProfile==true) {

            track.CompetitionRankEntry = null;
            track.IsQualified = false;
            return;
        }
        var ge = track.TournamentEntry;
        if (ge != null) {
            var crs = GetState<GameDataManager>().CompetitionRanks;
            if (crs != null) {
                crs.TryGetValue(ge.Id, out track.CompetitionRankEntry);
            }
            track.IsQualified = track.CompetitionRankEntry != null ? track.CompetitionRankEntry.IsPromoted : false;
        }
    }

    /// <summary>
    /// Saves the profile before continuing; the three race buttons share the same path and differ
    /// only by the stored button.
    /// </summary>
    private void HandleButtonClicked_Training(Button btn) {
        this.SaveProfileThen(() => this.ContinueOnlineButtonClickedAfterActivationCheck(btn), true);
    }

    private void HandleButtonClicked_Qualification(Button btn) {
        this.SaveProfileThen(() => this.ContinueOnlineButtonClickedAfterActivationCheck(btn), true);
    }

    private void HandleButtonClicked_Tournament(Button btn) {
        this.SaveProfileThen(() => this.ContinueOnlineButtonClickedAfterActivationCheck(btn), true);
    }

    private void HandleButtonClicked_Weather(Button btn) {
        this.ButtonClickedCycleWeather();
    }

    private void HandleButtonClicked_Back(Button btn) {
        this.HandleBack();
    }

    /// <summary>
    /// Settings and credits first close any open dialog and then run OnMenuButton.
    /// </summary>
    private void HandleButtonClicked_Settings(Button btn) {
        DialogService.CloseAndRun(this, () => this.OnMenuButton(btn));
    }

    private void HandleButtonClicked_Credits(Button btn) {
        DialogService.CloseAndRun(this, () => this.OnMenuButton(btn));
    }

    /// <summary>
    /// Opening signup clears the pending action, so a signup completion here does not restart an
    /// earlier race flow.
    /// </summary>
    private void HandleUserMenuClicked_UserEntrySelected(Button btn) {
        this.button = null;
        this.SaveProfileThen((Action) this.CreateSignupState, false);
    }

    /// <summary>
    /// Marks the login state for editing before fading to it; the fade calls OnStateChangeLogin,
    /// which saves the profile first.
    /// </summary>
    private void HandleUserMenuClicked_EditUser(Button btn) {
        GetState<StateMenuLogin>().EditData = true;
        this.MenuRouter.FadeAndInvoke(this, (Action) this.OnStateChangeLogin);
    }

    private void HandleUserMenuClicked_Logout(Button btn) {
        this.MenuRouter.FadeAndInvoke(this, (Action) this.OnStateChangeProfileDelete);
    }

    private void HandleUserMenuClicked_Avatar(Button btn) {
        this.OnMenuButton(btn);
    }

    private void HandleUserMenuClicked_ConnectFacebook(Button btn) {
        this.MenuRouter.FadeAndInvoke(this, (Action) this.OnStateChangeFbConnect);
    }

    private void HandleUserMenuClicked_ConnectInvite(Button btn) {
        this.MenuRouter.FadeAndInvoke(this, (Action) this.OnStateChangeFbInvite);
    }

    private void HandleUserMenuClicked_Achievements(Button btn) {
        this.OnMenuButton(btn);
    }

    private void OnStateChangeCredits() {
        this.OnStateChange<StateMenuCredits>();
    }

    private void OnStateChangeMenu() {
        this.OnStateChange<StateGameMenuMain>();
    }

    private void OnStateChangeModeSelection() {
        this.OnStateChange<StateGameMenuModeSelection>();
    }

    private void CreateSignupState() {
        this.CreateState<StateMenuSignup>();
    }

    /// <summary>
    /// These handlers run after the fade and save the profile before creating the sub-state; the
    /// result returns through OnTransferCompleted.
    /// </summary>
    private void OnStateChangeLogin() {
        this.SaveProfileThen((Action) this.CreateLoginState, false);
    }

    private void OnStateChangeProfileDelete() {
        this.SaveProfileThen((Action) this.CreateProfileDeleteState, false);
    }

    private void OnStateChangeFbConnect() {
        this.SaveProfileThen((Action) this.CreateFbConnectState, false);
    }

    private void OnStateChangeFbInvite() {
        this.SaveProfileThen((Action) this.CreateFbInviteState, false);
    }

    private void CreateLoginState() {
        this.CreateState<StateMenuLogin>();
    }

    private void CreateProfileDeleteState() {
        this.CreateState<StateMenuProfileDelete>();
    }

    private void CreateFbConnectState() {
        this.CreateState<StateMenuFbConnect>();
    }

    private void CreateFbInviteState() {
        this.CreateState<StateMenuFbInvite>();
    }

    #endregion
    #region trackmap data holder
    /// <summary>
    /// One swipe page: its cloned canvas plus the entries for its visible slots, in slot order.
    /// </summary>
    protected class TrackPage
    {
        public Canvas Canvas;
        public List<StateGameMenuTrackSelection.TrackEntry> Tracks;

        public TrackPage()
        {
            this.Tracks = new List<StateGameMenuTrackSelection.TrackEntry>();
        }
    }
    /// <summary>
    /// Per-track data and controls, filled in InitializeTrackCanvases and updated by RefreshTracks
    /// and UpdateTrackStatus.
    /// </summary>
    public class TrackEntry {
        public Canvas Canvas;
        public int TrackId;
        public Image ImageLocked;
        public bool IsQualified;
        public Label LabelActivationDate;
        public Label LabelName;
        public Label LabelNameLocked;
        public Label LabelProgress;
        public string Name;
        protected bool HasCustomLock;
        public XmlTrackActivatorEntry QualifierEntry;
        public StateGameMenuTrackSelection.TrackLockState LockState;
        public RadioButton RadioButton;
        public XmlTrackActivatorEntry TournamentEntry;
        public global::Achievements2.RankInfo CompetitionRankEntry;
        public global::GameServerCalls.StartTournamentModeRequest.TournamentState TournamentStatusValue;
        /// <summary>
        /// track setting for this track
        /// </summary>
        public XmlTrackSetting Setting;

        /// <summary>
        /// Race-calendar tracks need activation until an enabled qualifier entry exists; other
        /// tracks never need it.
        /// </summary>
        public virtual bool NeedsActivation() {
            if (Setting.IsRaceCalendarTrack()) {
                return this.QualifierEntry == null || !this.QualifierEntry.IsEnabled;
            }
            return false;
        }

        public override string ToString() {
            return this.Name;
        }

        /// <summary>
        /// Default tracks are playable only with an enabled qualifier entry, bonus tracks always,
        /// and every other kind never.
        /// </summary>
        public virtual bool IsPlayable() {
            if (Setting.IsDefault()) {
                return this.QualifierEntry != null && this.QualifierEntry.IsEnabled;
            }
            
            if (Setting.IsBonus()) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Premium and early-access tracks count as paid.
        /// </summary>
        public virtual bool IsPaid() {
            return Setting.IsPremium() || Setting.IsEarlyAccess();
        }

        /// <summary>
        /// Playable, or already marked Unlocked by UpdateTrackStatus.
        /// </summary>
        public bool IsActivatable() {
            return this.IsPlayable() || this.LockState == StateGameMenuTrackSelection.TrackLockState.Unlocked;
        }

        public bool IsLocked() {
            return !this.IsActivatable();
        }

        /// <summary>
        /// Asks the current edition whether this track name is a parallel track.
        /// </summary>
        public bool IsParallel()
        {
            return ((XmlGameEdition)State.GetState<GameArgumentsBase>().Edition).IsParallelTrack(this.Name);
        }
    }
    /// <summary>
    /// Locked is the zero value, so a new TrackEntry starts as Locked until UpdateTrackStatus
    /// changes it.
    /// </summary>
    public enum TrackLockState {
        Locked = 0,

        Unlocked = 1,
    }


    #endregion
}
