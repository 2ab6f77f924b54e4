using Magic.Gui.Unity.Controls.Messageboxes;

public class StateGameOptions : State
{
}
