using RaceControls;
using Skiing;
using Magic.Game.Common.User;

public class AchievementTriUnlucky : AchievementTri
{
	public AchievementTriUnlucky()
	{}
	
	public override void OnCrashEvent(ResetEvent resetEvent)
	{
		base.OnCrashEvent(resetEvent);
		
		if(raceMode.CurrentGameMode == GameMode.MINIMODE_ROWDY) 
		{
			return;
		}
		// Fires only when NextFlagIndex equals flags.Count at the crash; the casts throw unless
		// raceTick is a SkierBase.
		if(((SkierBase)raceTick).GetData().NextFlagIndex() == ((SkierBase)raceTick).GetData().flags.Count)
		{
			achievementManager.TriggerAchievement(triggerId, null);
		}
	}
}
