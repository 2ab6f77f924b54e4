// Stand-in for the game's server (not rebuilt): the achievement commands of AchievementManager. sendachievements keeps
// the triggered achievements (id and count) that a player sends with the credit of a game the stand-in started
// (newgame); getachievements answers a player's kept ones; getrankinfo answers the player's place on each competition of
// the calendars (GhostServer.AddCalendarTrack) that he has a time on, and on each tournament, with whether he qualified for it.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using E = Networking.ClientCommand.ErrorCodes;

namespace GameServer
{
    public partial class GhostServer
    {
        /// <summary>Each player's triggered achievements: id → how often it was sent.</summary>
        private readonly Dictionary<string, Dictionary<int, int>> achievements = new Dictionary<string, Dictionary<int, int>>(System.StringComparer.OrdinalIgnoreCase);
        /// <summary>The credits that newgame handed out.</summary>
        private readonly HashSet<int> issuedCredits = new HashSet<int>();

        /// <summary>The triggered achievements kept for a player (id → count).</summary>
        public Dictionary<int, int> AchievementsOf(string nick)
        {
            lock (sync)
            {
                Dictionary<int, int> kept;
                return achievements.TryGetValue(nick, out kept) ? new Dictionary<int, int>(kept) : new Dictionary<int, int>();
            }
        }

        private string RunAchievements(string name, Dictionary<string, string> args, Player me)
        {
            switch (name)
            {
                case "getachievements":
                {
                    string nick = Arg(args, "nick").Length > 0 ? Arg(args, "nick") : me.Nick;
                    Dictionary<int, int> kept;
                    achievements.TryGetValue(nick, out kept);
                    string triggered = "(" + string.Join(",", (kept ?? new Dictionary<int, int>()).Select(a => "(" + a.Key + "," + a.Value + ")")) + ")";
                    return Ok(name, nick, triggered, "()", "()");
                }
                case "sendachievements":
                {
                    if (!issuedCredits.Contains(IntArg(args, "credit")))
                        return Error(name, E.ERROR_INVALIDCREDIT, "credit " + Arg(args, "credit") + " was not handed out");
                    Dictionary<int, int> kept;
                    if (!achievements.TryGetValue(me.Nick, out kept)) achievements[me.Nick] = kept = new Dictionary<int, int>();
                    foreach (Match m in Regex.Matches(Arg(args, "achievements"), "\\((-?\\d+),(-?\\d+)\\)"))
                    {
                        int id = int.Parse(m.Groups[1].Value), count = int.Parse(m.Groups[2].Value), old;
                        kept[id] = (kept.TryGetValue(id, out old) ? old : 0) + count;
                    }
                    return Ok(name);
                }
                case "getrankinfo":
                {
                    // each competition of the calendars that the player has a time on, and each tournament: (its id over all editions,
                    // his place from 0 (-1: none), his time (0: none), finished, promoted: he qualified for the tournament)
                    var ranks = new List<string>();
                    foreach (List<CalendarTrack> calendar in calendars.Values)
                        for (int i = 0; i < calendar.Count; i++)
                        {
                            Dictionary<string, int> best;
                            string key = calendar[i].IsQualifier ? calendar[i].TrackId + "," + calendar[i].WeatherId + "," + calendar[i].RaceClass : TournamentKey(calendar[i].Id);
                            bool hasTime = results.TryGetValue(key, out best) && best.ContainsKey(me.Nick);
                            if (!hasTime && calendar[i].IsQualifier) continue;
                            bool promoted = !calendar[i].IsQualifier && Qualifiers(calendar[i]).Any(r => r.Key == me.Nick);
                            ranks.Add("(" + calendar[i].Id + "," + (hasTime ? best.Values.Count(t => t < best[me.Nick]) : -1) + "," + (hasTime ? best[me.Nick] : 0) + "," + (calendar[i].EndMs <= NowMs() ? 1 : 0) + "," + (promoted ? 1 : 0) + ")");
                        }
                    return Ok(name, "(" + string.Join(",", ranks) + ")");
                }
            }
            return null;
        }
    }
}
