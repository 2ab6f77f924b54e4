/*
 * Base trigger whose hooks do nothing, so subclasses override only the events they need.
 * Initialize caches the config entry, the numeric id, the shared race mode and achievement
 * manager, and a mobile-platform flag. SetRaceTick stores the current run and calls Reset, which
 * clears the one-shot hasTriggered flag.
 */
using RaceControls;
using UnityEngine;
using App.Core;
using Skiing;
using Magic.Game.Common.User;

[ObfuscatorSkipTypeAttribute(Wild="AchievementTri*", Fields = false, Properties = false, Methods = false, Comment = "Class is instantiated by composed name, so everything but the class name can be obfuscated")]
public class AchievementTri
{
	protected ModeGameRace raceMode;
	protected SkierRun raceTick;
	protected AchievementManager achievementManager;
	protected XmlAppTriggeredAchievement triggerData;
	/// <summary>
	/// One-shot guard for triggers that would otherwise award on every update; Reset clears it.
	/// </summary>
	protected bool hasTriggered;

	protected int triggerId;
	protected bool isMobile;

	public AchievementTri()
	{}

	public virtual void Initialize(XmlAppTriggeredAchievement xml)
	{
		// On null input the method returns before caching anything, so triggerData, raceMode and
		// achievementManager stay null.
		if(xml == null)
		{
			Global.LogCategoryError(LogCat.ACHIEVEMENTS, "Achievement xml is null", null);
			return;
		}
		triggerData = xml;
		triggerId = Global.ParseIntOrDefault(triggerData.Id, 0, 10);

		raceMode = State.Get<ModeGameRace>();
		achievementManager = State.Get<AchievementManager>();
		raceTick = null;
		hasTriggered = false;
		isMobile = Global.CurrentMagicPlatform() == MagicPlatform.MOBILE;
	}

	public virtual void Reset()
	{
		hasTriggered = false;
	}

	public void SetRaceTick(SkierRun skierRun)
	{
		raceTick = skierRun;
		// Reset runs each time the observer passes a run, so subclass counters kept in Reset
		// restart with every run.
		Reset();
	}

	public virtual void OnCrashEvent(ResetEvent resetEvent) {}
	public virtual void OnJesterEvent(ScoreEvent scoreEvent) {}

	public virtual bool IsConditionMet()
	{
		// True only while a run exists, its skier is not stopped, and the race world and its clock
		// exist. Speed-based subclasses call this first so that they can read raceTick safely.
		return raceTick != null && !((SkierBase)raceTick).IsStopped() && raceMode != null && raceMode.RaceWorld != null && raceMode.RaceWorld.GetClock() != null;
	}

	public virtual void OnSplitEvent(CheckpointEvent checkpointEvent) {}
	public virtual void OnLapEvent(StateEvent stateEvent) {}
	public virtual void OnFlagEvent(ReplayEventInfo replayEvent) {}
	public virtual void OnRaceFinished(PauseEvent pauseEvent) {}

	public virtual void OnStateTransition(ControlNode anchor, ControlNode fscreen) {}

	public virtual void OnEvent(object o) {}
}
