/*
 * Counts flagged lap events and awards each time the count reaches TriggerAtValue, then starts
 * counting again.
 */
using RaceControls;

public class AchievementTriGroundhogDay : AchievementTri
{
	int mCounter = 0;

	public AchievementTriGroundhogDay()
	{
	}
	
	public override void OnLapEvent(StateEvent stateEvent)
	{
		base.OnLapEvent(stateEvent);
	
		if(stateEvent.Flagged)
		{
			mCounter++;
		}
		
		// Checked on every lap event, including unflagged ones.
		if(mCounter == triggerData.TriggerAtValue)
		{
			achievementManager.TriggerAchievement(triggerId, null);
			mCounter = 0;
		}
	}

	public override void Reset()
	{
		base.Reset();
		mCounter = 0;
	}
}
