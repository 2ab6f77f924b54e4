/*
 * Adds mobile behavior to the racing state: HUD touch and button actions, tilt-camera handling, a
 * control hint, and in-app-billing extras. OnEnter caches the mobile HUD, which UpdateOrdered then
 * polls every frame; so OnEnter must run before updates. A control hint opens for non-replay races
 * and closes when the race starts or pauses. On billing editions, submitting stats credits race
 * meters, and owning the decryptor product queues one notification on entry.
 */
using System;
using App.Controls;
using App.Core;
using Magic.Game;
using Magic.Game.Common.User;
using Magic.Gui;
using Magic.Gui.Unity.Controls;
using RaceControls;
using Skiing;
using UnityEngine;

public class StateGameMobileRaceRacing : StateGameRaceRacing
{

    #region Fields

    private bool RestartKeyPressed;
    private MobileHud hudMobile;
    /// <summary>
    /// Set from product ownership in OnEnter and cleared once the notification is handled, and
    /// again on exit, so it is shown at most once per entry.
    /// </summary>
    private bool showDecryptorAcquired;

    #endregion

    #region Constructors

    public StateGameMobileRaceRacing()
    {
    }

    #endregion

    #region Methods

    protected override void SubmitRaceStats()
    {
    	base.SubmitRaceStats();
    	
    	XmlGameEdition edition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
        if (edition.InAppBilling)
        {
        	if (this.RaceMode != null && this.RaceMode.RaceWorld != null)
        	{
		        RaceGameData race = this.RaceMode.RaceWorld.GetSkier().Session;
		        // Converts the session's total distance to meters by multiplying by 1000: a total
		        // of 3 becomes 3000 meters.
		        int meters = race.TotalDistance() * 1000;
		        State.Get<EconomyManager>().AddRaceMeters(meters);
		    }
		    else
		    {
		    	Global.LogWarning("2", null);
		    }
        }
    }
    
    /////////////////////////////////////////////////////////////////////////////

    protected override float GetTimeScale()
    {
        // Returns 0 for every call.
        return 0;
    }
    
    /////////////////////////////////////////////////////////////////////////////
    
    protected override void PauseRace()
    {
        // Any open control hint is closed before pausing; StartRace does the same before starting.
        if (this.findChild(node => node is StateGameMobileRaceControlHint) != null)
        {
            this.LeaveState(State.Get<StateGameMobileRaceControlHint>());
        }

        base.PauseRace();
    }
    
    /////////////////////////////////////////////////////////////////////////////

    private void ShowDecryptorNotification()
    {
        if (showDecryptorAcquired)
        {
            RaceGameData racePlayer = null;
            
	        // Takes the first skier whose updateRank flag is false and uses that skier's race data
	        // for the notification.
	        for(int k = 0; k < this.RaceMode.RaceInfo.SkierCount(); k++)
	        {
	        	var raceInfo = this.RaceMode.RaceInfo.GetSkier(k);
	        	
	        	if(!raceInfo.updateRank)
	        	{
	        		racePlayer = raceInfo.race;
	        		break;
	        	}
	        }
            
            if (racePlayer != null && racePlayer.GetTrack() != null)
            {
                int ski = racePlayer.GetTrack().FirstValue;
                int position = racePlayer.GetTrack().ThirdValue;
                int uniqueID = racePlayer.GetTrack().SecondValue;
                // The code string is First-Second-Third from the track: values 4, 17 and 2 give
                // "4-17-2", which replaces %ski% in the description.
                string trackCode = (ski + "-" + uniqueID + "-" + position);


                string name = racePlayer.Info.Nickname;

                StateNotificationPopup notification = State.Get<StateNotificationPopup>();
                
                var msg = new StateNotificationPopup.NotificationEntry();
                msg.title = StringTable.Translate("StateNotificationPopup.LabelTitle.Decryptor");
                msg.description = StringTable.Translate("StateNotificationPopup.TextDesc.Decryptor");
                msg.description = msg.description.Replace("%name%", name);
                msg.description = msg.description.Replace("%ski%", trackCode);
                msg.iconPath = StringTable.Translate("StateNotificationPopup.IconPath.Decryptor");
                
                notification.EnqueueEntry(msg);
            }
            // Cleared whether or not a notification was queued, so a missing skier or track does
            // not cause a retry.
            showDecryptorAcquired = false;
        }
    }
    
    /////////////////////////////////////////////////////////////////////////////

    public override void OnExit()
    {
        showDecryptorAcquired = false;
        base.OnExit();
    }

    /////////////////////////////////////////////////////////////////////////////

    public override void OnEnter()
    {
        base.OnEnter();
        showDecryptorAcquired = false;
        
        XmlGameEdition edition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
        if (edition.InAppBilling)
        {        	
        	// Only billing editions check ownership; in other editions the flag stays false and
        	// nothing is shown.
        	showDecryptorAcquired = State.Get<EconomyManager>().IsProductOwned("Decryptor");
        }
    	
    	this.ShowDecryptorNotification();
        
        this.hudMobile = (State.Get<Hud>() as MobileHud);
        // The tilt camera is turned on only when the controls are a ControlSchemeManager with a
        // tilted camera whose ResetSent result is TiltSteering, and only outside replays.
        if (this.RaceMode.LiveControls is ControlSchemeManager && ((ControlSchemeManager)this.RaceMode.LiveControls).IsCameraTilted() && ((ControlSchemeManager)this.RaceMode.LiveControls).ResetSent() is TiltSteering)
        {
            MobileTiltCam componentInChildren =  this.RaceMode.RaceWorld.cameraObject.GetComponentInChildren<MobileTiltCam>();
            if (componentInChildren != null && !this.RaceMode.IsReplay)
            {
                componentInChildren.Enabled = true;
            }
        }
        
        if (!this.RaceMode.IsReplay)
        {
            this.Open<StateGameMobileRaceControlHint>();
        }
        
        if (this.RaceMode.IsReplay)
        {
            // Replays start at speed step 1, and the HUD label shows that step followed by "x".
            this.SpeedIndex = 1;
            var hudMobile = (State.Get<Hud>() as MobileHud);
            hudMobile.ReplayView.TextSpeed.text = this.SpeedSteps[this.SpeedIndex]+"x";
        }
    }
    

    protected override void ChangeSpeed(bool lookBehind)
    {
        // When Unity's time scale is zero the game is frozen, so replay speed changes are ignored.
        if (Time.timeScale == 0)
        {
            return;
        }
        
        base.ChangeSpeed(lookBehind);
    }
                                                                        
    /////////////////////////////////////////////////////////////////////////////

    public override void HandleMessage(object callback, ref bool isBusy)
    {
        base.HandleMessage(callback, ref isBusy);
        // When the controls screen closes, the tilt camera is enabled again from the current
        // scheme, because the player may have switched steering or camera tilt.
        if (callback is StateGameMobileRaceControls.ControlsClosedNotice && this.RaceMode.LiveControls != null)
        {
            ControlSchemeManager liveControls = this.RaceMode.LiveControls as ControlSchemeManager;
            MobileTiltCam componentInChildren = this.RaceMode.RaceWorld.cameraObject.GetComponentInChildren<MobileTiltCam>();
            
            if (componentInChildren != null && !this.RaceMode.IsReplay)
            {
                bool isEnabled = liveControls.ResetSent() is TiltSteering && liveControls.IsCameraTilted();
                componentInChildren.Enabled = isEnabled;
            }
        }
    }
    
    /////////////////////////////////////////////////////////////////////////////

    public override void StartRace()
    {
        if (this.findChild(node => node is StateGameMobileRaceControlHint) != null)
        {
            this.LeaveState(State.Get<StateGameMobileRaceControlHint>());
        }
   		 
        base.StartRace();
    }
    
    /////////////////////////////////////////////////////////////////////////////

    public override void UpdateOrdered()
    {
        // Editor-only: pressing R restarts a non-replay race and returns early, so the HUD and
        // base update are skipped for that frame.
        if (Application.isEditor)
        {
            if (!this.RaceMode.IsReplay && Input.GetKeyDown(KeyCode.R) && !this.RestartKeyPressed)
            {
                this.RestartKeyPressed = true;
                this.RestartRace();
                return;
            }
            this.RestartKeyPressed = false;
        }
        
        
        switch (this.hudMobile.UpdateFinishedFlag())
        {
            case MobileHud.HudAction.Touch:
				this.PauseRace();
                break;
            case MobileHud.HudAction.CameraButton:
            {
                // Flips the first-person setting, switches the camera to match, and stores the new
                // value in the user config.
                bool firstPerson = !this.UserConfig.FirstPerson;
                this.RaceMode.RaceWorld.DelegateSetCamera(firstPerson ? CameraRig.CameraType.CAM_FIRST_PERSON : CameraRig.CameraType.CAM_THIRD_PERSON);
                this.UserConfig.FirstPerson = firstPerson;
            }
                break;
            case MobileHud.HudAction.ReplayNext:
                // ReplayNext passes true and ReplayPrevious passes false; both return early while
                // time is frozen.
                this.ChangeSpeed(true);
                break;
            case MobileHud.HudAction.ReplayPrevious:
                this.ChangeSpeed(false);
                break;
        }
        
        // HUD actions are handled before the base update runs each frame.
        base.UpdateOrdered();
    }

    #endregion
}
