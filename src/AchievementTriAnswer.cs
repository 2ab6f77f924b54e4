/*
 * Awards when the race finishes and the run's physics object is an AvatarData whose startingNumber
 * equals the configured TriggerAtValue.
 */
using RaceControls;
using Avatars;

public class AchievementTriAnswer : AchievementTri
{
	public AchievementTriAnswer()
	{
	}

	public override void OnRaceFinished(PauseEvent pauseEvent)
	{
		base.OnRaceFinished(pauseEvent);
		
		AvatarData avatar = raceTick.Session.Physics as AvatarData;
		if(avatar != null && avatar.startingNumber == triggerData.TriggerAtValue)
		{
			achievementManager.TriggerAchievement(triggerId, null);
		}
	}
}
