/*
 * Runs the post-race results screen: Initialize wires the buttons, moves the race camera under an
 * "EndCamera" object when one exists, and builds the ranking pages. For training runs, Initialize
 * instead compares the run with the previous ghost and saves a new offline best. _switchRanking
 * lays out the pages, each a list of entries, by cloning the CanvasRank row; the optional social
 * page is filled later by StateRaceFbRanking through OnTransferCompleted. Each frame,
 * UpdateOrdered counts down an intro timer, then shows the ad, the overlays and finally the
 * content and menu bar, and cross-fades names on the social page. ResetState puts the camera back
 * and clears per-race fields.
 */
using UnityEngine;
using Magic.Game.Common.User;
using Magic.Game.Common.Profile;
using System.Collections.Generic;
using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System.Linq;
using Achievements2;
using App.Core;
using App.Configuration;
using RaceControls;
using Skiing;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameRaceFinished : StateGameMenuBar
{
	/// <summary>
	/// Read by TryShowBonus, which hands the first entry to the personal-best overlay; an empty
	/// list also lets Initialize record a best time.
	/// </summary>
	public List<string> QualifiedMessages = new List<string>();
	/// <summary>
	/// Tournament ids that StatusBest marks as promoted in CompetitionRanks after a non-tournament
	/// race.
	/// </summary>
	public List<int> QualifiedTournaments = new List<int>();
	
	public string BestTimeMessage;
	/// <summary>
	/// Shown once by TryShowBonus, which then sets it back to empty so later frames skip it.
	/// </summary>
	public string BonusCode;
	/// <summary>
	/// Becomes ranking page 1, while RankingInt becomes page 0 and is also scanned by StatusBest.
	/// </summary>
	public List<GetRankingCommand.RankingEntry> Ranking;
	public List<GetRankingCommand.RankingEntry> RankingInt;
	
	public List<int> StatusList;
	
	/// <summary>
	/// Null means there is no earlier training ghost, so the current run counts as first place.
	/// </summary>
	public RaceGameData GhostDataTraining;
	
	public Button ButtonBack;
	public Button ButtonSettings;
	public Button ButtonReplay;
	public Button ButtonRestart;
	public Button ButtonRanking;
	public Button ButtonWebRanking;
	
	public Image ImageRanking;
	public Image ImageFb;

	public Canvas CanvasRank;
	public Canvas CanvasRanking;
	public Canvas CanvasRankingSwitch;
	
	public Label LabelRankTitle;
	public Label LabelRankTitleSub;

	/// <summary>
	/// Cloned ranking rows added beside CanvasRank; _switchRanking detaches them before each
	/// relayout, and UpdateOrdered animates them.
	/// </summary>
	private List<Canvas> _originalRanking = new List<Canvas>();

	/// <summary>
	/// Length in seconds of the name fade on the social page.
	/// </summary>
	private const float ANIM_TIME = 0.5f;
	/// <summary>
	/// Length in seconds of one fade cycle before its direction is chosen again.
	/// </summary>
	private const float REPEAT_TIME = 3f;
	private const int BUTTON_RIGHT = 1;
	private const int BUTTON_LEFT = 0;
	private const int MAX_RANKING = 2;
	
	private AdMobPluginManager _adMobManager;
	private bool _isFirstPlace = false;
	private UnityEngine.Transform _camera;
	/// <summary>
	/// Set by OnResume and used up by UpdateOrdered once the ad height is known, so the content
	/// moves down only once.
	/// </summary>
	private bool _containsAdPadding = false;
	/// <summary>
	/// Set while ConnectionState2.CheckMouse() is true; on the next frame without it, the intro is
	/// cut short.
	/// </summary>
	private bool _disableOnNextUpdate;
	private XmlAppEdition _edition;
	private bool _showReverse = false;
	private bool _fbMessageShown = false;
	private Hud _hud;
	private bool _isExtraTrack = false;
	private bool _isTournament = false;
	private bool _isTraining = false;
	private bool _isMenuBarLoaded = false;
	private string _myPlayerId;
	private UnityEngine.Transform _originalParent;
	/// <summary>
	/// Index into _rankingPages: 0 shows the international flag, 1 the player's location flag, 2
	/// the social page.
	/// </summary>
	private int _rankingType;
	private List<RankingGroup> _rankingPages;
	/// <summary>
	/// UpdateOrdered keeps the ad's visibility equal to this flag, so setting it true shows the
	/// banner.
	/// </summary>
	protected bool menuLocked = false;
	protected float introTimer;
	private bool _showReverseLeft = false;
	/// <summary>
	/// A value of -1 turns the name cross-fade off; from 0 upward it counts seconds within the
	/// current cycle.
	/// </summary>
	private float _showReverseTimer = 0f;
	private StateWorldLeaders _worldLeaders;
	
	/// <summary>
	/// One ranking page with the row index of the local player, or -1. The parameterless form
	/// leaves Entries null, which marks a social page that _switchRanking must still request.
	/// </summary>
	private class RankingGroup
	{
		public List<GetRankingCommand.RankingEntry> Entries;
		public int PlayerIndex;
		
		public RankingGroup()
		{
			Entries = null;
			PlayerIndex = -1;
		}
		
		public RankingGroup(List<GetRankingCommand.RankingEntry> ranking, int rankingSelfIndex)
		{
			Entries = ranking;
			PlayerIndex = rankingSelfIndex;
		}
	}

	protected override void OnStateEntered(State oldState)
	{
		base.OnStateEntered(oldState);
		
		// Re-entering the state clears the lock, so the ad is hidden again by the next
		// UpdateOrdered.
		menuLocked = false;
	}

	protected override void HandleBack()
	{
		// When blocked, only the results content is restored (not during a replay), and the state
		// does not change.
		if (IsBlocked())
		{
			if ((CanvasContent != null) && (!State.Get<ModeGameRace>().IsReplay))
				CanvasContent.Visible = true;
			
			return;
		}
		
		// Saves the profile and then goes to the race start menu through _cbBack.
		SaveProfileThen(_cbBack, true);
	}

	protected override void OnResume()
	{
		base.OnResume();
		
		// Asks UpdateOrdered to move the content down by the ad height again after a resume.
		_containsAdPadding = true;
	}

	public override void OnTransferCompleted(ControlNode result)
	{
		base.OnTransferCompleted(result);
		
		if (result is StateRaceFbRanking)
		{
			StateRaceFbRanking stateRanking = (result as StateRaceFbRanking);
			
			if (stateRanking.RankingFb != null) 
			{
				// Entries with a positive Id are renumbered to their 1-based position, while
				// others keep their Id and show "--". The player's row is found by nickname and
				// stays 0 when there is no match.
				int ranking = 0;
				
				for (int i = 0; i < stateRanking.RankingFb.Count; i++)
				{
					if (stateRanking.RankingFb[i].Id > 0)
						stateRanking.RankingFb[i].Id = i + 1;

                    if (stateRanking.RankingFb[i].Nickname.Equals(_myPlayerId))
                        ranking = i;
				}
				
				// Fewer rows fit when the ad banner is on screen.
				int numRanking = _adMobManager.Enabled ? 7 : 9;
				
				// The list is cut to the visible rows, but a player below the cut takes the last
				// row. For example, with 12 entries, ads on (7 rows) and the player at index 10,
				// the player's entry replaces row 6. FindIndex then gives 6, or -1 if the nickname
				// is absent.
				if (stateRanking.RankingFb.Count > numRanking)
				{
					GetRankingCommand.RankingEntry rank = stateRanking.RankingFb[ranking];
					
					stateRanking.RankingFb = stateRanking.RankingFb.GetRange(0, numRanking);
					
					if (ranking >= numRanking)
						stateRanking.RankingFb[stateRanking.RankingFb.Count - 1] = rank;
					
					ranking = stateRanking.RankingFb.FindIndex((GetRankingCommand.RankingEntry entry) => entry.Nickname.Equals(_myPlayerId));
				}
				
                // Fills the third page (index 2) that Initialize added as an empty group.
                _rankingPages[2].Entries = stateRanking.RankingFb;
                _rankingPages[2].PlayerIndex = ranking;
			}
			
			// Shows the social page when the load succeeded; otherwise it falls back to page 0.
			if (stateRanking.WasSuccess) 
			{
				_switchRanking(2);
			} 
			else
			{
			    _switchRanking(0);
			}
		}
	}

	public override void ResetState()
	{
		// Restores the menu bar before the base reset runs.
		State.Get<MenuBarManager>().ShowLast(this);
		
		base.ResetState();
		
		QualifiedMessages.Clear();
		BonusCode = string.Empty;
		_disableOnNextUpdate = false;
		_originalRanking.Clear();
		
		GhostDataTraining = null;
		BestTimeMessage = null;
		
		_containsAdPadding = false;
		menuLocked = false;
		_fbMessageShown = false;
		
		State.Get<AdMobPluginManager>().SetVisible(false);
		
		// Puts the race camera back under the parent recorded in Initialize, so the race world
		// camera no longer hangs off EndCamera.
		if ((_camera != null) && (_originalParent != null))
			_camera.parent = _originalParent;
		
		_camera = null;
		_originalParent = null;
	}

	public override void Initialize()
	{
		base.Initialize();
		
		_worldLeaders = State.Get<StateWorldLeaders>();
		
		AlwaysReceiveEvents = true;
		// Seconds before the result overlays start; input can cut this short in UpdateOrdered.
		introTimer = 5f;
		
		_adMobManager = State.Get<AdMobPluginManager>();
		
		ModeGameRace modeGameRace = State.Get<ModeGameRace>();
		_edition = State.Get<GameArgumentsBase>().Edition;
		
        State.Get<MenuBarManager>().Register(this);
        
		_hud = State.Get<Hud>();
		getChild<Hud>().ChangeState(Hud.HudState.FINISHED);
		
		layout(GuiReader.LoadGui(this, "StateGameRaceFinished", null));
		
		autoAssign();
		
		_isTraining = modeGameRace.CurrentRaceType == RaceType.TRAINING;
		_isTournament = modeGameRace.CurrentRaceType == RaceType.TOURNAMENT;
		
		ButtonRestart.OnClick = (Button btn) => {
			SaveProfileThen(ReturnToRaceRestart, true);
		};
		
		// Retry is disabled only in a private tournament with no starts left, as _blockRetry
		// decides.
		ButtonRestart.SetEnabled(!_blockRetry());
		
		ButtonReplay.OnClick = (Button btn) => {
			SaveProfileThen(() => { _replayLastRace(true); }, true);
		};
		
		ButtonBack.OnClick = (Button btn) => {
			HandleBack();
		};
		ButtonRanking.OnClick = (Button btn) => {
			_switchRanking();
		};
		
		ButtonSettings.OnClick = (Button btn) => {
			// Open dialogs are closed before the settings action runs.
			DialogService.CloseAndRun(this, () => { OnSettingsButton(btn); });
		};
		
		_isExtraTrack = false;
		
		// Duels and private tournaments are not read from the track selection, so their
		// extra-track flag stays false.
		if (!modeGameRace.IsDuel && !modeGameRace.IsPrivateTournament)
		{
			StateGameMenuTrackSelection trackSelection = State.Get<StateGameMenuTrackSelection>();
			_isExtraTrack = trackSelection.CurrentTrack.Setting.IsExtraTrack();
		}
		
		// The URL is a template; an empty translation hides the web ranking button.
		var url = StringTable.TranslateWithFallback("EditionRankingUrl", string.Empty);

		ButtonWebRanking.Visible = !_isTraining && !modeGameRace.IsPrivateTournament
			&& (!string.IsNullOrEmpty(url));

		if (!string.IsNullOrEmpty(url))
		{
			string nick = State.Get<ProfileManager>().CurrentProfile.Player.Nickname;
			string track = _findTrackId();

            // The %nick%, %id% and %lang% placeholders are filled in here. Without a track id, no
            // click handler is set even though the button can be visible.
            if (track != string.Empty)
            {
                url = url.Replace("%nick%", nick);
                url = url.Replace("%id%", track);
                url = url.Replace("%lang%", State.Get<UserConfigManager>().Config.Language);
                
                ButtonWebRanking.OnClick = (Button btn) => {
                    getChild<WebViewPluginManager>().SendCommand("Open", new string[] { url });
                };
            }
		}
		
		CanvasMenuBar.Visible = false;
		_isMenuBarLoaded = false;
		_myPlayerId = modeGameRace.RaceWorld.GetPlayerSkier().Session.Info.PlayerId;
		// The cross-fade stays off until the social page is shown.
		_showReverseTimer = -1;
		// When the scene has an EndCamera, the race camera is reset and paused, then attached to
		// it with an identity local transform. Its old parent is kept for ResetState.
		var cameraGo = GameObject.Find("EndCamera");

		if (cameraGo != null)
		{
			modeGameRace.RaceWorld.ResetCamera();
			modeGameRace.RaceWorld.CameraObject.GetComponent<TargetCameraBase>().Pause = true;
			
			_camera = modeGameRace.RaceWorld.CameraObject.transform;
			_originalParent = _camera.parent;
			
			_camera.parent = cameraGo.transform;
			_camera.localPosition = Vector3.zero;
			_camera.localRotation = Quaternion.identity;
			_camera.localScale = Vector3.one;
		}
		
		// The content stays hidden until _showDisableAle shows it after the intro.
		CanvasContent.Visible = false;
		
		State.Get<AdManagerIga>().SendIgaData();

		// Replays skip all ranking layout and profile updates.
		if (modeGameRace.IsReplay)
			return;

		if (_isTraining)
		{
			LabelRankTitle.SetCaption(StringTable.Translate("Training"));
			CanvasRankingSwitch.Visible = false;
			
			RaceGameData ghost = modeGameRace.RaceWorld.GetActiveSkier().Session;
			// With an earlier ghost, a result kind of None on the first skier means a larger
			// TotalFinalTime wins; otherwise the smaller time wins.
			_isFirstPlace = GhostDataTraining == null;
			
			if (GhostDataTraining != null) 
			{	
				if (((SkierBase)modeGameRace.RaceWorld.GetSkiers()[0]).GetData().GetResultKind() == MiniModeBase.ResultKind.None) {
					_isFirstPlace = ghost.TotalFinalTime() > GhostDataTraining.TotalFinalTime();
				} else {
					_isFirstPlace = ghost.TotalFinalTime() < GhostDataTraining.TotalFinalTime();
				}
			}
			
			if (GhostDataTraining != null && _isFirstPlace)
				State.Get<RateAppManager>().RecordBestTime();
			
			// A Ratio of -1 leaves the percent label untouched, and Id gives the 1 or 2 place
			// shown in the rank column.
			GetRankingCommand.RankingEntry currentGhost = new GetRankingCommand.RankingEntry()
			{
				Nickname = ghost.Info.PlayerId,
				Country = ghost.Info.CountryCode,
				Flags = ghost.Info.Location,
				Points = ghost.TotalFinalTime(),
				Id = _isFirstPlace ? 1 : 2,
				Ratio = -1f
			};
			
			List<GetRankingCommand.RankingEntry> ghosts = new List<GetRankingCommand.RankingEntry>() { currentGhost };
			GetRankingCommand.RankingEntry bestGhost = new GetRankingCommand.RankingEntry();
			int rankingIndex = 0;
			
			// The previous ghost goes below or above the current run. If the ghost was faster, the
			// list is [ghost, run] and rankingIndex points to the run at 1.
			if (GhostDataTraining != null)
			{
				bestGhost.Nickname = GhostDataTraining.Info.PlayerId;
				bestGhost.Country = GhostDataTraining.Info.CountryCode;
				bestGhost.Flags = GhostDataTraining.Info.Location;
				bestGhost.Points = GhostDataTraining.TotalFinalTime();
				bestGhost.Id = !_isFirstPlace ? 1 : 2;
				bestGhost.Ratio = -1f;
				
				if (_isFirstPlace) 
                {
					ghosts.Add(bestGhost);
                }
				else
				{
					ghosts.Insert(0, bestGhost);
					rankingIndex++;
				}
			}
			
			_layoutRanking(new RankingGroup(ghosts, rankingIndex));
			
			XmlGameOfflineProfile gameDataTraining = (XmlGameOfflineProfile) State.Get<OfflineProfileManager>().CurrentProfile;			
			// The stored offline ghost for this track, weather and mode is compared the same way
			// and replaced only when the new run is better.
			XmlGameOfflineProfile.GhostDataPair prevTrainingGhost = gameDataTraining.GetTrainingGhost(modeGameRace.CurrentTrackName, modeGameRace.CurrentWeather, modeGameRace.CurrentGameMode);		
			
			bool isBestTime = prevTrainingGhost == null;
			
			if (prevTrainingGhost != null) 
			{
				if (((SkierBase)modeGameRace.RaceWorld.GetSkiers()[0]).GetData().GetResultKind() == MiniModeBase.ResultKind.None) {
					isBestTime = ghost.TotalFinalTime() > prevTrainingGhost.Time;
				} else {
					isBestTime = ghost.TotalFinalTime() < prevTrainingGhost.Time;
				}
			}
			
			if (isBestTime)
			{
				XmlGameOfflineProfile.GhostDataPair newTrainingGhost = new XmlGameOfflineProfile.GhostDataPair()
				{
					Data = ghost.CreateSerializedString(),
					Track = modeGameRace.CurrentTrackName,
					Weather = modeGameRace.CurrentWeather,
					GameMode = modeGameRace.CurrentGameMode,
					Time = ghost.TotalFinalTime()
				};
				
				gameDataTraining.SetTrainingGhost(newTrainingGhost);
				
				State.Get<OfflineProfileManager>().Save();
			}
		}
		else
		{
			// A best time is recorded only when there is a best-time message and no qualification
			// message.
			if (QualifiedMessages.Count == 0 && !string.IsNullOrEmpty(BestTimeMessage))
				State.Get<RateAppManager>().RecordBestTime();
			
			// Page 0 is RankingInt and page 1 is Ranking. Page 2 is added empty only for a linked
			// account and is loaded on demand.
			_rankingPages = new List<RankingGroup>();
			_rankingPages.Add(new RankingGroup(RankingInt, _findMyRanking(RankingInt)));
			_rankingPages.Add(new RankingGroup(Ranking, _findMyRanking(Ranking)));

			if (modeGameRace.IsPrivateTournament)
                CanvasRankingSwitch.Visible = false;

			XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;

			if (_edition.IsFacebookEnabled() 
				&& profile.Player.SocialNetworkType == (int)SocialNetworkType.FACEBOOK
				&& !string.IsNullOrEmpty(profile.Player.SocialId))
			{
			    _rankingPages.Add(new RankingGroup());
			}
			
			_switchRanking(0);
			
			if (modeGameRace.IsPrivateTournament)
			{
				LabelRankTitle.SetCaption(StringTable.Translate("ButtonPrivateTournament"));
			}
			else
			{
				if (_isExtraTrack || (modeGameRace.CurrentGameMode != GameMode.DEFAULT))
					LabelRankTitle.SetCaption(StringTable.Translate("Online"));
				else
					LabelRankTitle.SetCaption((!_isTournament) ? (StringTable.Translate("Qualification")) : (StringTable.Translate("Tournament")));				
			}
			
			// Copies the player's result into the competition ranks once the pages are set.
			StatusBest();
		}
		
		LabelRankTitleSub.SetCaption(StringTable.Translate(modeGameRace.CurrentTrackName));
	}

	public override void HandleBackKey(ref bool backButtonPlugin)
	{
		// A key press that ended the intro is swallowed once instead of acting as back.
		if (IsGuiActionKeyBlocked)
		{
			IsGuiActionKeyBlocked = false;
			return;
		}
		
		base.HandleBackKey(ref backButtonPlugin);
	}

    public override void HandleMenuKey(ref bool pauseButtonPlugin)
	{
		// While the web view is open, the menu key is left unhandled.
		if (State.Get<WebViewPluginManager>().IsOpen())
		{
			pauseButtonPlugin = false;
			return;
		}
		
		if (IsGuiActionKeyBlocked)
		{
			IsGuiActionKeyBlocked = false;
			return;
		}
		
		// The key acts as back only after the menu bar is shown.
		if (!CanvasMenuBar.Visible) return;

		pauseButtonPlugin = true;
		HandleBack();
	}

	protected override bool IsBlocked()
	{
		// Being blocked latches menuLocked to true, which makes UpdateOrdered show the ad; this
		// method never clears it.
		if (base.IsBlocked())
		{
			menuLocked = true;
			return true;
		} 
		return false;
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		
		// Moves the content down by the banner height once, after a resume, once the ad reports a
		// height.
		if (_containsAdPadding && (_adMobManager != null) && (_adMobManager.Enabled) 
			&& (RootControl != null) && (_adMobManager.AdHeight > 0))
		{			
			CanvasContent.SetTop(CanvasContent.GetBounds().y + _adMobManager.AdHeight);
			
			_containsAdPadding = false;
		}
		
		if ((_adMobManager != null) && (_adMobManager.IsVisible() != menuLocked))			
			_adMobManager.SetVisible(menuLocked);
		
		// Input during the intro ends it on the first frame after the input stops. The action key
		// state is recorded so that HandleBackKey and HandleMenuKey ignore that press.
		if (ConnectionState2.CheckMouse())
		{
			_disableOnNextUpdate = true;
		}
		else if (_disableOnNextUpdate && introTimer > 0f)
		{
			introTimer = 0f;
			IsGuiActionKeyBlocked = isGuiActionKeyPressed();
		}
		
		if (introTimer > 0f)
		{
			introTimer -= UnityEngine.Time.deltaTime;
		}
		else
		{
			// Called every frame after the intro; it returns early once the content is visible or
			// a child is on top.
			_showDisableAle();
		}
		
		if (_showReverseTimer >= 0f)
		{
			_showReverseTimer += UnityEngine.Time.deltaTime;
			
			// At the end of each cycle, the fade direction is chosen by whether LabelName is fully
			// opaque: if so, the social name fades in next.
			if (_showReverseTimer >= REPEAT_TIME)
			{
				_showReverse = false;
				_showReverseTimer = 0f;
				
				_showReverseLeft = CanvasRank.GetControlById<Label>("LabelName").GetTextColor().a == 1f;
			}
			
			// _showReverse is set when page 2 opens, so the first REPEAT_TIME seconds show plain
			// names before any fading starts.
			if (!_showReverse) 
			{
				foreach (Canvas canvas in _originalRanking)
					_animSocial(canvas);
				
				_animSocial(CanvasRank);
			}
		}
		else
		{
			_showReverseLeft = true;
		}
		
		// The HUD is shown only while the menu bar is hidden, and is updated only when that
		// changes and no child state is on top.
		if ((getTopChild() == null) && (CanvasMenuBar != null) && (_isMenuBarLoaded != CanvasMenuBar.Visible))
		{
			_isMenuBarLoaded = CanvasMenuBar.Visible;
			_hud.SetVisible(!_isMenuBarLoaded);
		}
	}

    protected virtual void OnSettingsButton(Button btn)
	{
		if (CanvasContent != null)
			CanvasContent.Visible = false;
		
		// Passes the options state to OnStateEntered as the old state for the settings button
		// only.
		if (btn == ButtonSettings)
			OnStateEntered(State.Get<StateGameOptions>());
	}
	
	protected void ReturnToRaceRestart()
	{
		// Called for its side effect of latching menuLocked when blocked; the result is ignored.
		IsBlocked();
		changeState<StateGameRaceRestart>();
	}
	
	protected virtual bool HasActiveOverlay() 
	{
		// A static predicate made on first use and shared by all instances.
		if (_isMessageStateFinishedPredicate == null)
			_isMessageStateFinishedPredicate = (ControlNode node) => { return ((node is StateMessage) 
				|| (node is StateFbPost) || (node is StateGameRacePersonalBest)); };

		return findChild(_isMessageStateFinishedPredicate) != null;
	}

	private static Predicate<ControlNode> _isMessageStateFinishedPredicate;

	protected virtual void ShowMessage (string message) 
	{
		getChild<StateMessage>().Text.SetCaption(message);
	} 
	
	protected virtual bool TryShowBonus ()
	{
	    // The first call opens the personal-best overlay, with the first qualification message
	    // unless the track is an extra track. Later calls show the bonus code once, and false
	    // means nothing is left to show.
	    if (!_fbMessageShown)
		{
			_fbMessageShown = true;
			
			if (QualifiedMessages.Count > 0 && !_isExtraTrack)
				State.Get<StateGameRacePersonalBest>().QualifiedMsg = QualifiedMessages[0];
			
			getChild<StateGameRacePersonalBest>();

			return true;
		}
		
		if (!string.IsNullOrEmpty(BonusCode)) 
		{
			// The translation may hold a [bonuscode] placeholder; without a translation, the raw
			// code is shown.
			string message = StringTable.TranslateWithFallback("LabelBonuscodeMessage", null);
			
			if (!string.IsNullOrEmpty(message))
			{
				message = message.Replace("[bonuscode]", BonusCode);
			}
			else
			{
				message = BonusCode;
			}
			
			ShowMessage (message);
			BonusCode = string.Empty;
			return true;
		}
		
		return false;
	}

	private bool _blockRetry()
	{
		bool blockRetry = false;
		ModeGameRace modeGameRace = State.Get<ModeGameRace>();
		
		if (modeGameRace.IsPrivateTournament)
		{
			// Only private tournaments can block a retry, and only when no starts are left.
			bool hasStartsLeft = State.Get<ProfileManager>().CurrentProfile.StartsLeft(modeGameRace.CurrentTournamentId) > 0;
				
			blockRetry = !hasStartsLeft;
		}
			
		return blockRetry;
	}
	
	private int _findMyRanking(List<GetRankingCommand.RankingEntry> ranking) 
	{
		int rank = -1;
		
		// Returns the first row whose nickname equals the local player id, or -1.
		for (int i = 0; i < ranking.Count; i++)
		{
			if (ranking[i].Nickname == _myPlayerId)
			{
				rank = i;
				break;
			}
		}
		
		return rank;
	}
	
	private void _animSocial(Canvas control)
	{
		Label labelMyName = control.GetControlById<Label>("LabelSocialname");
		Label labelName = control.GetControlById<Label>("LabelName");
		
		if ((labelMyName != null) && (labelName != null))
		{
			Color tmpColor = labelMyName.GetTextColor();
			// The social name fades in over ANIM_TIME when _showReverseLeft is true, otherwise it
			// fades out. The plain name gets the remaining alpha. For example, at 0.25 s both are
			// at 0.5, and after 0.5 s the values clamp.
			tmpColor.a = Mathf.Clamp01((_showReverseLeft) ? (_showReverseTimer / ANIM_TIME) : (1 - _showReverseTimer / ANIM_TIME));
			labelMyName.SetTextColor(tmpColor);
			labelMyName.Visible = true;
			
			Color tmpOtherColor = labelName.GetTextColor();
			tmpOtherColor.a = 1 - tmpColor.a;
			labelName.SetTextColor(tmpOtherColor);
		}
	}
	
	private void _layoutRanking(RankingGroup ranking)
	{
		// A page not yet loaded leaves the rows as they are.
		if ((ranking == null) || (ranking.Entries == null)) return;
		
		_originalRanking.Clear();
		
		int numRanking = ranking.Entries.Count;
		
		CanvasRank.Visible = (numRanking > 0);
		float? top = CanvasRank.GetTop();
		
		// Row 0 uses the template, and rows 1 to n-1 are clones stacked below it by its height.
		// With 3 entries, a top of 100 and a height of 40, the clones sit at 140 and 180.
		for (int i = 1; i < numRanking; i++)
		{
			Canvas tmpCanvas = CanvasRank.Clone(true) as Canvas;
			
			if (tmpCanvas != null)
			{
				top += CanvasRank.GetHeight();
				tmpCanvas.SetTop(top);
				tmpCanvas.SetEnabled(i < numRanking);
				
				if (tmpCanvas.IsEnabledInTree())
				{
					_layoutRanking(tmpCanvas, ranking.Entries[i], i, (ranking.PlayerIndex == i));
				}
				
				CanvasRank.GetParent().AddChild(tmpCanvas);
				_originalRanking.Add(tmpCanvas);
			}
		}
		
		if (numRanking > 0)
		{
			// The template is filled with entry 0 only after the clones are made from it.
			_layoutRanking(CanvasRank, ranking.Entries[0], 0, (ranking.PlayerIndex == 0));
		}
	}

	private void _layoutRanking(Control control, GetRankingCommand.RankingEntry rankingData, int rank, bool selfHighlight)
	{
		Image bg = control.GetControlById<Image>("ImageBg");
		Image bgHighlight = control.GetControlById<Image>("ImageBgHl");
		
		if ((bg != null) && (bgHighlight != null))
		{		
			if (_isTraining)
			{
				// In training, only the run's own row is highlighted: row 0 when first place,
				// otherwise row 1.
				selfHighlight = selfHighlight && ((_isFirstPlace) ? (rank == 0) : (rank == 1)); 
			}
			
			bg.Visible = !selfHighlight;
			bgHighlight.Visible = selfHighlight;
		}
		
		Label label = control.GetControlById<Label>("LabelRank");
		
		if (label != null)
		{
			// An Id of zero or less has no rank and shows "--".
			if (rankingData.Id > 0)
			{
				label.SetCaption(rankingData.Id.ToString());
			}
			else 
			{
				label.SetCaption("--");
			}
		}
		
		Image flag = control.GetControlById<Image>("ImageFlag");
		
		if (flag != null)
		{
			flag.SetTexture(_getFlagTexture(rankingData));
		}
		
		label = control.GetControlById<Label>("LabelName");
		
		if (label != null)
		{
			Color color = label.GetTextColor();
			color.a = 1f;
			label.SetTextColor(color);
			// The nickname is used as a translation key first, and falls back to the nickname
			// itself.
			label.SetCaption(StringTable.TranslateWithFallback(rankingData.Nickname, rankingData.Nickname));
		}
		
		label = control.GetControlById<Label>("LabelSocialname");
		
		if (label != null)
		{
			// The social name starts hidden; _animSocial makes it visible and fades it in.
			label.SetCaption(rankingData.Note);
			label.Visible = false;
		}
		
		label = control.GetControlById<Label>("LabelPercent");
		
		if ((label != null) && (rankingData.Ratio >= 0f))
		{
			label.SetCaption(rankingData.Ratio + "%");
		}
		
		label = control.GetControlById<Label>("LabelResult");
		
		if (label != null) 
		{
			// Points hold milliseconds and are converted to seconds; zero or less shows the empty
			// time pattern.
			if (rankingData.Points > 0) 
            {
				label.SetCaption(_formatTime(rankingData.Points / 1000f));
			} 
            else 
            {
				label.SetCaption("--:--.---");
			}
		}	

		Image imageRed = control.GetControlById<Image>("ImageRankRed");
		Image imageYellow = control.GetControlById<Image>("ImageRankYellow");

		if ((imageRed != null) && (imageYellow != null))
		{
			imageRed.Visible = false;
			imageYellow.Visible = false;
		}
			
		// Badges are shown for a nickname that equals the red leader's name or appears in the
		// yellow leaders list.
		if ((_worldLeaders != null) && (_worldLeaders.RedLeaderData != null))
		{
			var yellowLeaderData = _worldLeaders.YellowLeadersData.FirstOrDefault((GetWorldCupLeadersCommand.WorldCupLeader leaderData) => leaderData.Name == rankingData.Nickname);
			bool isRedLeader = _worldLeaders.RedLeaderData.Name.Equals(rankingData.Nickname);

			if (isRedLeader && imageRed != null)
				imageRed.Visible = true;

			if ((yellowLeaderData != null) && (imageYellow != null))
				imageYellow.Visible = true;
		}
	}

	private string _findTrackId()
	{
		ModeGameRace modeGameRace = State.Get<ModeGameRace>();
		
		// Tournaments use their tournament id. Other races use the id of the activation entry that
		// matches track, weather and mode, or an empty string when none matches.
		if (modeGameRace.CurrentRaceType == RaceType.TOURNAMENT)
		{
			return modeGameRace.CurrentTournamentId.ToString();
		}
		
		XmlTrackActivatorEntry[] trackActivations = State.Get<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks;
		XmlTrackActivatorEntry entry = trackActivations.FirstOrDefault((XmlTrackActivatorEntry activator) => activator.TrackId == modeGameRace.CurrentTrackId 
			&& activator.WeatherId == (int) modeGameRace.CurrentWeather && activator.RaceClass == (int) modeGameRace.CurrentGameMode);
		
		return (entry != null) ? entry.Id.ToString() : string.Empty;
	}

	private Texture2D _getFlagTexture(GetRankingCommand.RankingEntry data)
	{
		// On page 1, every row shows the bottom texture of ImageRanking instead of a per-country
		// flag.
		if (_rankingType == 1)
		{
			return ImageRanking.GetBottom();
		}
		
		// The entry's country picks an edition; with no matching edition, the INT flag is used.
		XmlAppEdition edition = AppConfig2.GetSection<XmlAppSectionEditions>().GetEdition(data.Country);
		int location = data.Flags;
		
		if (edition != null)
		{
			return _getFlagTexture(edition, location);
		}
		
		return AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Avatar/Flag/INT.png") as Texture2D;
	}
	
	private Texture2D _getFlagTexture(XmlAppEdition edition, int location)
	{
		string flagCountry = string.Empty;
		
		if (edition != null)
		{
			// An edition with locations uses the flag for that location, otherwise its own flag;
			// an empty result falls back to INT.
			if (edition.Locations.Length > 0)
			{
				flagCountry = edition.GetLocationFlag(location);
			}
			else
			{
				flagCountry = edition.Flag;
			}
		}
		
		return AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Avatar/Flag/" + ((flagCountry.Length > 0) ? flagCountry : "INT") + ".png") as Texture2D;
	}

	private void _replayLastRace(bool playReplay)
	{
		IsBlocked();
		
		// false goes to the start menu; true hands the last session and rank info to the replay
		// state.
		if (!playReplay)
		{
			changeState<StateGameRaceStartMenu>();
		}
		else
		{
			ModeGameRace modeGameRace = State.Get<ModeGameRace>();
			StateGameRaceStartReplay stateGameRaceStartReplay = State.Get<StateGameRaceStartReplay>();
			stateGameRaceStartReplay.ReplayData = modeGameRace.RaceWorld.GetActiveSkier().Session;
			stateGameRaceStartReplay.RankInfo = modeGameRace.RaceInfo.RankInfo;
			changeState<StateGameRaceStartReplay>();
		}
	}

	private void _switchRanking(int forceType = -1)
	{
		if (forceType < 0)
        {
            // With no argument the pages cycle; with 3 pages, type 2 becomes 3 % 3 = 0.
            _rankingType = ++_rankingType % _rankingPages.Count;
        }
        else
        {
            _rankingType = forceType;
        }

        // An unloaded social page opens StateRaceFbRanking and stops here. OnTransferCompleted
        // fills the page and calls back with 2 or 0.
        if (_rankingType == 2 && _rankingPages.Count >= 2 && _rankingPages[2].Entries == null)
		{
			getChild<StateRaceFbRanking>();
			return;
		}
		
		int c;
		
		switch (_rankingType)
		{
            case 0:

			ImageRanking.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/Avatar/Flag/INT.png") as Texture2D);
			ImageRanking.Visible = true;
            ImageFb.Visible = false;
			// Pages 0 and 1 stop the cross-fade; page 2 restarts it from zero.
			_showReverseTimer = -1;
				
			break;
			
            case 1:

            c = State.Get<ProfileManager>().CurrentProfile.Player.Location;
			ImageRanking.SetTexture(_getFlagTexture(State.Get<GameArgumentsBase>().Edition, c));
            ImageRanking.Visible = true;
            ImageFb.Visible = false;
			_showReverseTimer = -1;
				
			break;
			
			case 2:

            ImageFb.Visible = true;
			ImageRanking.Visible = false;
			_showReverseTimer = 0;
			_showReverse = true;

			break;
		}
		
		// Old clones are detached before the new page is laid out, so rows from the previous page
		// do not remain.
		foreach (Canvas canvas in _originalRanking)
			canvas.Detach();
		
		_layoutRanking(_rankingPages[_rankingType]);
		// The layout refresh is skipped while the screen has changed.
		if (!RootControl.IsScreenChanged()) CanvasRanking.RefreshLayout();
	}
	
	private string _formatTime(float time)
	{
		// For example, 83.456 s gives min 1 and leaves 23.456, which prints "1:23.456".
		int min = (int)(time / 60f);
		time -= min * 60;
		return min + ":" + time.ToString("00.000");
	}
	
	private void _showDisableAle()
	{
		// Waits until the content is hidden and no child state is on top, so this does nothing
		// once the results are showing.
		if (CanvasContent.Visible || (getTopChild() != null)) return;
		
		// The banner is shown and requested once, and menuLocked keeps it visible.
		if (!_adMobManager.IsVisible())
		{
			_adMobManager.SetVisible(true);
			_adMobManager.RequestNewAd();
			menuLocked = true;
		}
		
		// The sequence pauses while a message, social post or personal-best overlay is open.
		if (HasActiveOverlay()) return;
		
		if (State.Get<ModeGameRace>().IsReplay) 
		{
			CanvasMenuBar.Visible = true;
		} 
		else if (!TryShowBonus()) 
		{
			State.Get<Hud>().HideAllHudObjects();
			
			CanvasContent.Visible = true;
			CanvasMenuBar.Visible = true;
		}
	}
	
	private void StatusBest()
	{
		// Does nothing without competition ranks or RankingInt. Only rows whose nickname matches
		// the active skier's PlayerId are used.
		var playerIdentities = State.Get<GameDataManager>().CompetitionRanks;
		
		if (playerIdentities == null) return;
		
		RaceGameData activeGhost = State.Get<ModeGameRace>().RaceWorld.GetActiveSkier().Session;
		string ident = activeGhost.Info.PlayerId;
		
		if (RankingInt == null)
			return;
		
		for (int i = 0; i < RankingInt.Count; i++)
		{
			if (RankingInt[i].Nickname.Equals (ident)) 
			{
				// Tournaments store the row's Points as Level and its Id as Score under the
				// tournament id, and create the entry if it is missing.
				if (State.Get<ModeGameRace>().CurrentRaceType == RaceType.TOURNAMENT 
					|| State.Get<ModeGameRace>().CurrentRaceType == RaceType.TOURNAMENT_CLOSED)
				{
					int tournamentId = State.Get<ModeGameRace>().CurrentTournamentId;
					RankInfo gameIdentity;
					
					if (playerIdentities.TryGetValue(tournamentId, out gameIdentity))
					{
						gameIdentity.Level = RankingInt[i].Points;
						gameIdentity.Score = RankingInt[i].Id;
					}
					else 
					{
						playerIdentities.Add(tournamentId, new RankInfo()
						{
							Rank = tournamentId,
							IsPromoted = true,
							IsFinished = true,
							Level = RankingInt[i].Points,
							Score = RankingInt[i].Id,
						});
					}
				}
				else 
				{
					// qualification
					
					foreach (int qualiTour in QualifiedTournaments)
					{
						// After a qualification, every qualified tournament is marked promoted,
						// and finished when it is new.
						RankInfo gameIdentity;
						
						if (playerIdentities.TryGetValue(qualiTour, out gameIdentity))
						{
							gameIdentity.IsPromoted = true;
						}
						else 
						{
							playerIdentities.Add(qualiTour, new RankInfo()
							{
								Rank = qualiTour,
								IsPromoted = true,
								IsFinished = true
							});
						}
					}
				}
			}
		}	
	}
	
	private void _cbBack()
	{
		// Back always leads to the start menu, not to a replay.
		_replayLastRace(false);
	}
}
