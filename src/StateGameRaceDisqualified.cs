/*
 * Shows the disqualification screen for a crash, timeout or missed flag, with an ad, a reason
 * caption and restart, replay, back and settings buttons. Initialize requests and shows an ad,
 * loads and wires the layout, picks the caption from Reason, hides the HUD and schedules a race
 * pause RestartDelay seconds of real time later. UpdateOrdered applies that pause once and keeps
 * the ad's visibility matched to AdRequested. After a resume, it also shifts the content below the
 * ad. Restart and replay save the profile before switching state, and Deactivate unpauses the
 * race, hides the ad and restores the menu bar.
 */
using App.Core;
using Magic.Gui.Unity.Controls;
using UnityEngine;

public class StateGameRaceDisqualified : StateGameMenuBar
{
	[ObfuscatorSkipType]
	public enum DisqualifiedReason
	{
		REASON_CRASH,
		REASON_TIMEOUT,
		REASON_FLAGMISSED
	}

	public Button ButtonBack;

	public Button ButtonReplay;

	public Button ButtonRestart;

	public Button ButtonSettings;

	public DisqualifiedReason Reason;

	public Text TextReason;

	private AdMobPluginManager adManager;

	private bool adLayoutPending;

	private float pauseTime;

	protected bool AdRequested;

	/// <summary>
	/// Seconds of real time between Initialize and the race pause. For example, Initialize at 100
	/// pauses the race on the first update after 104.5.
	/// </summary>
	protected float RestartDelay = 4.5f;

	protected override void OnActivated(State state)
	{
		base.OnActivated(state);
		AdRequested = false;
	}

	protected override void OnBackRequested()
	{
		// If an ad is ready, AdRequested is set and the content is shown again. Otherwise the
		// profile is saved and the race start menu opens.
		if (CheckAdReady())
		{
			CanvasContent.Visible = true;
		}
		else
		{
			SaveProfileThen(GoToMenu, true);
		}
	}

	protected override void OnResume()
	{
		base.OnResume();
		// Lets the next UpdateOrdered offset the content by the ad height once.
		adLayoutPending = true;
	}

	public override void Deactivate()
	{
		base.Deactivate();
		pauseTime = 0f;
		AdRequested = false;
		State.Get<ModeGameRace>().SetPaused(false);
		State.Get<AdMobPluginManager>().SetVisible(false);
		State.Get<MenuBarManager>().ShowLast(this);
		adLayoutPending = false;
	}

	public override void Initialize()
	{
		base.Initialize();
		adManager = State.Get<AdMobPluginManager>();
		// Set before the request so UpdateOrdered keeps the ad visible from the first frame.
		AdRequested = true;
		adManager.SetVisible(true);
		adManager.RequestNewAd();
		SetLayout((GuiLayout)Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateGameRaceDisqualified", null));
		State.Get<MenuBarManager>().Register(this);
		SetupMenuBar();
		ButtonRestart.OnClick = OnRestartClicked;
		ButtonReplay.OnClick = OnReplayClicked;
		ButtonBack.OnClick = OnBackClicked;
		// In a private tournament, restart stays enabled only while the profile has starts left
		// for the current tournament.
		if (State.Get<ModeGameRace>().IsPrivateTournament)
		{
			ButtonRestart.SetEnabled(State.Get<ProfileManager>().CurrentProfile.StartsLeft(State.Get<ModeGameRace>().CurrentTournamentId) > 0);
		}
		ButtonSettings.OnClick = OnSettingsClicked;
		// The caption key is the control's qualified id plus a reason suffix. A Reason outside
		// these three cases leaves the caption unchanged.
		switch (Reason)
		{
		case DisqualifiedReason.REASON_CRASH:
			TextReason.SetCaption(StringTable.Translate(TextReason.GetQualifiedId() + ".Crash"));
			break;
		case DisqualifiedReason.REASON_TIMEOUT:
			TextReason.SetCaption(StringTable.Translate(TextReason.GetQualifiedId() + ".Timeout"));
			break;
		case DisqualifiedReason.REASON_FLAGMISSED:
			TextReason.SetCaption(StringTable.Translate(TextReason.GetQualifiedId() + ".FlagMissed"));
			break;
		}
		State.Get<Hud>().HideAllHudObjects();
		pauseTime = Global.RealtimeSeconds() + RestartDelay;
	}

	protected override bool CheckAdReady()
	{
		if (base.CheckAdReady())
		{
			AdRequested = true;
			return true;
		}
		return false;
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// Adds AdHeight to the current Y only once per pending flag. It waits for an enabled ad
		// with a positive height, retrying on each later update until then.
		if (adLayoutPending && adManager != null && adManager.Enabled && base.RootControl != null && adManager.AdHeight > 0)
		{
			CanvasContent.SetY(CanvasContent.GetBounds().y + adManager.AdHeight);
			adLayoutPending = false;
		}
		// Re-syncing on every update keeps the ad shown or hidden as AdRequested says, even if
		// something else changes its visibility.
		if (adManager != null && adManager.IsVisible() != AdRequested)
		{
			adManager.SetVisible(AdRequested);
		}
		ModeGameRace modeGameRace = State.Get<ModeGameRace>();
		// The IsPaused check makes the skier and race pause happen only once after the delay.
		if (!modeGameRace.IsPaused && Global.RealtimeSeconds() > pauseTime)
		{
			modeGameRace.RaceWorld.PauseSkiers();
			modeGameRace.SetPaused(true);
		}
	}

	protected virtual void HandleButtonClick(Button button)
	{
		// The content is hidden for any button, and only the settings button then re-enters
		// OnActivated with the options state.
		CanvasContent.Visible = false;
		if (button == ButtonSettings)
		{
			OnActivated(State.Get<StateGameOptions>());
		}
	}

	private void ShowReplayOrMenu(bool showReplay)
	{
		if (showReplay)
		{
			ModeGameRace modeGameRace = State.Get<ModeGameRace>();
			// Skiers are paused before the replay state receives the skier's session and the
			// race's rank info.
			modeGameRace.RaceWorld.PauseSkiers();
			StateGameRaceStartReplay stateGameRaceStartReplay = State.Get<StateGameRaceStartReplay>();
			stateGameRaceStartReplay.ReplayData = modeGameRace.RaceWorld.GetSkier().Session;
			stateGameRaceStartReplay.RankInfo = modeGameRace.RaceInfo.rankInfo;
			SwitchTo<StateGameRaceStartReplay>();
		}
		else
		{
			SwitchTo<StateGameRaceStartMenu>();
		}
	}

	private void Restart()
	{
		SwitchTo<StateGameRaceRestart>();
	}

	private void GoToMenu()
	{
		ShowReplayOrMenu(false);
	}

	private void OnRestartClicked(Button button)
	{
		// The restart and replay handlers run only through SaveProfileThen, after the profile
		// save.
		SaveProfileThen(DoRestart, true);
	}

	private void OnReplayClicked(Button button)
	{
		SaveProfileThen(DoReplay, true);
	}

	private void OnBackClicked(Button button)
	{
		OnBackRequested();
	}

	private void OnSettingsClicked(Button button)
	{
		// The open dialog is closed first; the click handling runs afterwards through the
		// callback.
		DialogService.CloseAndRun(this, delegate
		{
			HandleButtonClick(button);
		});
	}

	private void DoRestart()
	{
		Restart();
	}

	private void DoReplay()
	{
		ShowReplayOrMenu(true);
	}
}
