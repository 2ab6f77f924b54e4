/*
 * Builds one achievement trigger object per configured triggered achievement and passes game
 * messages, ordered updates, race runs, race events and screen transitions on to every trigger.
 * Start must run first, because it creates mTriggers, which every other method iterates.
 * mIsLocalRace is the shared gate: it is refreshed from ModeGameRace.IsReplay on start, on each
 * race run and on each state change, and it stops message, update, event and transition forwarding
 * while a replay plays. OnRaceTick forwards without checking the gate.
 */
using Skiing;
using RaceControls;
using App.Core;
using App.Configuration;
using System.Collections.Generic;
using System;

public class AchievementObserver : State
{
	private List<AchievementTri> mTriggers;
	private bool mIsLocalRace;
	private ModeGameRace mGameRaceMode;

	public AchievementObserver()
	{}

	public override void Start()
	{
		base.Start();
		Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "enabling achievement observer");
		this.mGameRaceMode = State.Get<ModeGameRace>();
		
		IsLocalRace();
		mTriggers = new List<AchievementTri>();
		List<XmlAppTriggeredAchievement> triggers = AppConfig2.GetSection<XmlAppSectionAchievements>().GetAllTriggered();
		if(triggers != null)
		{
			foreach(XmlAppTriggeredAchievement trigger in triggers)
			{
				string classname = trigger.Class;
				if(string.IsNullOrEmpty(classname))
				{
					classname = trigger.Name;
				}
				// The trigger class name is "AchievementTri" plus Class, or plus Name when Class
				// is empty. For example, Class "Dog" gives AchievementTriDog, and an empty Class
				// with Name "Explorer" gives AchievementTriExplorer.
				classname = "AchievementTri" + classname;
				// Type.GetType with an unqualified name searches only the calling assembly and
				// mscorlib, so trigger classes must be declared there without a namespace.
				Type triggerType = Type.GetType(classname);
				AchievementTri achievement = triggerType != null ? (AchievementTri)Activator.CreateInstance(triggerType) : null;
				// A name that resolves to no type is logged and skipped, so the other triggers
				// still load.
				if(achievement == null)
				{
					Global.LogError("AchievementObserver: could not instantiate class " + classname, null);
					continue;
				}
				achievement.Initialize(trigger);
				mTriggers.Add(achievement);
			}
		}
	}

	public override void HandleMessage(object obj, ref bool pass)
	{
		base.HandleMessage(obj, ref pass);
		// Uses the gate value from the most recent refresh; this method does not refresh it.
		if(!mIsLocalRace) return;
		foreach (AchievementTri tri in mTriggers)
		{
			tri.OnEvent(obj);
		}
	}

	public override void UpdateOrdered() 
	{
    base.UpdateOrdered();
    if(!mIsLocalRace) return;
    foreach (AchievementTri tri in mTriggers)
    {
      // The returned bool is discarded; subclasses award from inside IsConditionMet.
      tri.IsConditionMet();
    }
	}

	public void OnRaceTick(SkierRun raceTick)
	{
		// Refreshes the gate, then hands the run to each trigger; SetRaceTick also resets per-run
		// trigger state.
		IsLocalRace();
		foreach (AchievementTri tri in mTriggers)
		{
			tri.SetRaceTick(raceTick);
		}
	}

	public void OnGameEvent(RaceEventBase info)
	{
		if(!mIsLocalRace) return;
		foreach (AchievementTri tri in mTriggers)
		{
			// Each event reaches at most one hook, chosen by the first type test that matches, so
			// reordering the chain matters if these event types derive from one another.
			if(info is ResetEvent) tri.OnCrashEvent(info as ResetEvent);
			else if(info is CheckpointEvent) tri.OnSplitEvent(info as CheckpointEvent);
			else if(info is ScoreEvent) tri.OnJesterEvent(info as ScoreEvent);
			else if(info is PauseEvent) tri.OnRaceFinished(info as PauseEvent);
			else if(info is ReplayEventInfo) tri.OnFlagEvent(info as ReplayEventInfo);
			else if(info is StateEvent) tri.OnLapEvent(info as StateEvent);
		}
	}

	public void OnStateChanged(ControlNode anchor, ControlNode fscreen)
	{
		if(!IsLocalRace()) return;
		foreach (AchievementTri tri in mTriggers)
		{
			tri.OnStateTransition(anchor, fscreen);
		}
	}
	
	/// <summary>
	/// Also writes mIsLocalRace and logs the value on every call, not only when callers use the
	/// result.
	/// </summary>
	private bool IsLocalRace()
	{
		mIsLocalRace = !mGameRaceMode.IsReplay;
		Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "achievement checker running = " + mIsLocalRace);
		return mIsLocalRace;
	}
}
