/*
 * Drives the pre-race menu. EnterRace registers the menu bar, records the current ghost selection,
 * shows the banner ad and sends pending achievements. It builds the layout now, or once the
 * loading scene finishes. SetupStartMenu prepares the race, wires the buttons and parents the race
 * camera to an orbit animation; ExitRace undoes that. Sub-screens (options, ski, ghost, avatar)
 * open as substates; returning from one applies its edits and shows the menu again. Start saves
 * the profile, then either races directly or first opens StateWorldLeaders; that state's
 * completion leads to StateGameRaceNewGame.
 */
using System;
using System.Collections.Generic;

using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.User;

using UnityEngine;

using App.Core;
using App.Configuration;
using Networking;
using RaceControls;
using i;

public class StateGameRaceStartMenu : StateGameMenuBar
{
	public Button ButtonBack;
	public Button ButtonSettings;
	public Button ButtonSki;
	public Button ButtonGhost;
	public Button ButtonStart;
	[OptionalField]
	public Button ButtonAvatar;

	/// <summary>
	/// Sticky request to open StateWorldLeaders on start; it stays set until ExitRace clears it.
	/// </summary>
	public bool ForceNewGame = false;

	/// <summary>
	/// Assigned in EnterRace and used by UpdateOrdered and ExitRace, so EnterRace must run before
	/// either.
	/// </summary>
	private AdMobPluginManager m_AdMobManager;

	private GameObject m_GameObject; // race camera attached to the orbit animation
	private bool menuBarDisabled;
	private MenuBarManager mbManager;
	private bool multiGhost;
	private bool multiModeManual;
	private List<string> ghostList;
	private Transform m_PreviousParent;
	/// <summary>
	/// False while a substate covers the menu; drives content visibility and the banner in
	/// UpdateOrdered.
	/// </summary>
	protected bool IsMenuActive = false;

	private GameObject m_OrbitAnimation = null;


	protected override void OpenSubState(State n)
	{
		base.OpenSubState(n);
		IsMenuActive = false;
	}

	/// <summary>
	/// Used for back: when no substate is open to return from, it saves the profile and then leaves
	/// the race for the play-mode menu.
	/// </summary>
	protected override void UpdateButtonVisibility()
	{
		if (! CanReturnFromState())
		{
			// The second argument is passed as true.
			SaveProfileThen(new Action(ResumePlayMode), true);
		}
	}

	public override void OnTransferCompleted(ControlNode n)
	{
		base.OnTransferCompleted(n);

		// Finishing StateWorldLeaders is the step that follows a forced or credit-less start.
		if (n is StateWorldLeaders)
		{
			SwitchTo<StateGameRaceNewGame>();
			return;
		}

		StateNetworkTransfer sntn = n as StateNetworkTransfer;
		if (sntn != null)
		{
			// let achievement manager parse result
			Get<AchievementManager>().OnNetworkTransferComplete(sntn);
		}
	}

	public override void ExitRace()
	{
		Get<MenuBarManager>().ShowLast(this);
		base.ExitRace();
		Get<StateIga>().UnregisterState(this);
		ForceNewGame = false;

		// The camera is reparented only if the orbit animation was found, so its old parent is
		// restored only in that case.
		if (m_OrbitAnimation != null)
		{
			m_OrbitAnimation.animation.Stop();
			m_GameObject.transform.parent = m_PreviousParent;
		}
		m_GameObject = null;
		m_PreviousParent = null;
		m_OrbitAnimation = null;
		IsMenuActive = false;
		m_AdMobManager.SetVisible(false);
	}

	public override void EnterRace()
	{
		base.EnterRace();

		mbManager = Get<MenuBarManager>();
		mbManager.Register(this);
		// Starting value for the change check in UpdateOrdered.
		menuBarDisabled = IsDisabledByModalState;

		// remember ghost selection to detect changes later
		XmlGameUserConfig userConfig = (XmlGameUserConfig)Get<UserConfigManager>().Config;
		// Snapshot of the ghost selection, compared later in RequestStartMenu.
		multiGhost = userConfig.MultiGhost;
		multiModeManual = userConfig.MultiModeManual;
		ghostList = new List<string>();
		foreach (XmlReplayGhost xrg in userConfig.MultiGhosts)
		{
			ghostList.Add(xrg.Name);
		}

		// show banner ad
		m_AdMobManager = Get<AdMobPluginManager>();
		IsMenuActive = true;
		m_AdMobManager.SetVisible(true);
		Get<AdMobPluginManager>().RequestNewAd();
		// reset timeScale in case we returned from the ongoing race menu
		((ModeRace)Get<ModeGameRace>()).SetTimeScale(1.0f);

		// set up once the scene is initialized, otherwise directly
		StateLoading loadingState = Get<StateLoading>();
		bool init = loadingState.IsActive();

		// While loading is active the track may not be ready, so setup is deferred until the scene
		// is initialised.
		if (init)
		{
			Get<ModeGameRace>().InitScene("InitScene", new InitWorldAction(SetupStartMenu));
		}
		else
		{
			SetupStartMenu();
		}

		if (!Get<ModeGameRace>().IsTraining)
		{
			StateNetworkTransfer stn = Get<StateNetworkTransfer>();

			// send achievements
			ClientCommand achi = Get<AchievementManager>().CreateSendCommand();
			if (achi != null)
				stn.AddCommand(achi);

			List<ClientCommand> achiMulti = Get<AchievementManager>().CreateSyncCommands();
			if (achiMulti.Count > 0)
				stn.AddCommands(achiMulti);

			// send messages
			if (achi != null || achiMulti.Count > 0)
				Open<StateNetworkTransfer>();

		}
	}

	public override void OnBackPressed(ref bool n)
	{
		if (!CanvasMenuBar.Visible)
		{
			return;
		}
		// Setting n marks back as handled; when the menu bar is hidden it is left untouched.
		n = true;
		UpdateButtonVisibility();
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		State.TrackEvent("racestartmenu", null);
	}

	protected override bool CanReturnFromState()
	{
		State m = GetCurrentState();

		if (base.CanReturnFromState())
		{
			// Any successful return reactivates the menu before the closed substate's edits are
			// applied.
			IsMenuActive = true;

			if (m is StateGameAvatar)
			{
				Get<ModeGameRace>().RefreshPlayerSettings();
			}
			else if (m is StateGameSki)
			{
				StateGameSki sgs = Get<StateGameSki>();
				// Edits from a locked ski screen are discarded.
				if (! sgs.WasLocked)
				{
					ModeGameRace mgr = Get<ModeGameRace>();
					SkiSettings ski = sgs.EditedSki;
					XmlDictionary<string> settings = Get<ProfileManager>().CurrentProfile.Settings;
					bool onlineSaved = settings.OnlineSaved.HasValue() ? settings.OnlineSaved.GetRawValue() : false;
					// Settings that are not valid for the current mode, track and weather are
					// reset to defaults before being applied and saved.
					if (mgr != null && !ski.IsValid2(mgr.CurrentGameMode, mgr.CurrentTrackName, mgr.CurrentWeather))
					{
						ski.ResetToDefault();
					}
					if (onlineSaved)
					{
						// Only a profile already saved online is touched: a changed ski makes the
						// flag false.
						settings.OnlineSaved = (NullableValue<bool>)!sgs.HasSkiChanged;
					}
					if (mgr != null)
					{
						mgr.ApplySettings(ski);
					}
					ski.SaveToProfile();
				}
			}

			return true;
		}

		return false;
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (CanvasContent != null) CanvasContent.Visible = IsMenuActive;  // a sub screen (controls, avatar) covers the menu: its buttons take no press

		// AdMobManager - check if the banner should be hidden or shown
		if (m_AdMobManager.IsVisible() != IsMenuActive)
		{
			// The banner follows IsMenuActive, and it is updated only when the two differ.
			m_AdMobManager.SetVisible(IsMenuActive);
		}

		// The bar is re-shown only with no substate open and only when the modal state has changed
		// since the last check.
		if (RootControl != null && GetCurrentState() == null && menuBarDisabled != IsDisabledByModalState)
		{
			bool enable = !IsDisabledByModalState;
			menuBarDisabled = IsDisabledByModalState;
			mbManager.ShowBar(this, enable);
		}
	}

	protected virtual void GoToGhostRace()
	{
		if (Get<ModeGameRace>().IsTraining)
		{
			OpenSubState(Get<StateGameRaceGhostTraining>());
		}
		else
		{
			OpenSubState(Get<StateGameRaceGhost>());
		}
	}

	protected virtual void QueueStartRace()
	{
		SaveProfileThen(new Action(OnStart), true);
	}

	protected virtual void HandleMenuButton(Button b)
	{
		ButtonClickedFade(b);

		if (b == ButtonSettings)
		{
			OpenSubState(Get<StateGameOptions>());
		}
		else if (b == ButtonSki)
		{
			ModeGameRace mgr = Get<ModeGameRace>();
			if (mgr.IsPrivateTournament && mgr.ForceSkiSettings != null)
			{
				Get<StateGameSki>().SetOriginalSki(mgr.ForceSkiSettings);
				Get<StateGameSki>().SetControlsLocked(true);
			}
			else
			{
				Get<StateGameSki>().SetOriginalSki(Get<ModeGameRace>().GetRaceSettings());
			}
			OpenSubState(Get<StateGameSki>());
		}
		else if (b == ButtonGhost)
		{
			GoToGhostRace();
		}
		else if (b == ButtonAvatar)
		{
			OpenSubState(Get<StateGameAvatar>());
		}
	}

	protected void ResumePlayMode()
	{
		if(!Get<StateLoading>().IsActive()) Get<ModePlay>().ReturnToModeMenu();
	}

	protected virtual bool SetupStartMenu()
	{
		ModeGameRace mgr = Get<ModeGameRace>();

		// Returning false leaves the menu unbuilt when the track is not yet loaded.
		if (mgr.RaceWorld == null || !mgr.RaceWorld.trackLoaded)
		{
			return false;
		}

		mgr.SetupRace();
		mgr.SetReplay(false);
		if (!mgr.CurrentTrackTypeIsParallel)
		{
			mgr.CreateSkier();
		}
		// Ghosts queued as pending by the post-race transfer become active here.
		mgr.RaceInfo.CommitPending();
		Get<Hud>().Reset();

		SetLayout((GuiLayout)GuiReader.LoadGui(this, "StateGameRaceStartMenu", GetLayoutTags()));

		Get<StateIga>().RegisterState(this);
		Get<StateIga>().RefreshIgaControls(RootControl, null, true);

		ButtonStart.OnClick = OnStartButton;
		if (mgr.IsPrivateTournament)
			ButtonStart.SetEnabled(Get<ProfileManager>().CurrentProfile.StartsLeft(mgr.CurrentTournamentId) > 0);

		ButtonBack.OnClick = OnBackButton;
		ButtonSettings.OnClick = OnSettingsButton;
		if (ButtonAvatar != null)
			ButtonAvatar.OnClick = OnAvatarButton;

		ButtonSki.OnClick = HandleMenuButton;
		ButtonGhost.OnClick = HandleMenuButton;

		RootControl.InvokeLayout();

		m_OrbitAnimation = GameObject.Find("StartMenuCam");
		if (m_OrbitAnimation != null)
		{
			// let the race camera orbit with the start menu animation
			m_GameObject = mgr.RaceWorld.cameraObject;
			m_PreviousParent = m_GameObject.transform.parent;
			m_GameObject.transform.parent = m_OrbitAnimation.transform;
			// With local transform reset, the camera follows the animated object exactly; pausing
			// its target camera keeps that script from moving it.
			m_GameObject.transform.localPosition = Vector3.zero;
			m_GameObject.transform.localRotation = Quaternion.identity;
			m_GameObject.transform.localScale = Vector3.one;

			TargetCameraBase tcb = m_GameObject.GetComponent<TargetCameraBase>();
			tcb.Pause = true;

			m_OrbitAnimation.animation.Play();
		}

		Get<AdMobPluginManager>().SetPosition(AdMobPluginManager.AdToggle.On, AdMobPluginManager.AdAlignment.Right);

		return true;
	}

	protected virtual List<string> GetLayoutTags()
	{
		XmlGameEdition ge = (XmlGameEdition)Get<GameArgumentsBase>().Edition;
		string path = ge.DressCustomization ? "avatar" : "non-avatar";

		return new List<string> { path };
	}

	/// <summary>
	/// True when the ghost mode flags, the ghost count or any ghost name at the same index differ
	/// from the snapshot in EnterRace, so a reorder also counts as a change.
	/// </summary>
	private bool RequestStartMenu()
	{

		XmlGameUserConfig userConfig = (XmlGameUserConfig)Get<UserConfigManager>().Config;
		// force new game when the ghost selection has changed
		if (multiGhost != userConfig.MultiGhost || multiModeManual != userConfig.MultiModeManual)
			return true;

		if (ghostList.Count != userConfig.MultiGhosts.Count)
			return true;

		for (int idx = 0; idx < userConfig.MultiGhosts.Count; idx++)
		{
			XmlReplayGhost xrg = userConfig.MultiGhosts[idx];
			if (xrg.Name != ghostList[idx])
				return true;
		}

		return false;
	}

	private void OnAfterStart()
	{
		ModeGameRace mgr = Get<ModeGameRace>();
		if (!ForceNewGame)
		{
			// Once set, ForceNewGame is not cleared here, so a single detected change forces a new
			// game.
			ForceNewGame |= RequestStartMenu();
		}

		if (!mgr.IsTraining)
		{
			// Outside training, an invalid credit, a finished race or a forced start all go
			// through StateWorldLeaders first.
			if (!mgr.IsCreditValid || mgr.RaceInfo.isFinished || ForceNewGame)
			{
				Open<StateWorldLeaders>();
			}
			else
			{
				SwitchTo<StateGameRaceRacing>();
			}
		}
		else
		{
			SwitchTo<StateGameRaceRacing>();
		}

		// unload assets now before StateGameRaceRacing.A
		AssetBundleManager.ReleaseUnusedAssets();
	}

	private void OnStart()
	{
		OnAfterStart();
	}

	private void OnStartButton(Button b)
	{
		QueueStartRace();
	}

	private void OnBackButton(Button b)
	{
		UpdateButtonVisibility();
	}

	private void OnSettingsButton(Button b)
	{
		// Open dialogs are closed first; the button is then handled by HandleMenuButton.
		DialogService.CloseAndRun(this, new Action(() => HandleMenuButton(b)));
	}

	private void OnAvatarButton(Button b)
	{
		DialogService.CloseAndRun(this, new Action(() => HandleMenuButton(b)));
	}
}
