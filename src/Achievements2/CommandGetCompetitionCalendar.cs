/*
 * Fetches the competition calendar for an edition. When at least three values arrive, value 0
 * (milliseconds since 1 January 1970) becomes calendarDate, value 1 becomes details, and the
 * client clock is noted in clientTimestamp.
 */
using System;
using Networking;
using App.Core;

namespace Achievements2
{
	public class GetCompetitionCalendar : ClientCommand
	{
		public DateTime calendarDate;

		public string details;

		public double clientTimestamp;

		public GetCompetitionCalendar(State owner, string edition)
			: base(owner, "getcompetitioncalendar")
		{
			AddParameter("edition", edition);
		}

		public override bool ParseResponse()
		{
			if (!HasError())
			{
				int num = GetResponseCount();
				if (num > 2)
				{
					string value;
					GetResponseAt(0, out value);
					long num2 = long.Parse(value);
					// ToLocalTime treats the kindless base date as UTC, so 86400000 becomes 2
					// January 1970 00:00 UTC shown in local time.
					calendarDate = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds(num2).ToLocalTime();
					clientTimestamp = Global.RealtimeSeconds();
					GetResponseAt(1, out details);
				}
				return true;
			}
			return false;
		}
	}
}
