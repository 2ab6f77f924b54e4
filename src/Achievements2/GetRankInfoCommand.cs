/*
 * Fetches rank info, reading every (rank,score,level,finished,promoted) group in the first output
 * into a RankInfo stored in RankInfos under its rank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using App.Core;
using UnityEngine;

namespace Achievements2
{
	/// <summary>
	/// Gets the rank info for all the quest.
	/// </summary>
	public class GetRankInfoCommand: Networking.ClientCommand
	{
		private static Func<Match, GroupCollection> groupsSelector;
		public Dictionary<int, RankInfo> RankInfos = new Dictionary<int, RankInfo>();

		/// <summary>
		/// Initializes a new instance of the <see cref="GetRankInfoCommand"/> class.
		/// </summary>
		public GetRankInfoCommand(State state) : base(state, "getrankinfo")
		{
		}

		public override bool ParseResponse()
		{
			if (!this.HasError())
			{
				string ranks;
				this.TryGetResponse("0", out ranks);

                // Each of the five fields may only contain digits, minus signs or question marks;
                // a group with any other character is not matched and is skipped.
                IEnumerable<Match> collection = Regex.Matches(ranks, "\\(([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*)\\)").Cast<Match>();
                // The selector delegate is built once and kept in a static field for every later
                // parse.
                if (groupsSelector == null)
                {
                    groupsSelector = new Func<Match, GroupCollection>(GetRankInfoCommand.GetGroups);
                }
                foreach (GroupCollection result in collection.Select(groupsSelector))
				{
                    // The server's score is raised by one, so 4 becomes 5; finished and promoted
                    // are true only for the value 1.
                    RankInfo rankInfo = new RankInfo
                    {
                        Rank = Global.ParseIntOrDefault(result[1].Value, -1, 10),
                        Score = Global.ParseIntOrDefault(result[2].Value, -1, 10) + 1,
                        Level = Global.ParseIntOrDefault(result[3].Value, -1, 10),
                        IsFinished = (Global.ParseIntOrDefault(result[4].Value, -1, 10) == 1),
                        IsPromoted = (Global.ParseIntOrDefault(result[5].Value, -1, 10) == 1)
                    };
                    // Dictionary.Add throws on a rank already present, including one left from an
                    // earlier parse on the same command.
                    RankInfos.Add(rankInfo.Rank, rankInfo);
                }

				return true;
			}
			return false;
		}
		private static GroupCollection GetGroups(Match m)
		{
			return m.Groups;
		}
	}

	public class RankInfo
	{
		public RankInfo()
		{
		}

		public int Rank;
		public bool IsPromoted;
		public bool IsFinished;
		public int Score;
		public int Level;
	}
}
