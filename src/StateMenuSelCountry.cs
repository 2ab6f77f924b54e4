using System;
using System.Collections.Generic;
using App.Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Networking;
using Button = Magic.Gui.Unity.Controls.Button;

/// <summary>
/// Modal country picker. It clones ButtonCountry once per entry in Countries, two per row. A click
/// reports the chosen entry's index.
/// </summary>
public class StateMenuSelCountry : State
{
    /// <summary>
    /// The button close
    /// </summary>
    public Button ButtonClose;

    /// <summary>
    /// The button country
    /// </summary>
    public Button ButtonCountry;

    /// <summary>
    /// The countries (country key and country name)
    /// </summary>
    public List<KeyValuePair<string, string>> Countries;

    /// <summary>
    /// The canvas scrollable with buttons
    /// </summary>
    public Canvas CanvasScroll;

    /// <summary>
    /// The canvas with buttons
    /// </summary>
    public Canvas CanvasContent;

    /// <summary>
    /// The _scroller
    /// </summary>
    private MomentumSwipeAnimator _scroller;

    /// <summary>
    /// this method is called prior to our state removal to be able to introduce any operation.
    /// </summary>
    public override void OnLeave()
    {
        // Restores the menu bar state registered in Initialize.
        State.Get<MenuBarManager>().ShowLast(this);

        base.OnLeave();
    }

    /// <summary>
    /// Handles the state's activation.
    /// </summary>
    public override void Initialize()
    {
        this.IsModal = true;

        this.SetRootControl(GuiReader.LoadGui(this, "StateMenuSelCountry", null));
        // The scroller is activated from the layout callback, not here.
        this.RootControl.LayoutCallback = this.registerScroller;

        State.Get<MenuBarManager>().Register(this);

        if (this.CanvasScroll != null)
            this._scroller = new MomentumSwipeAnimator(this.CanvasScroll, SwipeAnimatorBase.SwipeAxis.Vertical);

        this.ButtonClose.OnClick = this.onClose;

        this.fillPanel();
    }

    /// <summary>
    /// Method to update after the normal update.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        // Scrolls only while the content is visible and no modal state above disables this one.
        if (this._scroller != null && this.CanvasContent != null && this.CanvasContent.Visible && !this.IsDisabledByModalState)
        {
            this._scroller.Update();
        }
    }

    /// <summary>
    /// Will be called by the root control's layout callback and activates the scroller.
    /// </summary>
    private void registerScroller()
    {
        this._scroller?.Activate();
    }

    /// <summary>
    /// Will be called when a choose button has been clicked.
    /// </summary>
    /// <param name="aSender">The sender.</param>
    private void onChoose(object aSender)
    {
        // The index is read back from the button id, e.g. "Button12" gives 12. The ids set in
        // fillPanel must keep that form.
        State.Get<StateMenuRegister>().OnRegistrationStepChanged(Convert.ToInt32(((Button)aSender).GetId().Replace("Button", string.Empty)));
        this.deactivate();
    }

    /// <summary>
    /// Fills the panel.
    /// </summary>
    private void fillPanel()
    {
        this.ButtonCountry.OnClick = this.onChoose;

        float addHori = 1;
        float addVert = 1;
        float? height = this.ButtonCountry.GetTop();
        // Starts at 1 because entry 0 reuses the template button itself. Countries must hold at
        // least one entry, or the indexing below fails.
        for (int i = 1; i < this.Countries.Count; ++i)
        {
            Button button = this.ButtonCountry.Clone(false) as Button;
            if (button != null)
            {
                button.SetId("Button" + i);
                button.SetCaption(this.Countries[i].Value);
                // Odd indices go in the right column, one width plus 1 to the right. Even indices
                // start a new row, one height plus 1 lower. For example, i=1 sits beside the
                // template, i=2 goes below the template, and i=3 sits beside i=2.
                if (i % 2 != 0)
                {
                    button.SetLeft(this.ButtonCountry.GetLeft() + this.ButtonCountry.GetWidth() + addHori);
                }
                else
                {
                    height = height + ((Control)this.ButtonCountry).GetHeight() + addVert;
                }

                button.SetTop(height);
                this.ButtonCountry.GetParent().AddChild(button);
            }
        }

        this.ButtonCountry.SetId("Button" + 0);
        this.ButtonCountry.SetCaption(this.Countries[0].Value);
    }

    /// <summary>
    /// Will be called when ButtonClose has been clicked.
    /// </summary>
    /// <param name="aSender">The sender.</param>
    private void onClose(Button aSender)
    {
        this.deactivate();
    }
}
