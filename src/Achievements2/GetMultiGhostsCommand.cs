/*
 * Asks the server for several ghosts at once with the getmultighosts command, scoped either to a
 * track, weather and race class or to a public or private tournament, plus a rank range and a
 * ghost count. ParseResponse reads the first output as the player's own ranking entry into
 * Primary. It reads the second output as a list of ghosts, each itself a token list of id, data
 * and a ranking entry.
 */
using System.Collections.Generic;
using App.Configuration;
using UnityEngine;

namespace Achievements2
{
	public class GetMultiGhostsCommand : Networking.ClientCommand
	{
		public GetRankingCommand.RankingEntry Primary;

		public List<GhostData.Ghost> Ghosts = new List<GhostData.Ghost>();
		
		#region constructors
		public GetMultiGhostsCommand(State state, int track, int weather, int highrange, int lowrange, int numGhosts, Magic.Game.Common.User.GameMode raceClass) : base(state, "getmultighosts")
		{	
			this.AddParameter("trackid", track);
			this.AddParameter("weatherid", weather);
			this.AddParameter("highrange", highrange);
			this.AddParameter("lowrange", lowrange);
			this.AddParameter("numghosts", numGhosts);
			this.AddParameter("raceclass", ((int)raceClass));
		}

		public GetMultiGhostsCommand(State state, int tournament, bool privateTourniment, int highrange, int lowrange, int numGhosts) : base(state, "getmultighosts")
		{
			string prefix = privateTourniment ? "privatetournamentid" : "tournamentid";
			this.AddParameter(prefix, tournament);

			this.AddParameter("highrange", highrange);
			this.AddParameter("lowrange", lowrange);
			this.AddParameter("numghosts", numGhosts);
		}
		#endregion

		#region logic
		public override bool ParseResponse()
		{
			if (!this.HasError())
			{
				int outParams = this.GetResponseCount();

                // Both outputs are needed; with fewer than two the method returns false before
                // touching Primary or Ghosts.
                if (outParams > 1)
                {
                    string playerString;
                    this.GetResponseAt(0, out playerString);
                    GetRankingCommand.RankingEntry player = new GetRankingCommand.RankingEntry();
                    bool success = player.Parse(playerString);
                    if (!success)
                    {
                        return false;
                    }
                    this.Primary = player;

                    string ghostsString;
					this.GetResponseAt(1, out ghostsString);

					ValueReader reader = new ValueReader(ref ghostsString);
					while (reader.HasMore())
					{
						string ghostString = reader.NextToken();

						GhostData.Ghost ghost;
                        ghost = new GhostData.Ghost();
                        // Each ghost token is read again with its own reader: the first token is
                        // the id, the second the data and the third the owner's ranking entry.
                        ValueReader ghostReader = new ValueReader(ref ghostString);
                        ghost.Id = ghostReader.NextToken();
                        ghost.Data = ghostReader.NextToken();
                        string ghostPlayerString= ghostReader.NextToken();
                        GetRankingCommand.RankingEntry ghostPlayer = new GetRankingCommand.RankingEntry();
                        success = ghostPlayer.Parse(ghostPlayerString);
                        // A bad entry returns false, but Primary and the ghosts added so far stay
                        // set.
                        if (!success)
                        {
                            return false;
                        }
                        ghost.Entry = ghostPlayer;

                        this.Ghosts.Add(ghost);
					}

					return true;
				}
			}
			return false;
		}
		#endregion
	}
}
