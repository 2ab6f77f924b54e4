/*
 * Lists games not yet spectated, scoped to a tournament or to a track, weather and race class,
 * within a ranking range, level and quantity limit. ParseResponse reads each output as one
 * comma-separated game and builds an UncheckedGame from it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Achievements2
{
	/// <summary>
	/// Gets a list of unchecked games on a specific track and weather
	/// </summary>
	public class GetUncheckedGamesCommand : Networking.ClientCommand
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Achievements2.GetUncheckedGamesCommand"/> class.
		/// List all games what haven't spectated yet for the cup
		/// </summary>
		public GetUncheckedGamesCommand(State state, int tournamentId, int qualifiedMinPosition, int qualifiedMaxPosition, int maxLevel, int maxQuantity) : base(state, "getuncheckedgames")
		{
			this.AddParameter("tournamentid", tournamentId);
			// minrankingpos is sent the qualifiedMaxPosition argument and maxrankingpos the
			// qualifiedMinPosition argument; the second constructor does the same.
			this.AddParameter("minrankingpos", qualifiedMaxPosition);
			this.AddParameter("maxrankingpos", qualifiedMinPosition);
			this.AddParameter("maxlevel", maxLevel);
			this.AddParameter("maxquantity", maxQuantity);
		}

		public GetUncheckedGamesCommand(State state, int trackId, int weatherId, int qualifiedMinPosition, int qualifiedMaxPosition, int maxLevel, int maxQuantity, Magic.Game.Common.User.GameMode raceClass = Magic.Game.Common.User.GameMode.DEFAULT) : base(state, "getuncheckedgames")
		{
            this.AddParameter("track", trackId);
			this.AddParameter("weather", weatherId);
            this.AddParameter("minrankingpos", qualifiedMaxPosition);
            this.AddParameter("maxrankingpos", qualifiedMinPosition);
			this.AddParameter("maxlevel", maxLevel);
			this.AddParameter("maxquantity", maxQuantity);
            this.AddParameter("raceclass", (int)raceClass);
        }

		public List<GetUncheckedGamesCommand.UncheckedGame> UncheckedGames = new List<GetUncheckedGamesCommand.UncheckedGame>();
		
		public override bool ParseResponse()
		{
			this.UncheckedGames.Clear();
			if (!this.HasError())
			{
				for (int i = 0; i < this.GetResponseCount(); i++)
				{
					string rank;
					this.GetResponseAt(i, out rank);
					// A line with fewer than five fields is skipped without failing the parse;
					// int.Parse throws on a non-numeric field.
					string[] splitRank = rank.Split(',');
					if (splitRank.Length >= 5)
					{
                        GetUncheckedGamesCommand.UncheckedGame item = null;
                        // Seven fields are name, id, min rank, max rank, level, track and
                        // quantity, so Cup,12,1,10,3,Oval,20 gives ranks 1 to 10 and level 3. Five
                        // or six fields leave out the ranks, so Cup,12,3,Oval,20 gives ranks -1
                        // and level 3, and a sixth field is ignored.
                        if (splitRank.Length >= 7)
                        {
                            item = new GetUncheckedGamesCommand.UncheckedGame(splitRank[0], int.Parse(splitRank[1]), int.Parse(splitRank[2]), int.Parse(splitRank[3]), int.Parse(splitRank[4]), splitRank[5], int.Parse(splitRank[6]));
		                }
                        else
                        {
                            item = new GetUncheckedGamesCommand.UncheckedGame(splitRank[0], int.Parse(splitRank[1]), -1, -1, int.Parse(splitRank[2]), splitRank[3], int.Parse(splitRank[4]));
		                }
                        this.UncheckedGames.Add(item);
					}
				}
			}
			// The result depends only on the error state, so an empty list still counts as
			// success.
			return !this.HasError();
		}
		
		public class UncheckedGame
		{
			public int Level;
			public int Id;
			public int MinRank;
			public int MaxRank;
			public string GameName;
			public string Track;
			public int Quantity;
			/// <summary>
			/// Always false after construction; nothing here sets it.
			/// </summary>
			public bool Checked;
			
			public UncheckedGame(string gameName, int id, int minRank, int maxRank, int level, string track, int quantity)
			{
				this.GameName = gameName;
				this.Id = id;
				this.MinRank = minRank;
				this.MaxRank = maxRank;
				this.Level = level;
				this.Track = track;
				this.Checked = false;
				this.Quantity = quantity;
			}
		}
	}
}
