/*
 * Requests a ghost race, chosen by a ghost mode and a mode parameter, either for a track with
 * weather and race class or for a tournament. AddModeParameters turns the mode and its text
 * parameter into request values, converting time, points and distance text into integers first.
 * ParseResponse stores the ghost's id and race data in the ghost struct and splits the third value
 * into ranking entries: the first belongs to the ghost and the second to the player. Result,
 * Ghosts and PlayerRankingInfo expose the parsed data.
 */
using System;
using System.Collections.Generic;
using App.Configuration;
using Networking;
using Magic.Game.Common.User;
using App.Core;

namespace Achievements2
{
	public class GhostData : ClientCommand
	{
		/// <summary>
		/// Members are numbered from 0 in declaration order, so NOGHOST is 0, BEST 2 and OWN 8;
		/// this number is what gets sent as the mode.
		/// </summary>
		public enum GhostModes
		{
			NOGHOST,
			NEXT,
			BEST,
			RANK,
			NAME,
			TIME,
			POINTS,
			DISTANCE,
			OWN,
			QUANTITY,
			/// <summary>No ghost mode chosen yet.</summary>
			NULL = -1
		}

		public struct Ghost
		{
			public string Id;

			public bool IsLoaded;

			public string Data;

			public GetRankingCommand.RankingEntry Entry;

			/// <summary>The race of the ghost (Data) and its ranking entry (Entry) under the names the race states use.</summary>
			public string RaceString { get { return Data; } set { Data = value; } }

			public GetRankingCommand.RankingEntry Ranking { get { return Entry; } set { Entry = value; } }

			/// <summary>The ghost is the player's own earlier race (a training ghost).</summary>
			public bool IsOwnGhost;
		}

		public Ghost ghost;

		public GhostModes mode;

		public GetRankingCommand.RankingEntry playerEntry;

		public GhostData(State owner, GhostModes ghostMode, string parameter, int trackId, int weatherId, GameMode raceClass = GameMode.DEFAULT)
			: base(owner, "getghost")
		{
			mode = ghostMode;
			AddModeParameters(ghostMode, parameter);
			AddParameter("trackid", trackId);
			AddParameter("weatherid", weatherId);
			AddParameter("raceclass", (int)raceClass);
		}

		public GhostData(State owner, GhostModes ghostMode, string parameter, int tournamentId, bool isPrivate)
			: base(owner, "getghost")
		{
			mode = ghostMode;
			AddModeParameters(ghostMode, parameter);
			string key = isPrivate ? "privatetournamentid" : "tournamentid";
			AddParameter(key, tournamentId);
		}

		public override bool ParseResponse()
		{
			if (!HasError())
			{
				int num = GetResponseCount();
				// At least three values are needed; fewer, or an error, returns false and leaves
				// ghost untouched.
				if (num > 2)
				{
					GetResponseAt(0, out ghost.Id);
					GetResponseAt(1, out ghost.Data);
					string contents;
					GetResponseAt(2, out contents);
					List<GetRankingCommand.RankingEntry> entries = new List<GetRankingCommand.RankingEntry>();
					var reader = new ValueReader(ref contents);
					while (reader.HasMore())
					{
						string token = reader.NextToken();
						GetRankingCommand.RankingEntry item = new GetRankingCommand.RankingEntry();
						bool flag = item.Parse(token);
						if (!flag)
						{
							return false;
						}
						entries.Add(item);
					}
					// With fewer than two entries neither ghost.Entry nor playerEntry is set, yet
					// the call still succeeds.
					if (entries.Count >= 2)
					{
						ghost.Entry = entries[0];
						playerEntry = entries[1];
					}
					return true;
				}
			}
			return false;
		}

		private void AddModeParameters(GhostModes ghostMode, string parameter)
		{
			// OWN is sent as a NAME request for the current profile's nickname, and the parameter
			// argument is ignored.
			if (ghostMode == GhostModes.OWN)
			{
				string nickname = State.GetState<ProfileManager>().CurrentProfile.Player.Nickname;
				AddParameter("mode", (int)GhostModes.NAME);
				AddParameter("parameter", nickname);
				return;
			}
			AddParameter("mode", (int)ghostMode);
			// Only modes after BEST carry a parameter; NOGHOST, NEXT, BEST and NULL send the mode
			// alone.
			if (ghostMode > GhostModes.BEST)
			{
				switch (ghostMode)
				{
				case GhostModes.TIME:
					AddParameter("parameter", ParseTime(parameter));
					break;
				case GhostModes.DISTANCE:
					AddParameter("parameter", ParseDistance(parameter));
					break;
				case GhostModes.POINTS:
					AddParameter("parameter", ParsePoints(parameter));
					break;
				default:
					AddParameter("parameter", parameter);
					break;
				}
			}
		}

		private int ParseDistance(string text)
		{
			return ParsePoints(text);
		}

		/// <summary>
		/// Reads the text as an invariant-culture number and scales it by 1000, truncating, so
		/// "12.5" gives 12500. Distance goes through here too. Empty or malformed text is logged
		/// and gives 0.
		/// </summary>
		private int ParsePoints(string text)
		{
			int result = 0;
			if (string.IsNullOrEmpty(text))
			{
				Global.LogError("CommandGetGhost: empty points string");
			}
			else
			{
				try
				{
					double num = Convert.ToDouble(text, System.Globalization.CultureInfo.InvariantCulture);
					result = (int)(num * 1000.0);
				}
				catch (FormatException)
				{
					Global.LogError("CommandGetGhost: invalid points string: " + text);
				}
			}
			return result;
		}

		/// <summary>
		/// Turns "minutes:seconds.fraction" into milliseconds: "1:23.456" gives 60000 + 23000 + 456
		/// = 83456. Text with no colon counts as minutes only, so "5" gives 300000. The digits
		/// after the dot are added as they stand, so ".4" adds 4.
		/// </summary>
		private int ParseTime(string text)
		{
			int result = 0;
			if (string.IsNullOrEmpty(text))
			{
				Global.LogError("CommandGetGhost: empty time string");
			}
			else
			{
				try
				{
					int num = text.IndexOf(':');
					string part = (num >= 0) ? text.Substring(0, num) : text;
					result = Convert.ToInt32(part) * 60 * 1000;
					if (num >= 0)
					{
						text = text.Substring(num + 1);
						num = text.IndexOf('.');
						part = ((num >= 0) ? text.Substring(0, num) : text);
						result += Convert.ToInt32(part) * 1000;
						if (num >= 0)
						{
							text = text.Substring(num + 1);
							result += Convert.ToInt32(text);
						}
					}
				}
				catch (FormatException)
				{
					// A failure after the minutes were parsed returns the sum built so far rather
					// than 0.
					Global.LogError("CommandGetGhost: invalid time string: " + text);
				}
			}
			return result;
		}

		/// <summary>The ghost that the server sent (the race states' name for it).</summary>
		public Ghost Result { get { return ghost; } }

		/// <summary>The results of the command: the ghost, when the server sent one.</summary>
		public List<Ghost> Ghosts
		{
			// Builds a new list on each read; it is empty when no race data was received.
			get
			{
				List<Ghost> ghosts = new List<Ghost>();
				if (!string.IsNullOrEmpty(ghost.Data))
				{
					ghosts.Add(ghost);
				}
				return ghosts;
			}
		}

		/// <summary>The player's own ranking entry that came with the ghost.</summary>
		public GetRankingCommand.RankingEntry PlayerRankingInfo { get { return playerEntry; } }
	}
}
