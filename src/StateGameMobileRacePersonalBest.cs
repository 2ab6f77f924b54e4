/*
 * Extends the personal-best screen with optional share and price controls and posts the best time
 * to Facebook. BuildSharingTargets adds Facebook targets only when Facebook is enabled and the
 * profile's social network type matches. PostBestTime fills StateFbPost's message from a template
 * chosen by game mode and race type, then replaces its placeholders and opens that state. OnEnter
 * wires the share button and shows the "gfp" item price when those controls exist.
 */
using System.Collections.Generic;
using App.Core;
using Magic.Game;
using Magic.Game.Common.User;
using Magic.Gui;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Magic.Gui.Unity.Reader;

public class StateGameMobileRacePersonalBest : StateGameRacePersonalBest
{
    /// <summary>
    /// Both fields carry OptionalField and may be null, so OnEnter checks each before use.
    /// </summary>
    [OptionalField(new MagicPlatform[] {})]
    public Button ButtonShare;
    [OptionalField(new MagicPlatform[] {})]
    public Label LabelPrice;
    

    
    protected override List<string> BuildSharingTargets()
    {
        List<string> list = base.BuildSharingTargets();
        // Facebook targets need both the platform check and a profile social network type of 2;
        // any other type falls back to the default target.
        bool flag = pN.IsFacebookEnabled() && State.Get<ProfileManager>().CurrentProfile.Player.SocialNetworkType == 2;
        int num = State.Get<EconomyManager>().GetItemCreditsById("gfp");
        if (flag)
        {
            list.Add("fb");
            // A positive "gfp" credit count picks the gift variant: with 0 credits the list gains
            // "fb" and "fbshare", with 3 it gains "fb" and "fbsharegift".
            string value = (num <= 0) ? "fbshare" : "fbsharegift";
            list.Add(value);
        }
        else
        {
            list.Add("default");
        }
        return list;
    }
    
    
    public override void OnEnter()
    {
        base.OnEnter();
        
        if(ButtonShare != null)
        {
            ButtonShare.OnClick = ButtonShare_Click;
        }
        
        if (LabelPrice != null)
        {
            int price = State.Get<EconomyManager>().GetItemCreditsById("gfp");
            LabelPrice.SetCaption(State.Get<EconomyManager>().GetInventoryName(price, true));
        }
    }
    
    protected void PostBestTime()
    {
        StateFbPost stateFbPost = State.Get<StateFbPost>();
        stateFbPost.ConfirmMessage = null;
        // A non-default game mode or a parallel track wins over the race type, so a parallel
        // training run uses the mini-mode text.
        if (this.pm.CurrentGameMode != GameMode.DEFAULT || this.pm.CurrentTrackTypeIsParallel)
        {
            stateFbPost.PostMessage = StringTable.Translate("StateGameRacePersonalBest.PostBestTimeMiniMode");
        }
        else if (this.pm.CurrentRaceType == RaceType.TRAINING)
        {
            stateFbPost.PostMessage = StringTable.Translate("StateGameRacePersonalBest.PostBestTimeTraining");
        }
        else if (this.pm.CurrentRaceType == RaceType.TOURNAMENT)
        {
            stateFbPost.PostMessage = StringTable.Translate("StateGameRacePersonalBest.PostBestTimeTournament");
        }
        else if (this.pm.CurrentRaceType == RaceType.QUALIFYING)
        {
            stateFbPost.PostMessage = StringTable.Translate("StateGameRacePersonalBest.PostBestTimeQualification");
        }
        StateGameMenuModeSelection.Mode mode = StateGameMenuModeSelection.ToMode(this.pm.CurrentGameMode, this.pm.CurrentTrackTypeIsParallel);
        // Each placeholder is replaced in turn: %mode% with the translated mode name, %time% with
        // the formatted total final time, %w% with the weather, %t% with the track.
        stateFbPost.PostMessage = stateFbPost.PostMessage.Replace("%mode%", StringTable.Translate("StateMenuModeSelection." + mode));
        stateFbPost.PostMessage = stateFbPost.PostMessage.Replace("%time%", ModeGameRace.FormatTime(this.pn.TotalFinalTime()));
        stateFbPost.PostMessage = stateFbPost.PostMessage.Replace("%w%", StringTable.Translate(this.pm.CurrentWeather.ToString()));
        stateFbPost.PostMessage = stateFbPost.PostMessage.Replace("%t%", StringTable.Translate(this.pm.CurrentTrackName));
        this.Open<StateFbPost>();
    }
    
    
    void ButtonShare_Click(Button sender)
    {
        PostBestTime();
    }
}
