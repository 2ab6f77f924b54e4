using App.Core;
using Achievements2;
using Magic.Game.Common.User;

/// <summary>Starts a new game on the server before the race (the credit ran out or the race is over): asks for a new
/// game of the track or tournament (NewGameCommand) through the network transfer; with its game id and time the race
/// starts with the ghosts that wait for it, without it the player is back at the start menu.</summary>
public class StateGameRaceNewGame : State
{
	public override void OnEnter()
	{
		base.OnEnter();

		ModeGameRace mgr = GetProperty<ModeGameRace>();
		NewGameCommand command;
		// Tournaments ask for a game by tournament id; every other race type asks by track,
		// weather and game mode.
		if (mgr.CurrentRaceType == RaceType.TOURNAMENT || mgr.CurrentRaceType == RaceType.PRIVATETOURNAMENT)
		{
			command = new NewGameCommand((State)null, mgr.CurrentTournamentId, mgr.CurrentRaceType == RaceType.PRIVATETOURNAMENT);
		}
		else
		{
			command = new NewGameCommand((State)null, mgr.CurrentTrackId, (int)mgr.CurrentWeather, mgr.CurrentGameMode);
		}
		GetProperty<StateNetworkTransfer>().AddCommand(command);
		Open<StateNetworkTransfer>();
	}

	public override void OnChildChanged(ControlNode child)
	{
		base.OnChildChanged(child);

		StateNetworkTransfer transfer = child as StateNetworkTransfer;
		// Only the network transfer's change is handled here; other children are ignored.
		if (transfer == null)
		{
			return;
		}

		NewGameCommand command = transfer.FindCommand<NewGameCommand>();
		// Without the command's result there is no game id to race on, so the player goes back to
		// the start menu.
		if (transfer.HadError || command == null)
		{
			SetDesiredState<StateGameRaceStartMenu>();
			return;
		}

		ModeGameRace mgr = GetProperty<ModeGameRace>();
		// The credit is set before the racing state is entered, because its OnEnter reads
		// CreditExpireTimestamp for the online time limit.
		mgr.SetCredit(command.GameId, command.Duration);
		mgr.RaceWorld.ForwardSkierInput(command.GameId);  // the player's skier, made at the start menu, races on this credit
		mgr.RaceInfo.isFinished = false;
		mgr.RaceInfo.CommitPending();
		SetDesiredState<StateGameRaceRacing>();
	}
}
