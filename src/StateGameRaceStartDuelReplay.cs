/*
 * Plays back a saved duel once. Enter resets the time scale and runs StartReplayRace either as the
 * InitScene callback or at once. StartReplayRace returns false until the race world is ready. It
 * then loads the challenger's stored race data from the offline profile replay whose Slot equals
 * the duel Id and switches the race to replay mode. Finally it removes that replay from the
 * profile, saves it and goes to StateGameRaceRacing.
 */
using RaceControls;
using Results;

/// <summary>
/// 保存された対戦のリプレイを開始する動作
/// </summary>
public class StateGameRaceStartDuelReplay : State
{
    public bool ForceNewGame;

    private ModeGameRace ModeGameRaceRef;

    public StateGameRaceStartDuelReplay()
    {
    }

    public override void Enter()
    {
        base.Enter();
        ModeGameRaceRef = GetState<ModeGameRace>();
        ((ModeRace)ModeGameRaceRef).SetTimeScale(1f);
        StateLoading lStateLoading = GetState<StateLoading>();
        if (lStateLoading.IsLoaded())
        {
            ModeGameRaceRef.InitScene("InitScene", new i.InitWorldAction(StartReplayRace));
        }
        else
        {
            StartReplayRace();
        }
    }

    protected virtual bool StartReplayRace()
    {
        ModeGameRace lModeGameRace = GetState<ModeGameRace>();
        if (lModeGameRace.RaceWorld == null || !lModeGameRace.RaceWorld.IsReady)
        {
            return false;
        }

        XmlGameOfflineProfile lProfile = (XmlGameOfflineProfile)GetState<OfflineProfileManager>().CurrentProfile;
        XmlOfflineDuelProfile lReplay = lProfile.DuelReplays.Find(aReplay => aReplay.Slot.Equals(lModeGameRace.Duel.Id));

        RaceGameData lRaceData;
        RaceGameData.TryParse(lReplay.Players.Challenger.RaceDataText, out lRaceData);
        lModeGameRace.SetRaceSession(lRaceData, lReplay.Players.Challenger.RankingInfo);
        lModeGameRace.SetReplay(true);
        if (!lModeGameRace.CurrentTrackTypeIsParallel)
        {
            lModeGameRace.CreateSkier();
        }

        // Removing the entry before saving means the same replay cannot be found on a later visit.
        lProfile.DuelReplays.Remove(lReplay);
        GetState<OfflineProfileManager>().SaveProfiles();
        GetState<Hud>().Reset();

        StateGameRaceRacing lRacing = GetState<StateGameRaceRacing>();
        lRacing.IsSingleGhostReplay = false;
        GotoState<StateGameRaceRacing>();
        return true;
    }
}
