/*
 * Drives the duel result screen shown over a paused race. On entry it builds a layout chosen by
 * duel type and pending challenges, wires the buttons, and fills in names, background and win
 * counts from the race's duel data. Buttons leave for the duel menu through StartDuel, start a
 * replay after saving the profile, or open the add-friend screen. With SkipToReplay set, the
 * replay starts by itself two seconds after setup, and leaving the state clears that flag.
 */
using App.Core;
using GameServerCalls;
using Magic.Game.Common.User;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using UnityEngine;

public class StateGameRaceDuelResult : StateGameMenuBar
{

	public Button ButtonHome;

	[OptionalField]
	public Button ButtonNextDuel;

	[OptionalField]
	public Button ButtonNewFriendDuel;

	[OptionalField]
	public Button ButtonNextFriendDuel;

	public Button ButtonAddFriend;
	public Button ButtonReplay;
	public Image ImageBackground;

	public Image ImageDuel;

	[OptionalField]
	public Label LabelInvitations;

	public Label LabelP1;
	public Label LabelP2;
	public Label LabelWinsP1;
	public Label LabelWinsP2;

	public bool SkipToReplay;
	
	public Canvas CanvasDuel;


	public StateGameRaceDuelResult()
	{
	}

	public override void OnExit()
	{
		// Cleared on exit so the next entry does not auto-start a replay unless the flag is set
		// again.
		SkipToReplay = false;
		State.Get<MenuBarManager>().ShowLast(this);
		base.OnExit();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		IsModal = true;
		// Pauses the race before the result layout is built.
		State.Get<ModeGameRace>().SetPaused(true);
		State.Get<MenuBarManager>().Register(this);

		SetupResultScreen();
	}

	public override void CanClose(ref bool canClose)
	{
		canClose = true;
	}

	/// <summary>
	/// Hands the duel menu a DuelInfo carrying the current race type and the next flag, then makes
	/// that menu the active child. It returns to the menu mode only when no loading screen is
	/// active.
	/// </summary>
	protected void StartDuel(bool next)
	{
		var duelInfo = new StateGameMenuDuel.DuelInfo(
			State.Get<ModeGameRace>().CurrentRaceType,
			next,
			false);
		
		StateGameMenuDuel stateGameMenuDuel = State.Get<StateGameMenuDuel>();
		
		stateGameMenuDuel.NextDuelInfo = duelInfo;
		
		State.Get<ModeGameMenu>().SetActiveChild(stateGameMenuDuel);

		if (!State.Get<StateLoading>().IsActive()) {
			State.Get<ModePlay>().ReturnToModeMenu();
		}
	}

	private void StartReplay()
	{
		// Also guards the delayed timer call, which can fire after the state has been left.
		if (!(Parent is State)) {
			return;
		}
		
		ModeGameRace modeGameRace = State.Get<ModeGameRace>();
		
		// Ghost timing is saved before the player's session is handed to the replay state.
		modeGameRace.RaceWorld.SaveGhostTiming();
		
		StateGameRaceStartReplay stateGameRaceStartReplay = State.Get<StateGameRaceStartReplay>();
		stateGameRaceStartReplay.ReplayData = modeGameRace.RaceWorld.GetPlayerSkier().Session;
		stateGameRaceStartReplay.RankInfo = modeGameRace.RaceInfo.rankInfo;
		
		SwitchTo<StateGameRaceStartReplay>();
	}
	
	
	private void SetupResultScreen()
	{
		bool isPublic = State.Get<ModeGameRace>().CurrentRaceType == RaceType.DUEL_PUBLIC;
		
		// Picks the layout variant: "public" for public duels, otherwise "private" plus "new" or
		// "next". For example, three pending challenges give "privatenext".
		string guiElement = !isPublic ? "private" : "public";
		
		int challengeCount = 0;
		if (!isPublic)
        {
			challengeCount = State.Get<StateGameMenuFriendDuel>().CountChallengesForOpponent();
			guiElement += challengeCount <= 0 ? "new" : "next";
		}

		SetLayout((GuiLayout)Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateGameRaceDuelResult", new System.Collections.Generic.List<string>
		{
			guiElement
		}));
		SetupMenuBar();
		
		if (LabelInvitations != null) {
			// Counts above 99 are capped in the caption, so 150 shows as "99+".
			LabelInvitations.SetCaption(string.Concat(string.Empty, (challengeCount > 99) ? "99+" : challengeCount.ToString()));
		}
		
		if (SkipToReplay) {
			// Hides the menu bar and schedules the replay two seconds later, without waiting for a
			// click.
			State.Get<MenuBarManager>().ShowBar(this, false);
			Timer.AddAfterSeconds(StartReplay, 2.0);
		}
		
		ButtonHome.OnClick = OnHomeClicked;
		ButtonReplay.OnClick = OnReplayClicked;
		// Replay is only clickable once the race world reports the race as started.
		ButtonReplay.SetEnabled(State.Get<ModeGameRace>().RaceWorld.IsRaceStarted());
		
		// Optional buttons exist only in some layout variants, so each one is null-checked before
		// wiring.
		if (ButtonNextDuel != null) {
			ButtonNextDuel.OnClick = OnNextDuelClicked;
		}
		
		if (ButtonNextFriendDuel != null) {
			ButtonNextFriendDuel.OnClick = OnNextFriendDuelClicked;
		}
		
		if (ButtonNewFriendDuel != null) {
			ButtonNewFriendDuel.OnClick = OnNewFriendDuelClicked;
		}
		
		if (ButtonAddFriend != null) {
			ButtonAddFriend.OnClick = OnAddFriendClicked;
		}
		
		RootControl.SetFocused(true);
		
		ModeGameRace modeGameRace = State.Get<ModeGameRace>();
		
		FriendDuelData duel = modeGameRace.Duel;
		
		CanvasDuel.Visible = State.Get<ModeGameRace>().Duel.IsActive;
		LabelP1.SetCaption(duel.OwnRecord.Nickname);
		LabelP2.SetCaption(duel.OpponentRecord.Nickname);

		ImageDuel.SetTexture(
			AssetBundleManager.LoadAssetForOwner(this,
			"Gui/Textures/BackgroundDuel" + (duel.IsHost ? "P1Wins.png" : "P2Wins.png")) as Texture2D);
		// Friend duels take counts from Played and Won, adding one on the host's P1 label or the
		// guest's P2 label. For example, a host with Played 2 sees 3.
		if (modeGameRace.CurrentRaceType == RaceType.DUEL_FRIEND) {
			if (duel.IsHost) {
				LabelWinsP1.SetCaption(string.Concat(string.Empty, (duel.Played + 1)));
				LabelWinsP2.SetCaption(string.Concat(string.Empty, duel.Won));
				return;
			}
			LabelWinsP1.SetCaption(string.Concat(string.Empty, duel.Played));
			LabelWinsP2.SetCaption(string.Concat(string.Empty, (duel.Won + 1)));
			return;

		} else {
			// Other duels use each record's Extra; only the host's own count gets one added.
			if (duel.IsHost) {
				LabelWinsP1.SetCaption((duel.OwnRecord.Extra + 1).ToString());
				LabelWinsP2.SetCaption(duel.OpponentRecord.Extra.ToString());
				return;
			}
				LabelWinsP1.SetCaption(duel.OwnRecord.Extra.ToString());
				LabelWinsP2.SetCaption(duel.OpponentRecord.Extra.ToString());
		}
	}

	private void AddOpponentAsFriend()
	{
		ModeGameRace modeGameRace = State.Get<ModeGameRace>();
		// Does nothing until the race world exists and is ready.
		if (modeGameRace.RaceWorld == null || !modeGameRace.RaceWorld.IsReady) {
			return;
		}
		string name = modeGameRace.Duel.OpponentRecord.Nickname;
		// The name must be set before the add-friend state opens.
		State.Get<StateAddFriends>().FriendName = name;
		Open<StateAddFriends>();
	}

	private void OnHomeClicked(Button button)
	{
		// Home passes false; the three next and new duel buttons pass true.
		StartDuel(false);
	}

	private void OnReplayClicked(Button button)
	{
		// Starts the replay only after the profile save step.
		SaveProfileThen(new System.Action(StartReplay), true);
	}

	private void OnNextDuelClicked(Button button)
	{
		StartDuel(true);
	}

	private void OnNextFriendDuelClicked(Button button)
	{
		StartDuel(true);
	}

	private void OnNewFriendDuelClicked(Button button)
	{
		StartDuel(true);
	}

	private void OnAddFriendClicked(Button button)
	{
		AddOpponentAsFriend();
	}
}
