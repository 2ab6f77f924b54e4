using System;
using UnityEngine;
using Achievements2;
using App.Core;
using Magic.Game.Common.User;

// A validation run of one track: the admin logs in, the unchecked games of the track are fetched, each is replayed
// (BeginValidation, UpdateRace until the replay is over) and its verdict sent (SubmitValidation), then the next one.
public abstract class ModeValidation : ModeRace
{
	public enum gS
	{
		LOGIN,
		FETCH,
		aQc,
		aQD,
		SEND,
		aQC,
		DONE
	}

	public string AdminUser;
	public string AdminPass;
	// replays and judges, but sends no verdict
	public bool TestMode;
	// a disqualified game is left unchecked on the server
	public bool KeepDisqualified;
	public int QualifiedMinPosition;
	public int QualifiedMaxPosition;
	public int MaxLevel;
	public int MaxQuantity;

	// the last fetched list of unchecked games, the index of the one under validation and the quantity to fetch next
	protected GetUncheckedGamesCommand apY;
	protected int apx;
	protected int apZ;
	protected gS aQA;

	public abstract void BeginValidation(GetUncheckedGamesCommand.UncheckedGame game);

	public abstract void CreateRaceWorld();

	public abstract void UpdateRace();

	public abstract void SubmitValidation();

	public override void SetupRace()
	{
		CreateRaceWorld();
	}

	public override void Initialize()
	{
		// base.Initialize overwrites CurrentGameMode, so the scene's mode must be read before it
		// and put back after it.
		GameMode sceneMode = CurrentGameMode;  // the scene's game mode (ModeRace's Initialize starts a race in DEFAULT)
		base.Initialize();
		CurrentGameMode = sceneMode;
		apY = null;
		apx = 0;
		// The first fetch asks for MaxQuantity games; apZ is also the quantity used by every later
		// fetch.
		apZ = MaxQuantity;
		LoadTrack();
	}

	// the track is loaded and set up (LoadTrack's InitScene): the admin logs in
	protected override void OnSceneInitialized()
	{
		SendLogin();
	}

	public virtual void LoadTrack()
	{
		Global.LogInfo("validation of track " + CurrentTrackName + ", weather " + CurrentWeather + ", mode " + CurrentGameMode, null);
	}

	protected virtual void SendLogin()
	{
		aQA = gS.LOGIN;
	}

	protected void FetchUncheckedGames()
	{
		aQA = gS.FETCH;
		// A negative tournament id selects the track query, keyed by track, weather and game mode.
		if (CurrentTournamentId > -1)
		{
			apY = new GetUncheckedGamesCommand(this, CurrentTournamentId, QualifiedMinPosition, QualifiedMaxPosition, MaxLevel, apZ);
		}
		else
		{
			apY = new GetUncheckedGamesCommand(this, CurrentTrackId, (int)CurrentWeather, QualifiedMinPosition, QualifiedMaxPosition, MaxLevel, apZ, CurrentGameMode);
		}
		// The command is queued before the transfer state opens, so it is part of the transfer
		// that the open starts.
		Get<StateNetworkTransfer>().AddCommand(apY);
		Open<StateNetworkTransfer>();
	}

	protected void ValidateNext()
	{
		// A missing list, an empty list or an index past its end all end the run.
		if (apY == null || apx >= apY.UncheckedGames.Count)
		{
			Global.LogInfo("validation finished, no unchecked games left", null);
			aQA = gS.DONE;
			return;
		}
		BeginValidation(apY.UncheckedGames[apx]);
	}

	// the admin's session lives on the transfer that logged in: it stays the one transfer of the run (not made anew)
	public override void OnChildFinished(ControlNode child)
	{
		// A finished transfer is handled like a change and never reaches base.OnChildFinished.
		if (child is StateNetworkTransfer) OnChildChanged(child); else base.OnChildFinished(child);
	}

	public override void OnChildChanged(ControlNode child)
	{
		base.OnChildChanged(child);
		if (!(child is StateNetworkTransfer))
		{
			return;
		}
		StateNetworkTransfer transfer = (StateNetworkTransfer)child;
		// Only LOGIN, FETCH and SEND react to a transfer. A login or fetch error ends the run, and
		// DONE has no case here or in UpdateOrdered, so nothing follows it.
		switch (aQA)
		{
			case gS.LOGIN:
				if (transfer.HadError)
				{
					Global.LogError("validation: admin login failed", null);
					aQA = gS.DONE;
					return;
				}
				FetchUncheckedGames();
				break;
			case gS.FETCH:
				if (transfer.HadError)
				{
					Global.LogError("validation: fetching the unchecked games failed", null);
					aQA = gS.DONE;
					return;
				}
				ValidateNext();
				break;
			case gS.SEND:
				if (KeepDisqualified)
				{
					// the games kept unchecked stay before the next one: the list is fetched anew, which the one sent has left
					FetchUncheckedGames();
					// FetchUncheckedGames has already replaced apY, so apx now indexes the new
					// list.
					apx--;
					break;
				}
				ValidateNext();
				break;
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		switch (aQA)
		{
			case gS.aQc:
				UpdateRace();
				break;
			// The state moves to SEND before SubmitValidation, so the transfer it causes is
			// handled as a send.
			case gS.aQD:
				aQA = gS.SEND;
				SubmitValidation();
				break;
			case gS.aQC:
				// the game just judged stays unchecked: fetch one more, the first not judged yet comes after it
				FetchUncheckedGames();
				apx = apZ - 1;
				break;
		}
	}

	public override void Cleanup()
	{
		apY = null;
		apx = 0;
		// The state is set to DONE before base.Cleanup, so any late transfer callback or update
		// finds no case and does nothing.
		aQA = gS.DONE;
		base.Cleanup();
	}
}
