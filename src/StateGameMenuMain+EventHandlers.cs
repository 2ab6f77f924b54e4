
public partial class StateGameMenuMain
{
    /// <summary>
    /// Next frame delegate to change to the credits.
    /// </summary>
    private void _toCreditsInNextFrame() 
    {
        // Opened with OpenAt, like the other content pages; account and exit states use
        // InjectOverOnce.
        OpenAt<StateMenuCredits>();
    }

    /// <summary>
    /// Next frame delegate to change to track selection.
    /// </summary>
    private void _toTracksInNextFrame()
    {
        OpenAt<StateGameMenuTrackSelection>();
    }

    /// <summary>
    /// Next frame delegate to change to mode selection.
    /// </summary>
    private void _toModeSelectionInNextFrame()
    {
        OpenAt<StateGameMenuModeSelection>();
    }

    /// <summary>
    /// Next frame delegate to change to the duel menu.
    /// </summary>
    private void _toDuelMenuInNextFrame()
    {
        OpenAt<StateGameMenuDuel>();
    }

    /// <summary>
    /// Next frame delegate to change to the login.
    /// </summary>
    private void _toLoginInNextFrame()
    {
        // Second hop: the fade's callback queues the login for one more frame.
        AddOnceDelegate(_doLogin, takeover: false);
    }

    /// <summary>
    /// Next frame delegate to change to the signup.
    /// </summary>
    private void _toSignupInNextFrame()
    {
        InjectOverOnce<StateMenuSignup>();
    }

    /// <summary>
    /// Next frame delegate to change to the exit state.
    /// </summary>
    private void _doExitInNextFrame() 
    {
        // Used by OnBackRequested. _doQuitInNextFrame does the same for the exit button.
        InjectOverOnce<StateMenuExit>();
    }

    /// <summary>
    /// Next frame delegate to change to the exit state from the exit button.
    /// </summary>
    private void _doQuitInNextFrame()
    {
        InjectOverOnce<StateMenuExit>();
    }

    /// <summary>
    /// Next frame delegate to change to the profile deletion.
    /// </summary>
    private void _toLogoutStateInNextFrame()
    {
        // Leads to StateMenuProfileDelete; HasStateError reads its Cancelled flag.
        AddOnceDelegate(_doLogout, takeover: false);
    }

    /// <summary>
    /// Next frame delegate to change to the connect with facebook.
    /// </summary>
    private void _toConnectInNextFrame()
    {
        // Connect and invite also take two deferred steps, like login and logout.
        AddOnceDelegate(_doConnect, takeover: false);
    }

    /// <summary>
    /// Next frame delegate to change to the invite with facebook.
    /// </summary>
    private void _toInviteInNextFrame()
    {
        AddOnceDelegate(_doInvite, takeover: false);
    }

    /// <summary>
    /// Next frame delegate to change to the login.
    /// </summary>
    private void _doLogin()
    {
        InjectOverOnce<StateMenuLogin>();
    }

    /// <summary>
    /// Next frame delegate to run the delete procedure.
    /// </summary>
    private void _doLogout()
    {
        InjectOverOnce<StateMenuProfileDelete>();
    }

    /// <summary>
    /// Next frame delegate to run the connect procedure.
    /// </summary>
    private void _doConnect(){
        InjectOverOnce<StateMenuFbConnect>();
    }

    /// <summary>
    /// Next frame delegate to run the invite procedure.
    /// </summary>
    private void _doInvite()
    {
        InjectOverOnce<StateMenuFbInvite>();
    }
}
