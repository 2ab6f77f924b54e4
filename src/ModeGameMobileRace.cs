/*
 * Mobile race mode that uses ControlSchemeManager as its live controls, hands the active scheme to
 * the HUD once the race world is ready, and always hides racing lines.
 */
using App.Controls;
using RaceControls;
using Skiing;

public class ModeGameMobileRace : ModeGameRace
{
    public ModeGameMobileRace()
    {
    }

    public override ControlInputBase CreateLiveControls()
    {
        ControlSchemeManager k = new ControlSchemeManager();
        return k;
    }

    public override void OnRaceWorldReady()
    {
        ControlSchemeManager k = LiveControls as ControlSchemeManager;
        // The HUD receives the scheme first so it builds its overlay before ApplySettings is given
        // the HUD's InputView.
        State.Get<Hud>().OnRaceEvent(k.ResetSent());

        k.ResetSent().ApplySettings(State.Get<Hud>().InputView as PedalInputOverlay);
    }

	protected override void SetRacingLinesVisible (bool vShowLogo)
	{
		// The argument is ignored; racing lines are always hidden.
		base.SetRacingLinesVisible(false);
	}
}
