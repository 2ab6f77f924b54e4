/*
 * Decides for each name in TracksToTest whether its qualifier competition is active, using the
 * stored competition calendar. It fetches a new calendar through StateNetworkTransfer on first use
 * or when a start time may have passed since the last fetch. Callers set TracksToTest (and
 * optionally CustomNetworkMsg) before opening and read Results after this state closes. Tracks
 * found active are granted through the inventory.
 */
using System;
using System.Collections.Generic;
using Achievements2;
using App.Core;

public class StateGameMenuActivateTracks : State
{
    [ObfuscatorSkipTypeAttribute]
    public enum ActivationResult
    {
        RESULT_UNDEFINED,
        RESULT_TRACK_ACTIVE,
        RESULT_TRACK_INACTIVE,
        RESULT_UPDATE_FAILED
    }

    public List<string> TracksToTest;
    /// <summary>
    /// Rebuilt in every OnShow with RESULT_UNDEFINED for each track, then filled by ResolveResult
    /// or set to RESULT_UPDATE_FAILED.
    /// </summary>
    public Dictionary<string, StateGameMenuActivateTracks.ActivationResult> Results;

    public DateTime LastServerTime;
    public double RealtimeSinceLastCalendar;
    /// <summary>
    /// Client clock minus the calendar's server date, in milliseconds. For example, a client at
    /// 10:00:05 and a calendar at 10:00:00 give 5000.
    /// </summary>
    public long ServerDiffMs;

    public string CustomNetworkMsg;

    public override void OnControlNodeAdded(ControlNode n)
    {
        base.OnControlNodeAdded(n);

        StateNetworkTransfer stateTransfer = n as StateNetworkTransfer;
        if (stateTransfer != null)
        {
            // A failed transfer marks every requested track as RESULT_UPDATE_FAILED.
            if (stateTransfer.HadError)
            {
                foreach (string tr in TracksToTest)
                {
                    Results[tr] = ActivationResult.RESULT_UPDATE_FAILED;
                }
                Close();
                return;
            }

            GetCompetitionCalendar calendar = ((StateNetworkTransfer)n).FindCommand<GetCompetitionCalendar>();
            if (calendar != null)
            {
                // Without details the stored calendar and time fields are left unchanged, and
                // results are resolved from the existing config.
                if (calendar.details != null)
                {
                    ServerDiffMs = (DateTime.Now.Ticks - calendar.calendarDate.Ticks) / TimeSpan.TicksPerMillisecond;
                    Get<EconomyManager>().SetServerTimeDiff(ServerDiffMs);
                    Get<UserConfigManager>().Config.TrackActivation.UpdateXml(calendar.details);
                    LastServerTime = calendar.calendarDate;
                    RealtimeSinceLastCalendar = calendar.clientTimestamp;
                }

                foreach (string tr in TracksToTest)
                {
                    ResolveResult(tr);
                }

                Close();

                return;
            }
        }
    }

    public override void OnHide()
    {
        this.CustomNetworkMsg = null;
        this.TracksToTest = null;
        base.OnHide();
    }

    /// <summary>The one instance keeps the last calendar's server time (the sync's and its own) for its next opening.</summary>
    public override void ReEnter(ref bool result)
    {
        result = true;
    }

    /// <summary>
    /// True only strictly between the entry's local start and end dates. A null entry gives false.
    /// </summary>
    public bool IsWithinCompetition(XmlTrackActivatorEntry entry)
    {
        if (entry == null)
        {
            return false;
        }

        DateTime now = DateTime.Now;
        bool success = now > entry.LocalStartDate && now < entry.LocalEndDate;

        return success;
    }

    /// <summary>
    /// A fetch is needed when some qualifier had not started at the last calendar's server time,
    /// and the real time elapsed since then exceeds that gap. For example, a start 120 s after
    /// LastServerTime with 150 s elapsed returns true. Tracks without a qualifier entry never force
    /// a fetch.
    /// </summary>
    public bool NeedsCalendarUpdate()
    {
        bool needs_update = false;
        foreach (string tr in TracksToTest)
        {
            XmlTrackActivatorEntry entry = FindQualifierEntry(tr);
            if (entry != null)
            {
                double diff_secs = (int)entry.LocalStartDate.Subtract(LastServerTime).TotalSeconds;
                Global.LogCategoryMessage(LogCat.TRACK_ACTIVATION, "" + diff_secs + " seconds until " + tr + " gets activated");
                if (diff_secs > 0)
                {
                    Global.LogCategoryMessage(LogCat.TRACK_ACTIVATION, tr + " is still not active");
                    double realtime_diff = Global.RealtimeSeconds() - RealtimeSinceLastCalendar;
                    Global.LogCategoryMessage(LogCat.TRACK_ACTIVATION, "it has been " + realtime_diff + " seconds since the last getCompetitionCalendar");

                    if (realtime_diff > diff_secs)
                    {
                        needs_update = true;
                        break;
                    }
                }
            }
        }

        return needs_update;
    }

    public override void OnShow()
    {
        base.OnShow();

        if (TracksToTest == null)
        {
            Close();
            return;
        }

        // The state is made modal for as long as the check or transfer runs.
        IsModal = true;

        Results = new Dictionary<string, ActivationResult>();
        foreach (string tr in this.TracksToTest)
        {
            Results.Add(tr, ActivationResult.RESULT_UNDEFINED);
        }

        // RealtimeSinceLastCalendar stays 0 until a calendar with details arrives, so the first
        // check always fetches.
        if (RealtimeSinceLastCalendar > 0 && !NeedsCalendarUpdate())
        {
            Global.LogCategoryMessage(LogCat.TRACK_ACTIVATION, "no update needed, assigning result directly");
            foreach (string tr in this.TracksToTest)
            {
                ResolveResult(tr);
            }
            Close();
            return;
        }

        string edition = Get<GameArgumentsBase>().Edition.Id;
        Get<StateNetworkTransfer>().AddCommand(new GetCompetitionCalendar(null, edition));

        if (!string.IsNullOrEmpty(CustomNetworkMsg))
        {
            (State.Get<StateNetworkTransfer>()).CustomSendingText = CustomNetworkMsg;
        }

        Open<StateNetworkTransfer>();
    }

    private XmlTrackActivatorEntry FindQualifierEntry(string tr)
    {
        int track_id = State.Get<GameArgumentsBase>().FindTrackIdByName(tr);
        List<XmlTrackActivatorEntry> entries = new List<XmlTrackActivatorEntry>(Get<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks);

        return entries.Find(n => n.TrackId == track_id && n.IsQualifier);
    }

    /// <summary>
    /// An enabled qualifier entry gives RESULT_TRACK_ACTIVE. A disabled or missing entry gives
    /// RESULT_TRACK_INACTIVE. An active track is passed by name to GrantItem when an inventory
    /// exists.
    /// </summary>
    private void ResolveResult(string tr)
    {
        bool open = false;
        XmlTrackActivatorEntry entry = FindQualifierEntry(tr);
        if (entry != null)
        {
            open = entry.IsEnabled;
        }

        Results[tr] = open ? ActivationResult.RESULT_TRACK_ACTIVE : ActivationResult.RESULT_TRACK_INACTIVE;

        if (Results[tr] == ActivationResult.RESULT_TRACK_ACTIVE && Get<IabManager>().Inventory != null)
        {
            (Get<IabManager>().Inventory).GrantItem(String.Empty, 0, tr, 1, true);
        }
    }
}
