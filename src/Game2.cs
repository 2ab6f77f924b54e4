/*
 * Top-level game state that wires platform plugins and managers in Initialize, polls pending pts
 * while running, and tears down ads and notifications on exit. UpdateOrdered accumulates app time
 * and calls NotifyPendingPts every 30 seconds, or at once when CheckPendingPts flips, but only
 * while CheckPendingPts is true. NotifyPendingPts drops entries that have ended and shows one
 * popup per running entry. When server sync starts, the calendar and notification states are
 * queued unless RealtimeSinceLastCalendar is above 0.
 */
using System;
using UnityEngine;
using App.Core;
using AppConfig;
#pragma warning disable 
public class Game : MagicGame
{
	public const string TRACKINGEVENT_LOADTRACK = "loadtrack";

	public const string TRACKINGEVENT_MENU_ENTERED = "menu";

	public const string TRACKINGEVENT_RACESTARTMENU = "racestartmenu";

	public const string TRACKINGEVENT_RACESTARTREPLAY = "racestartreplay";

	public const string TRACKINGEVENT_SHOP = "shop";

	public const string TRACKINGEVENT_TRACKSELECTION = "trackselection";

    private const float PendingPtsCheckInterval = 30f;

    public IabManager IabManager;

    public float SessionRaceTime;

    float lastUpdateTime;
    float updatePtCounter;
	
	
	OfflineProfileManager offlineProfileManager;
	public bool CheckPendingPts;
	
	private bool oldCheckPendingPts;

    public override string ProfileExchangeServer
    {
        get { return "http://192.168.1.8:8000/sc15m/server"; }
    }
	
	/// <summary>
	/// Deactivates the ad manager, drains scheduled notifications and destroys ads before the base
	/// exit. Billing is persisted afterwards only when an IabManager was assigned.
	/// </summary>
	public override void OnExit()
    {
        Parent.Deactivate(State.Get<AdManagerIga>());
        StateScheduleNotifications schedulerNotifications = State.Get<StateScheduleNotifications>();
        schedulerNotifications.DrainSchedule();
        State.Get<AdMobPluginManager>().DestroyAd();
        base.OnExit();
        if (IabManager != null)
        {
            IabManager.PersistBilling();
        }
    }
	
	
	protected override void OnLateEnable ()
	{
		base.OnLateEnable ();
        ControlNode.GetRoot().Activate(State.Get<AdManagerIga>());
	}
	
	
	//check pending pts
	public void NotifyPendingPts()
	{
		XmlGameOfflineProfile profile = (XmlGameOfflineProfile) offlineProfileManager.CurrentProfile;
		DateTime now = DateTime.Now;
		
		// Walks backwards so that RemoveAt does not shift entries still to be visited.
		for (int i = profile.PendingPts.Count-1; i>=0 ;i--)
		{
		    XmlGameOfflineProfile.PendingPt pt = profile.PendingPts[i];
			
			// StartTimestamp is milliseconds since the Unix epoch, treated as UTC and converted to
			// local time for comparison with DateTime.Now; Duration is in seconds.
			DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds(pt.StartTimestamp).ToLocalTime();
			DateTime end = start.AddSeconds(pt.Duration);
			
			if (end < now)
			{
				profile.PendingPts.RemoveAt(i);
				continue;
			}
			
			// Notified makes each running entry pop up only once; SaveConfig below persists the
			// flag.
			if (now >= start && now < end && !pt.Notified)
			{
				//send notification
				StateNotificationPopup.NotificationEntry param = new StateNotificationPopup.NotificationEntry();
				param.title = StringTable.Translate("StateNotificationPopup.LabelTitle.PtRunning");
				param.description = StringTable.Translate ("StateNotificationPopup.TextDesc.PtRunning");
				
				
				//time
				long diff = System.Math.Abs((end - now).Ticks );
				var span = new System.TimeSpan(diff);
				String h = span.Hours.ToString ("00");
				String m = span.Minutes.ToString ("00");
				String s = span.Seconds.ToString ("00");
				String time = string.Format ("{0}:{1}:{2}", h, m, s);
				
				param.title = param.title.Replace ("%name%", pt.GroupName);
				param.description = param.description.Replace ("%time%", time);
				param.iconPath = StringTable.Translate ("StateNotificationPopup.IconPath.PtRunning");
				State.Get<StateNotificationPopup>().EnqueueEntry (param);
				pt.Notified=true;			
			}
		}
		
		// Saves on every call, even when nothing was removed or notified.
		offlineProfileManager.SaveConfig();		
	}

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // On the first update lastUpdateTime is 0, so delta is the whole app time so far.
        float delta = Global.AppTimeSeconds() - lastUpdateTime;
        lastUpdateTime = Global.AppTimeSeconds();
        updatePtCounter += delta;

        // True for one update after CheckPendingPts changes in either direction, which forces a
        // check without waiting 30 seconds.
        bool doCheck = ((oldCheckPendingPts) != (CheckPendingPts));
        oldCheckPendingPts = CheckPendingPts;

        if(updatePtCounter >= PendingPtsCheckInterval || doCheck)
        {
            // The counter resets even when checking is off.
            updatePtCounter = 0;
            if (CheckPendingPts)
		        NotifyPendingPts();
        }
    }

    public override void Initialize()
    {
        base.Initialize();
		
		CheckPendingPts = false;
		oldCheckPendingPts = false;
        lastUpdateTime = 0;
        updatePtCounter = 0;

        offlineProfileManager = State.Get<OfflineProfileManager>();

        State.Get<SoundGroupManager>().SetMaxVolume(SoundGroupManager.SoundGroup.MUSIC, 0.5f);
        
		// Plugins start only when their settings are present. AdMob needs an id and uses test ads
		// under the AdTesting flag, Flurry is added and started with its id, and HasOffers needs
		// both key and advertiser id.
		XmlGameSettings settings = (XmlGameSettings) State.Get<GameArgumentsBase>().GameSettings;
		State.Get<FbPluginManager>().Call("init", new string[] { settings.FbAppId });
        // Android only: the audio plugin is initialized, and when logging is silenced its
        // sound-group mute is switched off first.
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Global.IsLogSilenced)
            {
                State.Get<AudioPluginManager>().SetSoundGroupManagerMute = false;
            }

            State.Get<AudioPluginManager>().Initialize(1000);
        }

        if (!String.IsNullOrEmpty(settings.AdMobId))
        {
            State.Get<AdMobPluginManager>().Initialize(settings.AdMobId, Global.IsRuntimeFlagEnabled(FeatureFlags.AdTesting));
        }

        if (!String.IsNullOrEmpty(settings.FlurryId))
        {
            Add<FlurryPluginManager>();
            State.Get<FlurryPluginManager>().StartSession(settings.FlurryId);
        }

        if (!String.IsNullOrEmpty(settings.HasOffersKey) && !String.IsNullOrEmpty(settings.HasOffersAdvertiserId))
        {
            State.Get<HasOffers>().StartTracking(settings.HasOffersAdvertiserId, settings.HasOffersKey);
        }

        // make sure push notification manager is initialized
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Add<PushMessageIosManager>();
        }
        else
        {
            Add<PushMessageAndroidManager>();
        }

        State.Get<ServerSyncManager>().OnSync(OnStartComplete);

		Add<AchievementObserver>();
		Add<RateAppManager>();
		Add<AchievementManager>();
		Add<ServerSyncManager>();
		Add<StateIga>();
    }

    void OnStartComplete(ServerSyncManager manager) 
    {
        // Skips queueing when RealtimeSinceLastCalendar is above 0. Otherwise the calendar fetch
        // and notification scheduling join the sync.
        if (State.Get<StateGameMenuActivateTracks>().RealtimeSinceLastCalendar > 0) return;

        manager.AddSyncState(State.Get<StateGetCompetitionCalendar>());
        manager.AddSyncState(State.Get<StateScheduleNotifications>());
    }
}
