/*
 * Awards on an invalid score event whose Lap is the last index of flagTimes while the run's speed
 * is negative.
 */
using RaceControls;
using Skiing;

public class AchievementTriJester : AchievementTri
{
	public AchievementTriJester()
	{
	}

	public override void OnJesterEvent(ScoreEvent scoreEvent)
	{
		if(scoreEvent.IsValid == false &&
		   scoreEvent.Lap == ((SkierBase)raceTick).GetData().flagTimes.Count - 1 && 
		   raceTick.GetSpeed() < 0) // backwards
		{
			achievementManager.TriggerAchievement(triggerId, null);
		}
	}
}
