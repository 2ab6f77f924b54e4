/*
 * Asks for private tournaments pending since a timestamp, and reads back a new timestamp and the
 * tournament list.
 */
using System;
using System.Collections.Generic;
using App.Configuration;
using UnityEngine;

namespace Achievements2
{
	/// <summary>
	/// Gets the pending private tournaments since the given timestamp.
	/// </summary>
	public class GetPendingPrivateTournamentsCommand : Networking.ClientCommand
	{
		public System.DateTime LocalTime;

		public List<GetPrivateTournamentsCommand.PrivateTournament> PendingTournaments;

		public long Timestamp;
		
		public GetPendingPrivateTournamentsCommand(State state, long timestamp) : base(state, "getpendingprivatetournaments")
		{
			this.AddParameter("timestamp", timestamp);
		}

		public override bool ParseResponse()
		{
			// A new list is made on every parse, even when the server reported an error.
			this.PendingTournaments = new List<GetPrivateTournamentsCommand.PrivateTournament>();

			if (!this.HasError())
			{
				string tourniments;
				this.GetResponseAt(0, out tourniments);
				
				this.Timestamp = long.Parse(tourniments);
				if (this.Timestamp > 0)
				{
					// The value is milliseconds since the Unix epoch; the epoch DateTime has
					// unspecified kind, which ToLocalTime treats as UTC.
					this.LocalTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds((double)this.Timestamp).ToLocalTime();
				}
				
				string tournimentsString;
				this.GetResponseAt(1, out tournimentsString);

				ValueReader reader = new ValueReader(ref tournimentsString);
                while (reader.HasMore())
				{
					string tournament = reader.NextToken();

                    GetPrivateTournamentsCommand.PrivateTournament g = new GetPrivateTournamentsCommand.PrivateTournament();
					// The Parse result is ignored here, so an entry that fails to parse is still
					// added with default fields.
					g.Parse(tournament);
					
					this.PendingTournaments.Add(g);
				}
				
				return true;
			}
			
			return false;
		}
	}
}
