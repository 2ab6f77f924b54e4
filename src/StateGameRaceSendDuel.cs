/*
 * Sends the player's duel result to the game server and picks the next state from the replies.
 * Enter has SendDuelRequests queue commands on StateNetworkTransfer: for a public duel, the result
 * plus a ranking request; otherwise a friend duel result; in both cases an invitation count
 * request. Enter then calls RemoveSelfState<StateNetworkTransfer>() and clears the race credit and
 * results. OnChildChanged later receives the transfer state, copies ranking and invitation data
 * into the menu states and moves to StateGameRaceFinishedDuel. It goes back to the duel menu when
 * the transfer failed or is missing.
 */
using System.Collections.Generic;
using Achievements2;
using App.Core;
using GameServerCalls;
using Magic.Game.Common.User;
using RaceControls;

public class StateGameRaceSendDuel : State
{
    public StateGameRaceSendDuel()
    {
    }

    public override void OnChildChanged(ControlNode aParent)
    {
        base.OnChildChanged(aParent);

        StateNetworkTransfer lState = aParent as StateNetworkTransfer;
        // The else branch below also runs when aParent is not a StateNetworkTransfer, not only
        // when a transfer fails.
        if (lState != null && lState.HadError == false)
        {
            StateGameRaceFinishedDuel lDuelResult = GetState<StateGameRaceFinishedDuel>();

            GetDuelRankingRequest lRankingResponse = lState.FindCommand<GetDuelRankingRequest>();
            // Each FindCommand result can be null when that command was not queued; only the
            // public-duel path queues the ranking request.
            if (lRankingResponse != null)
            {
                lDuelResult.Ranking = lRankingResponse.Entries;
                lDuelResult.RankingInt = lRankingResponse.Leaders;
                GetState<StateGameMenuPublicDuel>().RankingInt = lRankingResponse.Leaders;
            }

            GetNumInvitationsRequest lStatusCountResponse = lState.FindCommand<GetNumInvitationsRequest>();
            if (lStatusCountResponse != null)
            {
                // A popup is queued only when the count grew: with NewChallenges at 2, a reply of
                // 3 stores 3 and enqueues one popup, and a later reply of 3 does nothing.
                if (lStatusCountResponse.Count > GetState<StateGameMenuFriendDuel>().NewChallenges)
                {
                    GetState<StateGameMenuFriendDuel>().NewChallenges = lStatusCountResponse.Count;
                    StateNotificationPopup.NotificationEntry lRequest = new StateNotificationPopup.NotificationEntry();
                    lRequest.title = StringTable.Translate("StateNotificationPopup.LabelTitle.DuelInvitation");
                    lRequest.description = StringTable.Translate("StateNotificationPopup.TextDesc.DuelInvitation");
                    lRequest.description = lRequest.description.Replace("%c%", lStatusCountResponse.Count.ToString());
                    lRequest.iconPath = StringTable.Translate("StateNotificationPopup.IconPath.DuelInvitation");
                    GetState<StateNotificationPopup>().EnqueueEntry(lRequest);
                }
            }

            SendDuelRequest lSendDuelChallengeResultResponse = lState.FindCommand<SendDuelRequest>();
            if (lSendDuelChallengeResultResponse != null)
            {
                // The host flag mirrors the server's Success value for the public duel submission.
                GetState<ModeGameRace>().Duel.IsHost = lSendDuelChallengeResultResponse.Success;

                // 結果を処理してFinishedへ
                ChangeState(lDuelResult);
            }
            else
            {
                // All three branches end in StateGameRaceFinishedDuel; they differ only in which
                // reply data is stored on it first.
                SendFriendDuelRequest lSendFriendDuelChallengeResultResponse = lState.FindCommand<SendFriendDuelRequest>();
                if (lSendFriendDuelChallengeResultResponse != null)
                {
                    GetState<StateGameRaceFinishedDuel>().FriendDuelResult = lSendFriendDuelChallengeResultResponse.Result;

                    // 結果を処理してFinishedへ
                    ChangeState(GetState<StateGameRaceFinishedDuel>());
                }
                else
                {
                    // 結果を処理してFinishedへ
                    ChangeState(GetState<StateGameRaceFinishedDuel>());
                }
            }
        }
        else
        {
            //リザルトには行けないので、メニューに戻す
            GetState<StateGameMenuDuel>().NextDuelInfo = new StateGameMenuDuel.DuelInfo(GetState<ModeGameRace>().CurrentRaceType, false, false);
            // The duel menu becomes the active child of ModeGameMenu, and ReturnToModeMenu is
            // called only when StateLoading reports the scene as not loaded.
            GetState<ModeGameMenu>().SetActiveChild(GetState<StateGameMenuDuel>());
            if (GetState<StateLoading>().IsLoaded() == false)
            {
                GetState<ModePlay>().ReturnToModeMenu();
            }
        }
    }

    public override void Enter()
    {
        base.Enter();
        ModeGameRace lModeGameRace = GetState<ModeGameRace>();
        // Commands must be queued before RemoveSelfState<StateNetworkTransfer>() is called; their
        // replies arrive later through OnChildChanged.
        SendDuelRequests();
        RemoveSelfState<StateNetworkTransfer>();

        // SendDuelRequests has already passed the credit and final time into the request objects,
        // so the credit is zeroed and the results cleared only after those values are captured.
        lModeGameRace.SetCredit(0, 0f);
        lModeGameRace.RaceInfo.SetResults((List<GhostData.Ghost>)null);
    }

    /// <summary>
    /// レースを終えた処理
    /// </summary>
    protected virtual void SendDuelRequests()
    {
        ModeGameRace lModeGameRace = GetState<ModeGameRace>();
        TargetableWorld lTargetableWorld = lModeGameRace.RaceWorld.GetTargetableWorld();
        RaceGameData lPlayerResult = lTargetableWorld.LocalPlayerResult;

        // A zero credit is only logged; the request is still built and sent with it.
        if (lPlayerResult.Credit == 0)
        {
            Global.LogError("Credit in race data is 0", null);
        }

        FriendDuelData lDuel = lModeGameRace.Duel;

        // Both conditions are required; a public race type whose duel data is not AcquiredDuelData
        // falls through to the friend-duel request.
        if (lModeGameRace.CurrentRaceType == RaceType.DUEL_PUBLIC && lDuel is AcquiredDuelData)
        {
            AcquiredDuelData lPublicDuel = lDuel as AcquiredDuelData;
            // With a score key k and a final time of 61234, the cost text is "(k,61234)".
            string lCostText = "(" + lPublicDuel.Score.Key + "," + lPlayerResult.TotalFinalTime() + ")";

            SendDuelRequest lSendChallengeResultRequest = new SendDuelRequest
            (
                this,
                lDuel.Id,
                lPlayerResult.Credit,
                lPlayerResult.CreateSerializedString(),
                lCostText
            );
            GetState<StateNetworkTransfer>().AddCommand(lSendChallengeResultRequest);

            XmlGameEdition lGameEdition = (XmlGameEdition)GetState<GameArgumentsBase>().Edition;
            // An edition with at least one location asks for the local ranking, and one with none
            // asks for the global ranking.
            GetDuelRankingRequest.RankingType lRankingRequestType = lGameEdition.Locations.Length > 0 ? GetDuelRankingRequest.RankingType.Local : GetDuelRankingRequest.RankingType.Global;

            GetDuelRankingRequest lRankingRequest = new GetDuelRankingRequest(this, lModeGameRace.GetMaxPlayerCount(), lRankingRequestType);
            GetState<StateNetworkTransfer>().AddCommand(lRankingRequest);
        }
        else
        {
            string lCostText = "(time_ms," + lPlayerResult.TotalFinalTime() + ")";

            // The surrender state passes true as the last argument; this submission passes false.
            SendFriendDuelRequest lSendFriendChallengeResultRequest = new SendFriendDuelRequest
            (
                this,
                lDuel.Id,
                lPlayerResult.Credit,
                lPlayerResult.CreateSerializedString(),
                lCostText,
                false
            );
            GetState<StateNetworkTransfer>().AddCommand(lSendFriendChallengeResultRequest);
        }

        GetNumInvitationsRequest lStatusCountRequest = new GetNumInvitationsRequest(this);
        GetState<StateNetworkTransfer>().AddCommand(lStatusCountRequest);
    }
}
