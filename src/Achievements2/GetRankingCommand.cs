using System;
using System.Collections.Generic;
using System.Linq;
using App.Core;
using App.Configuration;
using Magic.Game.Common.User;
using UnityEngine;

namespace Achievements2
{
	/// <summary>
	/// Gets a specific area rankings for a track and weather with the best results from either the best ranking results or the last ranking results
	/// </summary>
	public class GetRankingCommand : Networking.ClientCommand
	{
		public List<GetRankingCommand.RankingEntry> Entries = new List<GetRankingCommand.RankingEntry>();
		public List<GetRankingCommand.RankingEntry> OtherEntries = new List<GetRankingCommand.RankingEntry>();

		#region constructors
		/// <summary>
		/// Gets a specific area rankings for a track and weather with the best results from either the best ranking results or the last ranking results
		/// </summary>
		/// <param name="state">The current command generator state</param>
		/// <param name="trackId">The id of the track</param>
		/// <param name="weatherId">The id of the weather</param>
		/// <param name="maxQuantity">The maximum number of results to return</param>
		/// <param name="rankingType">The scope of ranking results (top or last results) to search. All results not supported, yet.</param>
		public GetRankingCommand(State state, int trackId, int weatherId, int maxQuantity, GameMode raceClass = GameMode.DEFAULT, GetRankingCommand.RankingType rankingType = GetRankingCommand.RankingType.Default) : base(state, "getranking")
		{
			this.AddParameter("track", trackId);
			this.AddParameter("weather", weatherId);
			this.AddParameter("maxquantity", maxQuantity);
            this.AddParameter("raceclass", (int)raceClass);
			
			// All is never sent; it is logged and the request goes out without "rankingtype".
			if (rankingType != GetRankingCommand.RankingType.All)
			{
				this.AddParameter("rankingtype", (int)rankingType);
			}
			else
			{
				Global.LogCategoryError(LogCat.NETWORK, "ranking type ALL currently not supported", null);
			}
		}

		/// <summary>
		/// Gets a specific tournament rankings (best ranking result) with the best results from either the best ranking results or the last ranking results
		/// </summary>
		/// <param name="state">The current command generator state</param>
		/// <param name="tournamentId">The tournament id</param>
		/// <param name="maxQuantity">The maximum number of results to return</param>
		/// <param name="rankingType">The scope of ranking results (top or last results) to search. All results not supported, yet.</param>
		public GetRankingCommand(State state, int tournamentId, int maxQuantity, GetRankingCommand.RankingType rankingType = GetRankingCommand.RankingType.Default) : base(state, "getranking")
		{
			this.AddParameter("tournamentid", tournamentId);
			this.AddParameter("maxquantity", maxQuantity);

			if (rankingType != GetRankingCommand.RankingType.All)
			{
				this.AddParameter("rankingtype", (int)rankingType);
			}
			else
			{
				Global.LogCategoryError(LogCat.NETWORK, "ranking type ALL currently not supported", null);
			}
		}
		#endregion

		#region logic
		public override bool ParseResponse()
		{
			if (!HasError())
			{
				int outParams = GetResponseCount();
				if (outParams > 0)
				{
					// The lists are cleared only when at least one output arrives; an error
					// response keeps the old entries.
					this.Entries.Clear();
					this.OtherEntries.Clear();
					
					string topResults;
					this.GetResponseAt(0, out topResults);

					ValueReader reader = new ValueReader(ref topResults);
					while (reader.HasMore())
					{
						string playerHighscore = reader.NextToken();
						GetRankingCommand.RankingEntry player = new GetRankingCommand.RankingEntry();
						bool success = player.Parse(playerHighscore);
						if (!success)
						{
							return false;
						}
						this.Entries.Add(player);
					}

					// The second list is optional; OtherEntries stays empty without it.
					if (outParams > 1)
					{
						this.GetResponseAt(1, out topResults);
						reader = new ValueReader(ref topResults);
						while (reader.HasMore())
						{
							string playerHighscore = reader.NextToken();
							GetRankingCommand.RankingEntry player = new GetRankingCommand.RankingEntry();
							bool success = player.Parse(playerHighscore);
							if (!success)
							{
								return false;
							}
							this.OtherEntries.Add(player);
						}
					}

					return true;
				}
			}
			return false;
		}
		#endregion

		public enum RankingType
		{
			Default = 0,
			Standard = 1,
			All = 2
		}

		public class RankingEntry
		{
			public RankingEntry()
			{
			}

			public override string ToString()
			{
				return this.Nickname + ": " + this.Points;
			}

			/// <summary>
			/// Fields are id, nickname, points, ratio, country. Nine or more fields add level,
			/// kind, detail and flags; a tenth is a Base64 UTF-8 note. The ratio uses the invariant
			/// culture, so "0.75" reads as 0.75 on any locale. Conversion errors throw rather than
			/// return false.
			/// </summary>
			public bool Parse(string str)
			{
                if(str[0]=='(' && str.Length >=2) //remove the brackets
                    str = str.Substring(1, str.Length - 2);
                
                string[] strArray = str.Split(',');
                if (strArray.Length >= 5)
                {
                    this.Id = Convert.ToInt32(strArray[0]);
                    this.Nickname = strArray[1];
                    this.Points = Convert.ToInt32(strArray[2]);
                    this.Ratio = (float)Convert.ToDouble(strArray[3], System.Globalization.CultureInfo.InvariantCulture);
                    this.Country = strArray[4];
                    if (strArray.Length >= 9)
                    {
                        this.Level = Convert.ToInt32(strArray[5]);
                        this.Kind = Convert.ToInt32(strArray[6]);
                        this.Detail = strArray[7];
                        this.Flags = Convert.ToInt32(strArray[8]);
                        // Note becomes empty only here; with 5 to 8 fields it keeps its prior
                        // value (null on a new entry).
                        this.Note = string.Empty;
                        if (strArray.Length >= 10)
                        {
                            byte[] bytes = Convert.FromBase64String(strArray[9]);
                            this.Note = System.Text.Encoding.UTF8.GetString(bytes);
                        }
                    }
                    return true;
                }

                return false;
			}

			/// <summary>
			/// Index and Extra are never set by Parse.
			/// </summary>
			public int Index;
			public string Country;
			public int Kind;
			public int Level;
			public int Flags;
			public string Nickname;
			public float Ratio;
			public int Id;
			public string Note;
			public int Points;
			public string Detail;
			public int Extra;
		}
	}
}
