/*
 * Debug menu that loads the StateDebugMenu layout and treats the buttons placed on its menu and
 * functions canvases as pools of free slots. Enter hides every slot, then AddMenuButton and
 * AddFunctionButton each claim the next free slot, give it a caption and a click callback, and
 * show it. The menu either switches to the functions canvas or opens the console as a child, and
 * GoBack and OnChildFinished undo these steps.
 */
using Magic.Game;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;

using Magic.Gui.Unity.Reader;
using App.Core;

/// <summary>
/// debugger state
/// </summary>
public class StateDebugMenuImpl : StateDebugMenu
{
    #region Fileds

    public Magic.Gui.Unity.Controls.Canvas CanvasContent;

    public Magic.Gui.Unity.Controls.Canvas CanvasFunctions;

    public Magic.Gui.Unity.Controls.Canvas CanvasMenu;

    /// <summary>
    /// Free slots left on the functions canvas; the list is filled in Enter, so AddFunctionButton
    /// needs Enter to have run first.
    /// </summary>
    protected List<Magic.Gui.Unity.Controls.Button> functionButtons;

    protected List<Magic.Gui.Unity.Controls.Button> menuButtons;

    protected List<Magic.Gui.Unity.Controls.Button> contentButtons;

    #endregion

    #region Methodes

    /// <summary>
    /// a child finished
    /// </summary>
    /// <param name="child"></param>
    public override void OnChildFinished(ControlNode child)
    {
        base.OnChildFinished(child);
        if (child is StateConsole)
        {
            // The content canvas, hidden when the console opened, is shown again and the menu
            // becomes modal once more.
            this.Show(true);
        }
    }

    /// <summary>
    /// Enter state.
    /// </summary>
    public override void Enter()
    {
        base.Enter();
        
        Enter((GuiLayout)GuiReader.LoadGui(this, "StateDebugMenu", null));
        
        this.CanvasMenu.Visible = true;
        this.CanvasContent.Visible = false;
        this.CanvasFunctions.Visible = false;

        // Buttons are kept in the order the layout returns them, and the first entry is the next
        // slot handed out.
        menuButtons = CanvasMenu.GetAllControlsByType<Magic.Gui.Unity.Controls.Button>().ToList();
        functionButtons = CanvasFunctions.GetAllControlsByType<Magic.Gui.Unity.Controls.Button>().ToList();

        foreach (var btn in menuButtons)
        {
            btn.Visible = false;
        }
        foreach (var btn in functionButtons)
        {
            btn.Visible = false;
        }

        this.AddMenuButton("Console", (btn) => this.OnConsoleButton());
        this.AddMenuButton("Functions", (btn) => this.OnFunctionsButton());
        this.AddFunctionButton("Delete Player Prefs", (btn) => PlayerPrefs.DeleteAll());
    }

    /// <summary>
    /// shows or hides all contents
    /// </summary>
    /// <param name="show"></param>
    public override void Show(bool show = true)
    {
        base.Show(show);

        this.CanvasContent.Visible = show;
        this.IsModal = show;
    }

    public void AddFunctionButton(string text, Action<Magic.Gui.Unity.Controls.Button> callback)
    {
        // With no free slot left the request is dropped silently, so the layout's button count
        // caps how many functions can be added.
        if (functionButtons.Count > 0)
        {
            Magic.Gui.Unity.Controls.Button button = functionButtons[0];
            button.Visible = true;
            button.SetCaption(text);
            button.OnClick = callback;
            functionButtons.RemoveAt(0);
        }
    }

    public void AddMenuButton(string text, Action<Magic.Gui.Unity.Controls.Button> callback)
    {
        if (menuButtons.Count > 0)
        {
            Magic.Gui.Unity.Controls.Button button = menuButtons[0];
            button.Visible = true;
            button.SetCaption(text);
            button.OnClick = callback;
            menuButtons.RemoveAt(0);
        }
    }

    /// <summary>
    /// show the console
    /// </summary>
    private void OnConsoleButton()
    {
        StateConsoleBase console = State.Get<StateConsoleBase>();
        if (console == null)
        {
            return;
        }

        // Returning when the console is already entered keeps the shared console from being added
        // twice.
        if (console.IsEntered)
        {
            return;
        }

        this.CanvasContent.Visible = false;
        this.AddChild(console);
    }

    /// <summary>
    /// show the function buttons
    /// </summary>
    private void OnFunctionsButton()
    {
        this.CanvasFunctions.Visible = true;
        this.CanvasMenu.Visible = false;
    }

    /// <summary>
    /// overwrite this method, to define want to happens if the back button was pressed.
    /// </summary>
    public override void GoBack()
    {
        // Back first closes any open child such as the console, then returns from the functions
        // canvas to the menu, and only after that falls back to the base behavior.
        if (ChildList.Count > 0)
        {
            foreach (ControlNode child in ChildList)
            {
                this.RemoveChild(child);
            }
            return;
        }

        if (this.CanvasFunctions.Visible)
        {
            this.CanvasFunctions.Visible = false;
            this.CanvasMenu.Visible = true;
            return;
        }

        base.GoBack();
    }

    #endregion
}
