using Magic.Gui.Unity.Controls;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

/// <summary>
/// A screen with the menu bar (its layout's CanvasMenuBar), which the MenuBarManager shows and hides.
/// </summary>
public class StateMenuBar : State
{
	/// <summary>
	/// Follows the menu bar: while the bar is hidden, the open user sub-menu (CanvasSubUserMenu) closes with it.
	/// </summary>
	public void UpdateSocialMenu(bool visible)
	{
		Control root = RootControl as Control;
		if (root == null || visible)
		{
			return;
		}
		Canvas subMenu = root.GetControlById<Canvas>("CanvasSubUserMenu");
		if (subMenu != null)
		{
			subMenu.Visible = false;
		}
	}
}
