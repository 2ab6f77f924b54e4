/*
 * Fetches the world cup leaders' names from the first output into Leaders, one WorldCupLeader per
 * token.
 */
using System.Collections.Generic;
using App.Configuration;
using UnityEngine;

namespace Achievements2
{
	/// <summary>
	/// Gets the current world cup leaders.
	/// </summary>
	public class GetWorldCupLeadersCommand : Networking.ClientCommand
	{
        /// <summary>
        /// ParseResponse does not clear this list, so a second parse appends.
        /// </summary>
        public List<GetWorldCupLeadersCommand.WorldCupLeader> Leaders = new List<GetWorldCupLeadersCommand.WorldCupLeader>();
		public GetWorldCupLeadersCommand() : base(null, "getworldcupleaders")
		{
		}
		
		public override bool ParseResponse()
		{
			if (!this.HasError())
			{
				int outParams = this.GetResponseCount();
				// No outputs at all still counts as success with an empty list.
				if (outParams > 0)
				{
					string users;
					this.GetResponseAt(0, out users);

                    ValueReader reader = new ValueReader(ref users);
                    while (reader.HasMore())
					{
                        string user = reader.NextToken();
                        if (!string.IsNullOrEmpty(user))
						{
							GetWorldCupLeadersCommand.WorldCupLeader j = new GetWorldCupLeadersCommand.WorldCupLeader();
							j.Name = user;
							this.Leaders.Add(j);
						}
						else
						{
							// An empty token fails the parse, but names added before it stay in
							// Leaders.
							return false;
						}
					}
				}
				return true;
			}
			return false;
		}

		public class WorldCupLeader
		{
			public WorldCupLeader()
			{
			}

			public string Name;
		}
	}
}
