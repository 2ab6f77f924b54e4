/*
 * Duel track update menu in which, with in-app billing, a track counts as activated only when the
 * billing inventory holds at least one of it; otherwise the base rule decides.
 */
using AdGeometry;
using Magic.Game.Common.User;

public class StateGameMobileMenuUpdateDuelTracks : StateGameMenuUpdateDuelTracks
{
    private XmlGameEdition m_gameEdition;

    public override void OnEnter()
    {
        // The edition is stored before base.OnEnter runs.
        this.m_gameEdition = State.Get<GameArgumentsBase>().Edition as XmlGameEdition;
        base.OnEnter();
    }

    protected override bool IsTrackActivated(XmlAppTrack track)
    {
        if (this.m_gameEdition.InAppBilling)
        {
            InAppInventory inventory = State.Get<Game>().IabManager.Inventory;
            bool flag = inventory.GetItemCounts().GetCount(track.Name) > 0;
            return flag;
        }
        return base.IsTrackActivated(track);
    }
}
