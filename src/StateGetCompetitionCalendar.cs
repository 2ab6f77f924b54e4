/*
 * Sends a sessionless request for the competition calendar of the current edition. Enter builds
 * and sends the single request. HandleResponse takes the reply and ends the state with Finish on
 * every path. When the reply has details, HandleResponse stores the client-to-server clock offset
 * in the menu state and the economy manager, then refreshes track activation from those details.
 */
using System;
using Networking;
using Achievements2;
using App.Core;

public class StateGetCompetitionCalendar : StateSendSessionless
{
	public StateGetCompetitionCalendar()
	{
	}

	override protected void HandleResponse(ClientCommand data)
	{
		GetCompetitionCalendar c = data as GetCompetitionCalendar;
		if (c == null)
		{
			// A reply of any other type is reported, and the state still finishes.
			Global.Fail("expected CommandGetCompetitionCalendar, received " + data);
			Finish();
			return;
		}

		if (c.details != null)
		{
			// add a time-difference value to the StateGameMenu, so that it is possible to check for the Calendar-Validity on client-side
			long timeDiffMs = (DateTime.Now.Ticks - c.calendarDate.Ticks) / TimeSpan.TicksPerMillisecond;
			// The offset is in milliseconds, and it is positive when the local clock is ahead of
			// the calendar date. Ticks are 100 ns, so a local clock 5 s ahead gives 50,000,000
			// ticks / 10,000 = 5000 ms.
			State.Get<StateGameMenuActivateTracks>().ServerDiffMs = timeDiffMs;
			State.Get<StateGameMenuActivateTracks>().RealtimeSinceLastCalendar = c.clientTimestamp;
			State.Get<StateGameMenuActivateTracks>().LastServerTime = c.calendarDate;

			State.Get<EconomyManager>().SetServerTimeDiff(timeDiffMs);

			// Track activation is refreshed only when details exist. A reply without details
			// leaves the timing values and activation unchanged.
			State.Get<UserConfigManager>().Config.TrackActivation.UpdateXml(c.details);
		}

		Finish();
	}

	public override void Enter()
	{
		base.Enter();

		ProtocolIndex = 0;

		GameArgumentsBase args = State.Get<GameArgumentsBase>();
		String editionId = args.Edition.Id;

		GetCompetitionCalendar req = new GetCompetitionCalendar(null, editionId);
		AddCommand(req);

		Send();
	}
}
