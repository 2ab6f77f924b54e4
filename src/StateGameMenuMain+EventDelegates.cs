using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;

public partial class StateGameMenuMain
{
        /// <summary>
        /// Event handler for the Worldcup button.
        /// </summary>
        /// 
        /// <param name="n">button calling the callback</param>
    private void OnPressButtonWorldcup(Magic.Gui.Unity.Controls.Button n) 
    {
        // Worldcup is the default track group.
        SelectTrackGroup(TrackGroup.DEFAULT, Magic.Game.Common.User.GameMode.DEFAULT);
    }

        /// <summary>
        /// Event handler for the Championship button.
        /// </summary>
        /// <param name="n">button calling the callback</param>
    private void OnPressButtonChampionship(Magic.Gui.Unity.Controls.Button n) 
    {
        SelectTrackGroup(TrackGroup.CHAMPIONSHIP, Magic.Game.Common.User.GameMode.DEFAULT);
    }

        /// <summary>
        /// Event handler called when the mini modes button was pressed.
        /// </summary>
        /// 
        /// <param name="n">the button instance calling the callback</param>
    private void OnPressButtonMiniModes(Magic.Gui.Unity.Controls.Button n) 
    {
        // The switch is deferred to a one-time delegate instead of running inside the click
        // handler.
        AddOnceDelegate(_toModeSelectionInNextFrame, takeover: true);
    }

        /// <summary>
        /// Event handler called when the duel mode button was pressed.
        /// </summary>
        /// 
        /// <param name="n">button instance calling the callback</param>
    private void OnPressButtonDuel(Magic.Gui.Unity.Controls.Button n) 
    {
        AddOnceDelegate(_toDuelMenuInNextFrame, takeover: true);
    }

        /// <summary>
        /// UI event handler called when settings were chosen.
        /// </summary>
        /// 
        /// <param name="n">button instance calling the callback</param>
    private void OnPressButtonSettings(Magic.Gui.Unity.Controls.Button n) 
    {
        // The dialog closes first; HandleButton then runs as its continuation.
        DialogService.CloseAndRun(this, () => HandleButton(n));
    }

        /// <summary>
        /// UI event handler called when credits were chosen.
        /// </summary>
        /// 
        /// <param name="n">button instance calling the callback</param>
    private void OnPressButtonCredits(Magic.Gui.Unity.Controls.Button n) 
    {
        DialogService.CloseAndRun(this, () => HandleButton(n));
    }

        /// <summary>
        /// Event handler called when an edit profile was chosen.
        /// </summary>
        /// 
        /// <param name="n">button instance calling the callback</param>
    private void OnPressButtonEdit(Magic.Gui.Unity.Controls.Button n) 
    {
        // Set before the fade, so the login state already has it when it is injected.
        State.Get<StateMenuLogin>().EditData = true;
        // Two deferred steps: the fade calls _toLoginInNextFrame, which queues _doLogin again.
        stateNavigator.FadeAndInvoke(this, _toLoginInNextFrame);
    }

        /// <summary>
        /// UI event handler called when logout buttons was chosen.
        /// </summary>
        /// 
        /// <param name="n">button calling the callback</param>
    private void OnPressButtonLogout(Magic.Gui.Unity.Controls.Button n) 
    {
        stateNavigator.FadeAndInvoke(this, _toLogoutStateInNextFrame);
    }

        /// <summary>
        /// Event handler for the back button pressing.
        /// </summary>
        /// 
        /// <param name="n">button calling the callback</param>
    private void OnPressButtonBack(Magic.Gui.Unity.Controls.Button n) 
    {
        HandleBack();
    }

        /// <summary>
        /// Event handler called when the login button was pressed.
        /// </summary>
        /// 
        /// <param name="n">the button instance calling the callback</param>
    private void OnPressButtonLogin(Magic.Gui.Unity.Controls.Button n) 
    {
        // Login and exit use takeover: false, unlike mini modes and duel.
        AddOnceDelegate(_toSignupInNextFrame, takeover: false);
    }

        /// <summary>
        /// Event handler called when a button of the "content" canvas are pressed.
        /// </summary>
        /// 
        /// <param name="n">the button instance calling the callback</param>
    private void OnPressAnyContentButton(Magic.Gui.Unity.Controls.Button n) 
    {
        HandleButton(n);
    }

        /// <summary>
        /// Event handler called when the exit button was pressed.
        /// </summary>
        /// 
        /// <param name="n">the button instance calling the callback</param>
    private void OnPressButtonExit(Magic.Gui.Unity.Controls.Button n) 
    {
        // The exit button and a back request with no back button both end in StateMenuExit.
        AddOnceDelegate(_doQuitInNextFrame, takeover: false);
    }

        /// <summary>
        /// UI event handler called when the connect button was pressed.
        /// </summary>
        /// 
        /// <param name="n">button instance calling the callback</param>
    private void OnPressButtonConnect(Magic.Gui.Unity.Controls.Button n) 
    {
        stateNavigator.FadeAndInvoke(this, _toConnectInNextFrame);
    }

        /// <summary>
        /// UI event handler called when a friend invite was chosen.
        /// </summary>
        /// 
        /// <param name="n">button instance calling the callback</param>
    private void OnPressButtonInvite(Magic.Gui.Unity.Controls.Button n)
    {
        stateNavigator.FadeAndInvoke(this, _toInviteInNextFrame);
    }
}
