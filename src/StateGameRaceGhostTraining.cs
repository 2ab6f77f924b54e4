/*
 * Declares an empty State subclass with no members of its own.
 */
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.Profile;
using RaceControls;

public class StateGameRaceGhostTraining : State {
}
