/*
 * Checks one track by passing a single-track list and an "activating %track%" message to
 * StateGameMenuActivateTracks and opening it. When that state reports back, this one reads the
 * track's result. It then shows a message if the track's qualifier competition is open, or an
 * error otherwise that says when it starts. The dialog opened by ShowResult is the last step: when
 * it comes back here, the state closes.
 */
using System;
using System.Collections.Generic;
using App.Core;

public class StateGameMenuActivateSingleTrack : State
{
    public StateGameMenuActivateTracks.ActivationResult Result;
    public string Track;

    public override void OnControlNodeAdded(ControlNode n)
    {
        base.OnControlNodeAdded(n);

        // Checked first because ShowResult opens these states, and their return ends this one.
        if (n is StateMessage || n is StateError)
        {
            Close();
            return;
        }

        if (n is StateGameMenuActivateTracks)
        {
            StateGameMenuActivateTracks stateTracks = n as StateGameMenuActivateTracks;

            // Without a results dictionary the outcome is set to undefined and the state closes
            // with no dialog. If the dictionary exists but lacks this track, nothing is set and no
            // dialog opens.
            if (stateTracks.Results == null)
            {
                Global.LogCategoryMessage(LogCat.TRACK_ACTIVATION, "result is undefined for track " + Track);
                Result = StateGameMenuActivateTracks.ActivationResult.RESULT_UNDEFINED;
                Close();
                return;
            }
            else if (stateTracks.Results.ContainsKey(Track))
            {
                Result = stateTracks.Results[Track];
                ShowResult(Track);
            }
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        string custom_network_msg = StringTable.Translate("StateGameMenuActivateTracks.Text.ActivatingTrack");
        custom_network_msg = custom_network_msg.Replace("%track%", StringTable.Translate(this.Track));
        State.Get<StateGameMenuActivateTracks>().CustomNetworkMsg = custom_network_msg;

        State.Get<StateGameMenuActivateTracks>().TracksToTest = new List<string>() { this.Track };
        Open<StateGameMenuActivateTracks>();
    }

    private string FormatDate(DateTime date)
    {
        // Formats with the "g" pattern (short date and time) in the culture built from the
        // edition's culture and the user's language.
        string loca = Get<UserConfigManager>().Config.Language;
        string gamecult = Get<GameArgumentsBase>().Edition.Culture;

        var cultureinfo = CultureProvider.GetCulture(gamecult, loca);
        return date.ToString("g", cultureinfo);
    }

    /// <summary>
    /// Returns the first qualifier entry for the track's id in the decoded activation config, or
    /// null.
    /// </summary>
    private XmlTrackActivatorEntry FindQualifierEntry(string trackName)
    {
        int id = State.Get<GameArgumentsBase>().FindTrackIdByName(trackName);
        List<XmlTrackActivatorEntry> entries = new List<XmlTrackActivatorEntry>(Get<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks);

        return entries.Find(n => n.TrackId == id && n.IsQualifier);
    }

    /// <summary>
    /// Picks the text key: no qualifier entry gives ResultNoCompetition, enabled gives
    /// ResultEnabled, anything else ResultDisabled. Only an enabled qualifier counts as success.
    /// For a disabled qualifier, the start is shifted by ServerDiffMs and the time left is computed
    /// as a positive span when the start is still ahead.
    /// </summary>
    private void ShowResult(string tr)
    {
        DateTime start = DateTime.Now;
        bool open = false;
        bool qualifier = false;

        XmlTrackActivatorEntry entry = FindQualifierEntry(tr);
        if (entry != null)
        {
            qualifier = true;
            open = entry.IsEnabled;
            start = entry.LocalStartDate;
        }

        string txt_section = "StateGameMenuActivateTracks.Text";
        string result_txt = StringTable.Translate(txt_section + (!qualifier ? ".ResultNoCompetition" : (open ? ".ResultEnabled" : ".ResultDisabled")));
        string trackname = StringTable.Translate(tr);

        result_txt = result_txt.Replace("%track%", trackname);

        bool success = qualifier && open;
        if (qualifier && !open)
        {
            DateTime startdateclient = start.AddMilliseconds(State.Get<StateGameMenuActivateTracks>().ServerDiffMs);
            long diff = (DateTime.Now.Ticks - startdateclient.Ticks) / TimeSpan.TicksPerMillisecond;
            TimeSpan tsdiff = TimeSpan.FromMilliseconds(diff * -1);

            Global.LogCategoryMessage(LogCat.TRACK_ACTIVATION, "diff to competition: " + tsdiff.TotalSeconds);

            string span_date_txt;
            // A start less than six hours ahead is shown as an hh:mm:ss countdown. For example,
            // 2.5 hours gives "02:30:00". Anything else, including a past start, shows the
            // unshifted start date.
            if (tsdiff.TotalHours > 0 && tsdiff.TotalHours < 6)
            {
                span_date_txt = StringTable.Translate("StateGameMenuActivateTracks.Text.Span");
                string timespantxt = tsdiff.Hours.ToString("00") + ":" + tsdiff.Minutes.ToString("00") + ":" + tsdiff.Seconds.ToString("00");
                span_date_txt = span_date_txt.Replace("%timespan%", timespantxt);
            }
            else
            {
                span_date_txt = StringTable.Translate("StateGameMenuActivateTracks.Text.Date");
                span_date_txt = span_date_txt.Replace("%date%", FormatDate(start));
            }
            result_txt = result_txt + " " + span_date_txt;
        }

        if (success)
        {
            Open<StateMessage>().Text.SetCaption(result_txt);
        }
        else
        {
            Open<StateError>().Text.SetCaption(result_txt);
        }
    }
}
