/*
 * Overrides the race-finished hook by passing the event straight to the base implementation.
 */
using UnityEngine;
using RaceControls;
using Magic.Game.Common.User;

public class AchievementTriChampion : AchievementTri
{
	public AchievementTriChampion()
	{
	}
	
	public override void OnRaceFinished(PauseEvent pauseEvent)
	{
		base.OnRaceFinished(pauseEvent);
	}
}
