/*
 * Fetches all private tournaments together with a server timestamp. ParseResponse converts the
 * first output's first token from epoch milliseconds into a local Timestamp, then rebuilds
 * Tournaments from the tokens of the second output. Each PrivateTournament parses seven
 * comma-separated fields. The last field is Base64 text holding numbered attributes, which
 * GetIntAttribute and GetStringAttribute look up by key.
 */
using System;
using System.Collections.Generic;
using App.Configuration;
using UnityEngine;

namespace Achievements2
{
	/// <summary>
	/// Contains the general information about all tourniments
	/// </summary>
	public class GetPrivateTournamentsCommand : Networking.ClientCommand
	{
		public GetPrivateTournamentsCommand(State state) : base(state, "getprivatetournaments")
		{
		}

		public DateTime Timestamp;

		public List<GetPrivateTournamentsCommand.PrivateTournament> Tournaments = new List<GetPrivateTournamentsCommand.PrivateTournament>();
		
		public override bool ParseResponse()
		{
			if (!this.HasError())
			{
				int outParams = this.GetResponseCount();
				if (outParams > 0)
				{
					string timestamp;
					this.GetResponseAt(0, out timestamp);

                    ValueReader reader = new ValueReader(ref timestamp);
                    if (reader.HasMore())
					{
						string ts = reader.NextToken();
						long milliseconds = long.Parse(ts);
						if (milliseconds > 0L)
						{
							this.Timestamp = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds((double)milliseconds).ToLocalTime();
						}
					}
				}
				
				// Returns true only when the second output is present; a reply with just the
				// timestamp sets Timestamp and still returns false.
				if (outParams > 1)
				{
					this.Tournaments.Clear();
					
					string tourniments;
					this.GetResponseAt(1, out tourniments);

                    ValueReader reader = new ValueReader(ref tourniments);
                    while (reader.HasMore())
					{
						string tournament = reader.NextToken();

						GetPrivateTournamentsCommand.PrivateTournament g = new GetPrivateTournamentsCommand.PrivateTournament();
						bool success = g.Parse(tournament);
						
						if (!success)
						{
							return false;
						}
						
						this.Tournaments.Add(g);
					}

					return true;
				}
			}
			return false;
		}
		
		public class TournamentAttribute
		{
			public TournamentAttribute()
			{
			}

			public int Key;

			public string Value;
		}
		
		public class PrivateTournament
		{
			
			public PrivateTournament()
			{
			}
			
			/// <summary>
			/// Returns the value of the first attribute with key 1 as an integer, or 0 when there
			/// is none.
			/// </summary>
			public int GetIntAttribute()
			{
				int result = 0;
				foreach (GetPrivateTournamentsCommand.TournamentAttribute split in this.Attributes)
				{
					if (split.Key == 1)
					{
						result = Convert.ToInt32(split.Value);
						break;
					}
				}
				return result;
			}
			
			/// <summary>
			/// Returns the value of the first attribute with key 3, or an empty string when there
			/// is none.
			/// </summary>
			public string GetStringAttribute()
			{
				string result = string.Empty;
				foreach (GetPrivateTournamentsCommand.TournamentAttribute split in this.Attributes)
				{
					if (split.Key == 3)
					{
						result = split.Value;
						break;
					}
				}
				return result;
			}

			
			/// <summary>
			/// Fields are kind, name, size, id, start time in epoch milliseconds, status and the
			/// Base64 attribute text; fewer than seven fields returns false.
			/// </summary>
			public bool Parse(string str)
			{
                if(str[0]=='(' && str.Length >=2) //remove the brackets
                    str = str.Substring(1, str.Length - 2);
                
                string[] strArray = str.Split(',');
                if (strArray.Length >= 7)
                {
                    this.Kind = Convert.ToInt32(strArray[0]);
                    this.Name = strArray[1];
                    this.Size = Convert.ToInt32(strArray[2]);
                    this.Id = Convert.ToInt32(strArray[3]);
                    this.TimestampMs = long.Parse(strArray[4]);
                    // StartTime is always computed, so a timestamp of 0 gives the epoch in local
                    // time.
                    this.StartTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds((double)this.TimestampMs).ToLocalTime();
                    this.Status = Convert.ToInt32(strArray[5]);
                    byte[] bytes = Convert.FromBase64String(strArray[6]);
                    string splits = System.Text.Encoding.UTF8.GetString(bytes);
                    if (splits.Length >= 2)
                    {
                        // The decoded text is walked as (key,value) pairs after two leading
                        // characters. For ((1,abc),(3,xyz)), i starts at 2 and reads key 1 and
                        // value abc. It then jumps 3 past the closing bracket, comma and opening
                        // bracket to index 10 and reads 3 and xyz. At that point i is 18, past the
                        // limit of 14, and the loop ends. Values cannot contain a closing bracket,
                        // and keys must be integers.
                        int i = 2;
                        while (i < splits.Length - 3)
                        {
                            string value = this.ReadUntil(splits, i, ',');
                            i += value.Length + 1;
                            string text = this.ReadUntil(splits, i, ')');
                            i += text.Length + 3;
                            GetPrivateTournamentsCommand.TournamentAttribute item = new GetPrivateTournamentsCommand.TournamentAttribute
                            {
                                Key = Convert.ToInt32(value),
                                Value = text
                            };
                            this.Attributes.Add(item);
                        }
                    }
                    return true;
                }
                return false;
			}
			
			/// <summary>
			/// Returns the text from start up to but not including the delimiter, or the rest of
			/// the string when the delimiter is missing.
			/// </summary>
			private string ReadUntil(string str, int start, char delimiter)
			{
				string result;
				int end = str.IndexOf(delimiter, start);
				if (end != -1)
				{
					result = str.Substring(start, end - start);
				}
				else
				{
					result = str.Substring(start);
				}
				return result;
			}

			public long TimestampMs;
			
			public int Id;
			
			public int Status;
			
			public int Kind;
			
			public int Size;
			
			public DateTime StartTime;
			
			public string Name;
			
			public List<TournamentAttribute> Attributes = new List<GetPrivateTournamentsCommand.TournamentAttribute>();
		}

	}
}
