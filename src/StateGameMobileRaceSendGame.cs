/*
 * Extends race sending so billing editions also request the player's best rank, then uses the
 * reply to update sponsored-ski status. When a network transfer child changes without error and
 * holds that rank command, the won and lost results go to the race-finished state.
 */
using Achievements2;
using Magic.Game;
using Magic.Game.Common.User;
using UnityEngine;

public class StateGameMobileRaceSendGame : StateGameRaceSendGame
{
    public StateGameMobileRaceSendGame()
    {
    }
    
    protected override void SendRaceRequests()
    {
        base.SendRaceRequests();
        XmlGameEdition edition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
        if (edition.InAppBilling)
        {
            // The rank request is queued on the shared network transfer after the base race
            // requests.
            State.Get<StateNetworkTransfer>().AddCommand(new GetBestRank(null));
        }
    }
    
    public override void OnChildChanged(ControlNode callback)
    {
        StateNetworkTransfer stateNetworkTransfer = callback as StateNetworkTransfer;
        // Only a transfer that finished without error and contains a GetBestRank command updates
        // sponsored-ski status; other child changes go straight to the base.
        if (stateNetworkTransfer != null && !stateNetworkTransfer.HadError)
        {
        	GetBestRank getBestRank = stateNetworkTransfer.FindCommand<GetBestRank>();
        	if(getBestRank != null)
        	{
        		StateGameMobileRaceFinished finished = State.Get<StateGameMobileRaceFinished>();
        		EconomyManager economyManager = State.Get<EconomyManager>();
        		bool justWon, justLost;
        		// The economy manager uses the returned rank to update sponsored-ski ownership and
        		// reports whether it was just won or lost.
        		economyManager.UpdateSponsoredSki(getBestRank.rank, out justWon, out justLost);
        		finished.JustWonSponsoredSki = justWon;
        		finished.JustLostSponsoredSki = justLost;
        	}
        }
        
        // The flags are set before the base handling runs.
        base.OnChildChanged(callback);
    }
}
