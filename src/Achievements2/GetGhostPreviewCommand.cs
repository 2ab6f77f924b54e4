/*
 * Requests the preview of one ghost with the getghostpreview command, either for a track, weather
 * and race class or for a public or private tournament. Both constructors call setGhost, which
 * turns the chosen ghost mode and its text parameter into the mode and parameter sent to the
 * server, converting times, distances and points into whole-number units. ParseResponse then fills
 * Ghost with its id and data and, when the server returns two ranking entries, sets the ghost's
 * own entry and OpponentEntry.
 */
using System;
using System.Collections.Generic;

using App.Core;
using App.Configuration;


namespace Achievements2
{
    /// <summary>
    /// Gets the ghost preview data for a specific ghost mode
    /// </summary>
    public class GetGhostPreviewCommand : Networking.ClientCommand
    {
        public GhostData.GhostModes GhostMode; // active ghost mode
        public string GhostParameter; // used for the active ghost mode

        // output members from the server
        public GhostData.Ghost Ghost;
        /// <summary>
        /// Set only when the third output holds at least two ranking entries; the second one lands
        /// here.
        /// </summary>
        public GetRankingCommand.RankingEntry OpponentEntry;

        /// <summary>
        /// True only for the tournament constructor, which sends a tournament id instead of track,
        /// weather and race class.
        /// </summary>
        public bool IsTournament;

        #region constructors
        /// <summary>
        /// Gets the ghost preview data for a specific ghost mode
        /// </summary>
        /// <param name="ghost">ghost parameter for the chosen ghost mode</param>
        public GetGhostPreviewCommand(State state, GhostData.GhostModes ghostmode, string ghost, int track, int weather, Magic.Game.Common.User.GameMode raceClass = Magic.Game.Common.User.GameMode.DEFAULT) : base(state, "getghostpreview")
        {
            IsTournament = false;

            GhostMode = ghostmode;
            GhostParameter = ghost;
			
        	setGhost(ghostmode, ghost);

            this.AddParameter("trackid", track);
            this.AddParameter("weatherid", weather);
            this.AddParameter("raceclass", (int)raceClass);
        }

        /// <summary>
        /// Gets the ghost preview data for a specific ghost mode in a tournament
        /// </summary>
        /// <param name="ghost">ghost parameter for the chosen ghost mode</param>
        public GetGhostPreviewCommand(State state, GhostData.GhostModes ghostmode, string ghost, int tourniment, bool privateTourniment) : base(state, "getghostpreview")
        {
            IsTournament = true;

            GhostMode = ghostmode;

			setGhost(ghostmode, ghost);

            string prefix = privateTourniment ? "privatetournamentid" : "tournamentid";
            this.AddParameter(prefix, tourniment);
        }
        #endregion

        #region logic
        public override bool ParseResponse()
        {
            if (!HasError())
            {
                int outParams = GetResponseCount();
                // Needs at least three outputs: ghost id, ghost data and the ranking list; with
                // fewer the method returns false and leaves Ghost untouched.
                if (outParams > 2)
                {
                    // Id and Data are written before the ranking list is parsed, so a bad ranking
                    // entry returns false with them already set.
                    this.GetResponseAt(0, out Ghost.Id);
                    this.GetResponseAt(1, out Ghost.Data);
                    string opponent;
                    this.GetResponseAt(2, out opponent);

                    List<GetRankingCommand.RankingEntry> playerHighscores = new List<GetRankingCommand.RankingEntry>();
                    ValueReader reader = new ValueReader(ref opponent);
                    while (reader.HasMore())
                    {
                        string playerString = reader.NextToken();
                        GetRankingCommand.RankingEntry player = new GetRankingCommand.RankingEntry();
                        bool success = player.Parse(playerString);
                        if (!success)
                        {
                            return false;
                        }
                        playerHighscores.Add(player);
                    }

                    // With fewer than two entries, Ghost.Entry and OpponentEntry keep their old
                    // values and the method still returns true.
                    if (playerHighscores.Count >= 2)
                    {
                        this.Ghost.Entry = playerHighscores[0];
                        this.OpponentEntry = playerHighscores[1];
                    }

                    return true;
                }
            }
            
            return false;
        }
        #endregion

        /// <summary>
        /// OWN is sent as a NAME lookup with the current profile's nickname, so the server never
        /// receives the OWN mode. For other modes a parameter is added only when the mode's numeric
        /// value is above 2; modes at 2 or below send the mode alone.
        /// </summary>
        private void setGhost(GhostData.GhostModes ghostmode, string ghost)
        {
            // prepare parameters from client side

            if (ghostmode == GhostData.GhostModes.OWN)
            {
                string name = State.GetManager<ProfileManager>().CurrentProfile.Player.Nickname;
                this.AddParameter("mode", (int)GhostData.GhostModes.NAME);
                this.AddParameter("parameter", name);
            }
            else
            {
                this.AddParameter("mode", (int)ghostmode);

                // convert: time -> miliseconds, distance -> kilometer, points -> milipoints

                if ((int)ghostmode > 2)
                {
                    switch (ghostmode)
                    {
                        case GhostData.GhostModes.TIME: this.AddParameter("parameter", timeToDuration(ghost)); break;
                        case GhostData.GhostModes.DISTANCE: this.AddParameter("parameter", distanceToKM(ghost)); break;
                        case GhostData.GhostModes.POINTS: this.AddParameter("parameter", pointsToMilliPoints(ghost)); break;
                        // Modes above 2 other than TIME, DISTANCE and POINTS send their text
                        // unchanged.
                        default: this.AddParameter("parameter", ghost); break;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same scaling as points, so 1.5 becomes 1500.
        /// </summary>
        private int distanceToKM(string distanceString)
        {
            return pointsToMilliPoints(distanceString);
        }

        /// <summary>
        /// Parses with the invariant culture, so the decimal separator is a dot, then multiplies by
        /// 1000; the int cast truncates, so 2.0009 gives 2000. Empty text and non-numeric text are
        /// logged and give 0.
        /// </summary>
        private int pointsToMilliPoints(string pointsString)
        {
            int points = 0;

            if (string.IsNullOrEmpty(pointsString))
            {
                Global.LogError("CommandGetGhostPreview: empty points string", null);
            }
            else
            {
                try
                {
                    double doublePoints = System.Convert.ToDouble(pointsString, System.Globalization.CultureInfo.InvariantCulture);
                    points = (int)(doublePoints * 1000);
                }
                catch (System.FormatException)
                {
                    Global.LogError("CommandGetGhostPreview: invalid points string: " + pointsString, null);
                }
            }

            return points;
        }

        /// <summary>
        /// Reads minutes:seconds.fraction into milliseconds. Without a colon the whole text counts
        /// as minutes, so 5 gives 300000. The digits after the dot are added as a raw millisecond
        /// count, so 1:23.456 gives 60000 + 23000 + 456 = 83456, while 1:23.4 adds only 4.
        /// </summary>
        private int timeToDuration(string timeString)
        {
            int time = 0;

            if (string.IsNullOrEmpty(timeString))
            {
                Global.LogError("CommandGetGhostPreview: empty time string", null);
            }
            else
            {
                try
                {
                    int index = timeString.IndexOf(':');
                    string parseString = (index >= 0) ? timeString.Substring(0, index) : timeString;
                    time = System.Convert.ToInt32(parseString) * 60 * 1000;
                    if (index >= 0)
                    {
                        timeString = timeString.Substring(index + 1);
                        index = timeString.IndexOf('.');
                        parseString = (index >= 0) ? timeString.Substring(0, index) : timeString;
                        time += (System.Convert.ToInt32(parseString) * 1000);
                        if (index >= 0)
                        {
                            timeString = timeString.Substring(index + 1);
                            time += System.Convert.ToInt32(timeString);
                        }
                    }
                }
                catch (System.FormatException)
                {
                    // The total reached before the failure is returned, and only the part not yet
                    // consumed is logged, so 1:xx logs xx and returns 60000.
                    Global.LogError("CommandGetGhostPreview: invalid time string: " + timeString, null);
                }
            }

            return time;
        }
    }
}
