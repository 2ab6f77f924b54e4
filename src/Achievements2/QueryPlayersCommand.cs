/*
 * Searches players by a name pattern, either on a track, weather and race class or in a
 * tournament, and parses the matching ranking entries into Players, which is recreated on every
 * parse.
 */
using System.Collections.Generic;
using App.Configuration;
using UnityEngine;
using Magic.Game.Common.User;

namespace Achievements2
{
	/// <summary>
	/// Queries a list of possible players using a pattern.
	/// </summary>
	public class QueryPlayersCommand : Networking.ClientCommand
	{
		public List<GetRankingCommand.RankingEntry> Players;
		
		#region constructors
		public QueryPlayersCommand(State state, string name, int trackId, Weather weather, GameMode raceClass) : base(state, "queryplayers")
        {
            this.AddParameter("pattern", name);
            this.AddParameter("trackid", trackId);
			this.AddParameter("raceclass", ((int)raceClass));
			this.AddParameter("weatherid", ((int)weather));
        }

 		public QueryPlayersCommand(State state, string name, int tournamentId) : base(state, "queryplayers")
        {
            this.AddParameter("pattern", name);
            this.AddParameter("tournamentid", tournamentId);
        }
        #endregion

        #region logic
        public override bool ParseResponse()
		{
			this.Players = new List<GetRankingCommand.RankingEntry>();
			
			if (!this.HasError())
			{
				int outParams = this.GetResponseCount();
				// At least two outputs are required before output 0 is read; with one or none the
				// list stays empty and the parse succeeds.
				if (outParams <= 1)
				{
					return true;
				}
				string playerHighscore;
				this.TryGetResponse("0", out playerHighscore);
				// Output 0 is wrapped in one more pair of brackets before tokenizing.
				playerHighscore = "(" + playerHighscore + ")";

				ValueReader reader = new ValueReader(ref playerHighscore);
				while (reader.HasMore())
				{
					string player = reader.NextToken();

					GetRankingCommand.RankingEntry g = new GetRankingCommand.RankingEntry();
					bool success = g.Parse(player);
					// One bad entry fails the parse, keeping the players added before it.
					if (!success)
					{
						return false;
					}
					this.Players.Add(g);
				}
				return true;
			}
			return false;
		}
		#endregion
	}
}
