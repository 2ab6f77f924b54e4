/*
 * Creates a private tournament for a tournament id with a start time, a duration and optional
 * properties, succeeding when the reply has no error.
 */
using System;
using Networking;
using Magic.Game.Common.User;
using App.Core;


namespace AdGeometry
{
	public class CreatePrivateTournament : ClientCommand
	{
		public enum Duration
		{
			/// <summary>
			/// Values are seconds; for example, MIN_15 is 900.
			/// </summary>
			MIN_15 = 900,
			MIN_30 = 1800,
			MIN_60 = 3600,
			MIN_120 = 7200,
			MIN_240 = 14400
		}

		public CreatePrivateTournament(State owner, DateTime startTime, Duration duration, int tournamentId, string properties)
			: base(owner, "createprivatetournament")
		{
			DateTime dateTime = startTime.ToUniversalTime();
			DateTime dateTime2 = new DateTime(1970, 1, 1);
			// Ticks are 100 ns, so dividing by 10000 yields milliseconds since 1970 UTC; one
			// second past midnight on 1 January 1970 gives 1000.
			long num = (dateTime.Ticks - dateTime2.Ticks) / 10000L;
			AddParameter("starttime", num);
			AddParameter("duration", (int)duration);
			AddParameter("tournamentid", tournamentId);
			if (!string.IsNullOrEmpty(properties))
			{
				AddParameter("properties", properties);
			}
		}

		public override bool ParseResponse()
		{
			return !(HasError());
		}
	}
}
