/*
 * Ends a duel by surrender. Enter marks the duel active and pauses the race. For a friend duel, it
 * queues a SendFriendDuelRequest with true as the last argument and starts StateNetworkTransfer;
 * for any other duel type, it goes straight to StateGameRaceDuelResult. OnChildChanged moves to
 * the result state when a successful transfer holds the friend request. It goes back to the duel
 * menu when the transfer failed or aParent is not a transfer state.
 */
using GameServerCalls;
using Magic.Game.Common.User;
using RaceControls;

/// <summary>
/// 対戦を降参した時の動作
/// </summary>
public class StateGameRaceSurrenderDuel : State
{
    public StateGameRaceSurrenderDuel()
    {
    }

    public override void OnChildChanged(ControlNode aParent)
    {
        base.OnChildChanged(aParent);

        StateNetworkTransfer lState = aParent as StateNetworkTransfer;
        // A successful transfer without a SendFriendDuelRequest leaves the state unchanged.
        if (lState != null && !lState.HadError)
        {
            SendFriendDuelRequest lResult = lState.FindCommand<SendFriendDuelRequest>();
            if (lResult != null)
            {
                GotoState<StateGameRaceDuelResult>();
                return;
            }
        }
        else
        {
            ReturnToDuelMenu(false);
        }
    }

    private void ReturnToDuelMenu(bool aFlag)
    {
        GetState<StateGameMenuDuel>().NextDuelInfo = new StateGameMenuDuel.DuelInfo(GetState<ModeGameRace>().CurrentRaceType, aFlag, false);
        GetState<ModeGameMenu>().SetActiveChild(GetState<StateGameMenuDuel>());
        if (!GetState<StateLoading>().IsLoaded())
        {
            GetState<ModePlay>().ReturnToModeMenu();
        }
    }

    public override void Enter()
    {
        base.Enter();
        GetState<ModeGameRace>().Duel.IsActive = true;
        GetState<ModeGameRace>().SetPaused(true);

        if (GetState<ModeGameRace>().CurrentRaceType == RaceType.DUEL_FRIEND)
        {
            // Credit starts from ModeGameRace.Credit and is replaced by the race data's credit
            // when that is nonzero: 50 with a race credit of 0 stays 50, and a race credit of 80
            // gives 80.
            int lCredit = GetState<ModeGameRace>().Credit;
            int lTime = 0;
            string lTimeText = string.Empty;
            // Without a targetable world, the time is 0 and the race data text is empty, which
            // gives the cost text "(time_ms,0)".
            if (GetState<ModeGameRace>().RaceWorld.GetTargetableWorld() != null)
            {
                RaceGameData lRaceData = GetState<ModeGameRace>().RaceWorld.GetTargetableWorld().LocalPlayerResult;
                lTime = lRaceData.TotalFinalTime();
                lTimeText = lRaceData.CreateSerializedString();
                if (lRaceData.Credit != 0)
                {
                    lCredit = lRaceData.Credit;
                }
            }

            FriendDuelData lDuel = GetState<ModeGameRace>().Duel;
            string lCostText = "(time_ms," + lTime + ")";
            SendFriendDuelRequest lRequest = new SendFriendDuelRequest(this, lDuel.Id, lCredit, lTimeText, lCostText, true);
            GetState<StateNetworkTransfer>().AddCommand(lRequest);
            RemoveSelfState<StateNetworkTransfer>();
        }
        else
        {
            GotoState<StateGameRaceDuelResult>();
        }
    }
}
