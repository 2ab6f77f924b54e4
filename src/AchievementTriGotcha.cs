/*
 * Runs when a two-skier parallel race finishes. It finds the opponent's entry and compares both
 * skiers' final times for each of the two rounds, awarding when both round comparisons hold.
 */
using RaceControls;
using Skiing;
using Magic.Game.Common.User;

public class AchievementTriGotcha : AchievementTri
{
	public AchievementTriGotcha()
	{}

	public override void OnRaceFinished(PauseEvent pauseEvent)
	{
		base.OnRaceFinished(pauseEvent);
		
		bool parallel = raceMode.RaceInfo.SkierCount() == 2;
		if(raceMode.CurrentTrackTypeIsParallel && parallel)
		{
		   int myID = raceMode.RaceWorld.GetCurrentSkierIndex();
		   RaceInfo.SkierRank port;
		   port = raceMode.RaceInfo.GetSkier(1);
		   // Takes skier 1 as the opponent unless that entry is the current skier, in which case
		   // skier 0 is used.
		   if(port.skierId == myID)
		   {
			   port = raceMode.RaceInfo.GetSkier(0);
		   }
		   
		   RaceGameData portRaceRun = port.race;
		   RaceGameData myRaceRun = raceTick.Session;
		   
		   // Both runs must have exactly two rounds, or no comparison is made.
		   if(myRaceRun.rounds.Count == 2 && portRaceRun.rounds.Count == 2)
		   {
				// With a Pending result, the player needs round 1 ≥ opponent and round 2 <
				// opponent; otherwise round 1 ≤ and round 2 >. For example, when not pending,
				// 50000 vs 51000 then 49000 vs 48000 satisfies both.
				bool tOfRun1 = ((SkierBase)raceTick).GetData().GetResultKind() == MiniModeBase.ResultKind.Pending ? myRaceRun.rounds[0].finalTime >= portRaceRun.rounds[0].finalTime : myRaceRun.rounds[0].finalTime <= portRaceRun.rounds[0].finalTime;
				bool tOfRun2 = ((SkierBase)raceTick).GetData().GetResultKind() == MiniModeBase.ResultKind.Pending ? myRaceRun.rounds[1].finalTime < portRaceRun.rounds[1].finalTime : myRaceRun.rounds[1].finalTime > portRaceRun.rounds[1].finalTime;

				if(tOfRun1 && tOfRun2)
				{
					achievementManager.TriggerAchievement(triggerId, null);
				}
			}
		}
	}
}
