/*
 * Fetches one private tournament's title, description, size, mode and kind, plus up to maxQuantity
 * ranking entries.
 */
using System.Collections.Generic;

using App.Configuration;

namespace Achievements2
{
	/// <summary>
	/// Contains the general information for a tourniment and a few ranking results.
	/// </summary>
	public class GetPrivateTournamentCommand : Networking.ClientCommand
	{
		public GetPrivateTournamentCommand(State state, int tournament, int maxQuantity) : base(state, "getprivatetournament")
		{
			this.AddParameter("privatetournamentid", tournament);
			this.AddParameter("maxquantity", maxQuantity);
		}

		public string Title;

		public int Size;

		public string Description;

		public int Kind;

		public int Mode;

		public List<GetRankingCommand.RankingEntry> Entries = new List<GetRankingCommand.RankingEntry>();
		
		public override bool ParseResponse()
		{
			if (!this.HasError())
			{
				int outParams = this.GetResponseCount();
				// Only six outputs are read, but at least eight must be present; with fewer,
				// nothing is filled and the method still returns true.
				if (outParams >= 8)
				{
					this.GetResponseAt(0, out this.Title);
					this.GetResponseAt(1, out this.Description);
					// The server sends Size, then Mode, then Kind, which differs from the field
					// order above.
					this.GetResponseAt(2, out this.Size);
					this.GetResponseAt(3, out this.Mode);
					this.GetResponseAt(4, out this.Kind);
					string tourniments;
					this.GetResponseAt(5, out tourniments);
					
					ValueReader reader = new ValueReader(ref tourniments);
                    while (reader.HasMore())
					{
						string player = reader.NextToken();

                        GetRankingCommand.RankingEntry g = new GetRankingCommand.RankingEntry();
                        // Entries are added whether or not Parse succeeds.
                        g.Parse(player);
                        
                        this.Entries.Add(g);
                    }
				}

				return true;
			}
			
			return false;
		}
	}
}
