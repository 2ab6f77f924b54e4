/// <summary>
/// Shows a modal help text chosen by the type of the state that opened it, and closes on OK.
/// </summary>
public class StateMenuQuickHelp:State
{
	public StateMenuQuickHelp()
		: base()
	{

	}

	public Magic.Gui.Unity.Controls.Button ButtonOk;

	public Magic.Gui.Unity.Controls.Text Text;

	public override void Deinit()
	{
		Get<MenuBarManager>().ShowLast(this);
		base.Deinit();
	}

	public override void Initialize()
	{
		IsModal = true;
		Get<MenuBarManager>().Register(this);
		this.SetLayout(Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateMenuQuickHelp"));
		
		ButtonOk.OnClick = OnOkClicked;
		// The key is the text's qualified id, a dot and the parent's class name, e.g. id Foo under
		// StateMenuLogin gives Foo.StateMenuLogin.
		Text.SetCaption(global::App.Core.StringTable.Translate(Text.GetQualifiedId() + "." + Parent.GetType().Name));
	}

	private void OnOkClicked(Magic.Gui.Unity.Controls.Button button)
	{
		this.Close();
	}
}
