/*
 * Looks up the nicknames of players linked to a social network id, collecting the tokens of the
 * first output into PlayerNames, which is recreated on each parse.
 */
using System.Collections.Generic;
using App.Configuration;
using UnityEngine;

namespace Achievements2
{
	public class GetPlayersByFbIdCommand : Networking.ClientCommand
	{
		public GetPlayersByFbIdCommand(State state, string fbid) : base(state, "getplayersbyfbid")
		{
			this.AddParameter("fbid", fbid);
		}
		
		public List<string> PlayerNames;
		
		public override bool ParseResponse()
		{
			this.PlayerNames = new List<string>();

			if (!this.HasError())
			{
				string playerNames;
				this.GetResponseAt(0, out playerNames);

                ValueReader reader = new ValueReader(ref playerNames);
				while (reader.HasMore())
				{
					string playerName = reader.NextToken();

                    // Empty tokens are skipped rather than failing the parse.
                    if (!string.IsNullOrEmpty(playerName))
					{
						this.PlayerNames.Add(playerName);
					}
				}
				
				return true;
			}

			return false;
		}
	}
}
