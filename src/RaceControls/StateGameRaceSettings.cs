/*
 * Chooses how a race reacts to crashes and missed flags: RaceRules disqualifies the racer through
 * the racing state, and NoRaceRules ignores both events. Create returns the strict rules only for
 * qualifying, tournament and private tournament races that are in the default game mode and do not
 * come from the tutorial. Unless p_ignoreRestriction is set, the race must also not be a replay.
 */
using Magic.Game.Common.User;
using Magic.Game.Common;

using UnityEngine;

namespace RaceControls
{
	public class RaceRules
	{
		protected StateGameRaceRacing Race;

		public RaceRules()
		{
			Race = State.Get<StateGameRaceRacing>();
		}

		public static RaceRules Create(GameMode p_gameMode, RaceType p_raceType, bool p_isFromTutorial, bool p_ignoreRestriction)
		{
			var dqOnCrash = p_raceType == RaceType.QUALIFYING || p_raceType == RaceType.TOURNAMENT || p_raceType == RaceType.PRIVATETOURNAMENT;
			if(!p_ignoreRestriction) dqOnCrash = dqOnCrash && !State.Get<ModeGameRace>().IsReplay;
			if (dqOnCrash) dqOnCrash = !p_isFromTutorial && p_gameMode == GameMode.DEFAULT;

			if (dqOnCrash) return new RaceRules();
			else return new NoRaceRules();
		}

		public virtual void Crash()
		{
			Race.Disqualify(StateGameRaceDisqualified.DisqualifiedReason.REASON_CRASH);
		}

		public virtual void FlagMissed(CheckpointEvent p_currentFlag)
		{
			Race.Disqualify(StateGameRaceDisqualified.DisqualifiedReason.REASON_FLAGMISSED);
		}
	}

	public class NoRaceRules : RaceRules
	{
		public NoRaceRules()
		{
		}

		public override void Crash()
		{

		}
		public override void FlagMissed(CheckpointEvent p_currentFlag)
		{

		}
	}
}
