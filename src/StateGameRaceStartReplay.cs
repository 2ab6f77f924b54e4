/*
 * Starts playback of recorded race data. A() clears results and marks the race finished for a
 * single-ghost replay. When no ranking entry was given, it builds one from the replay's nickname,
 * country and total time. It then rewinds to the first round, gives the session to ModeGameRace in
 * replay mode and switches to racing. Deinit clears the inputs so the next replay starts from a
 * clean state.
 */
using System.Collections.Generic;

using Magic;
using Magic.Game.Common.User;
using App.Core;
using Achievements2;
using RaceControls;

public class StateGameRaceStartReplay : State
{
    public RaceGameData	ReplayData;
	public GetRankingCommand.RankingEntry 	RankInfo;
	public bool 		IsSingleGhostReplay;

	public override void Deinit()
	{
		base.Deinit();

		ReplayData = null;
		RankInfo = null;
		IsSingleGhostReplay = false;
	}

	public override void A()
	{
		base.A();

		
		ModeGameRace mgr = Get<ModeGameRace>();
		
		if (IsSingleGhostReplay)
		{
			mgr.RaceInfo.SetResults((List<GhostData.Ghost>)null);
			mgr.RaceInfo.isFinished = true;
			
		}
		
		// Points takes the replay's total final time.
		if (RankInfo == null)
		{
			RankInfo = new GetRankingCommand.RankingEntry();
			RankInfo.Nickname = ReplayData.Info.Nickname;
			RankInfo.Points = ReplayData.TotalFinalTime();
			RankInfo.Country = ReplayData.Info.Country;
		}
		ReplayData.currentRoundIndex = 0;
		mgr.SetRaceSession(ReplayData, RankInfo);
		mgr.SetReplay(true);
		if (!mgr.CurrentTrackTypeIsParallel)
		{
			mgr.CreateSkier();
		}
		
		StateGameRaceRacing raceRacing = Get<StateGameRaceRacing>();
		// The racing state gets the same flag so it can tell a single-ghost replay from others.
		raceRacing.IsSingleGhostReplay = IsSingleGhostReplay;
		SwitchTo<StateGameRaceRacing>();
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
        State.TrackEvent("racestartreplay", null);
	}
}
