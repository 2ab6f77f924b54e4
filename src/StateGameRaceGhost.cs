/*
 * Declares an empty subclass of State that adds no members or behaviour.
 */
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;

public class StateGameRaceGhost : State {
}
