using App.Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// shows a message (a result, not an error): its text and an Ok button that closes it
/// </summary>
public class StateMessage : State
{
	/// <summary>
	/// button that closes the message
	/// </summary>
	public Button ButtonOk;

	/// <summary>
	/// control with the message text
	/// </summary>
	public Text Text;

	public override void Enter()
	{
		this.IsModal = true;
		Enter((GuiLayout)GuiReader.LoadGui(this, "StateMessage", null));
		State.Get<MenuBarManager>().Register(this);
		// Ok is the only way out and carries no answer.
		this.ButtonOk.OnClick = b => this.LeaveState();
		base.Enter();
	}

	/// <summary>
	/// the same state shows the next message
	/// </summary>
	public override void ReEnter(ref bool result)
	{
		result = true;
	}

	public override void Leave()
	{
		// Restores the menu bar state registered in Enter.
		State.Get<MenuBarManager>().ShowLast(this);
		base.Leave();
	}
}
