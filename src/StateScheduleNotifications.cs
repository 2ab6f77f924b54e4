/*
 * On mobile, walks the user config's track activation entries and schedules a local notification
 * for each upcoming calendar race and each upcoming qualifier, then reports success. Enter stops
 * any earlier run and starts ScheduleNotifications as a coroutine, which yields once per scheduled
 * notification. DrainSchedule can finish the same enumerator synchronously. Off mobile, or with
 * the debug flag set, the state succeeds at once without scheduling anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App.Core;

public class StateScheduleNotifications : State
{

    private bool debugSkipScheduling = false;
    IEnumerator schedulingCoroutine;

    private const string NOTIFICATION_TYPE_TOURNAMENT_START = "tournamentstart";
    private const string NOTIFICATION_TYPE_NEW_TRACK = "newtrack";
    /// <summary>
    /// Lead time in seconds: 60 * 90 = 5400, so notifications are meant to fire ninety minutes
    /// early.
    /// </summary>
    private const int NOTIFICATION_TIME_IN_ADVANCE = 60 * 90;

    override public void Enter()
    {
        base.Enter();

        if (Global.CurrentMagicPlatform() != MagicPlatform.MOBILE || debugSkipScheduling)
        {
            OnSuccess();
            return;
        }

        // Start new scheduling coroutine, stopping any existing one first
        if (this.schedulingCoroutine != null)
            StopCoroutine(this.schedulingCoroutine);
        this.schedulingCoroutine = ScheduleNotifications();
        StartCoroutine(this.schedulingCoroutine);
    }

    public void DrainSchedule()
    {
        if (this.schedulingCoroutine == null)
            return;

        // Advances the same enumerator the running coroutine uses, so the remaining entries are
        // scheduled and OnSuccess is reached before this returns; a finished enumerator just
        // returns false.
        while (this.schedulingCoroutine.MoveNext()) {}
    }

    IEnumerator ScheduleNotifications()
    {
        XmlGameEdition currEdition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
        // Activation entries are split by IsQualifier, and only calendar track settings are kept
        // for the first loop's lookup.
        List<XmlTrackSetting> calendarTrackSettings = State.Get<UserConfigManager>().Config.TrackSettings
            .Where(ts => ts.IsRaceCalendarTrack()).ToList();
        List<XmlTrackActivatorEntry> calendarEntries = State.Get<UserConfigManager>().Config.TrackActivation
            .Where(entry => !entry.IsQualifier).ToList();
        List<XmlTrackActivatorEntry> qualifierEntries = State.Get<UserConfigManager>().Config.TrackActivation
            .Where(entry => entry.IsQualifier).ToList();

        // Schedule any upcoming calendar tournaments/championships
        foreach (XmlTrackActivatorEntry calendarEntry in calendarEntries)
        {
            DateTime raceTime = calendarEntry.GetTimeStartDateTime();
            int trackSettingsIndex = calendarTrackSettings.FindIndex(ts => ts.Name.Equals(calendarEntry.Track, StringComparison.CurrentCultureIgnoreCase));
            // Skips entries with no case-insensitive name match, entries already activated, and
            // races whose start plus RACE_DURATION_SECONDS has passed.
            if (trackSettingsIndex == -1 || calendarEntry.IsActivated == "true" || raceTime.AddSeconds(Settings.RACE_DURATION_SECONDS) <= DateTime.Now)
                continue;

            // Schedule the notification
            double secondsInAdvance = calendarEntry.GetTimeProgressDuration() - Settings.SCHEDULING_PROGRESS_BUFFER - NOTIFICATION_TIME_IN_ADVANCE;
            XmlTrackSetting trackSettings = calendarTrackSettings[trackSettingsIndex];
            // The stage postfix is only added for championship values above zero.
            string championshipPostfix = trackSettings.Championship > 0 ? " " + LocortUtils.Localize(trackSettings.GetChampionshipStagePostfix()) : string.Empty;
            string locName = "NOTIFICATIONS_TITLE_" + trackSettings.Championship;
            AppMobile.ScheduleNotification(string.Empty, secondsInAdvance, "TRACKS_CALENDAR_NOTIFICATION", 
                LocortUtils.Localize(locName) + championshipPostfix, raceTime.Hour.ToString(), raceTime.Minute.ToString());
        
            // Only scheduled entries yield a frame; skipped ones cost none.
            yield return 0;
        }

        // Schedule any new upcoming qualifiers
        foreach (XmlTrackActivatorEntry qualifierEntry in qualifierEntries)
        {
            DateTime raceTime = qualifierEntry.GetTimeStartDateTime();
            // Unlike calendar races, qualifiers are dropped as soon as their start time passes,
            // with no race duration added.
            if (qualifierEntry.IsActivated == "true" || raceTime <= DateTime.Now)
                continue;

            // Schedule the notification
            double secondsInAdvance = qualifierEntry.GetTimeEnableDateTime().Subtract(DateTime.Now).TotalSeconds - NOTIFICATION_TIME_IN_ADVANCE;
            // Looked up across all track settings, not only calendar ones.
            XmlTrackSetting trackSettings = State.Get<UserConfigManager>().Config.GetTrackSetting(qualifierEntry.Track);
            string locName = "NOTIFICATIONS_TITLE_" + trackSettings.Championship;
            AppMobile.ScheduleNotification(NOTIFICATION_TYPE_NEW_TRACK, secondsInAdvance, "TRACKS_NEW_N_NOTIFICATION",
                LocortUtils.Localize(locName), raceTime.Hour.ToString(), raceTime.Minute.ToString());

            yield return 0;
        }

        // scheduled: the sync step is done (the server sync manager goes on with its next one)
        OnSuccess();
    }
}
