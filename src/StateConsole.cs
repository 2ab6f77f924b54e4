/*
 * An on-screen log console state. Initialize loads the "StateConsole" layout and wires its
 * buttons. Each ordered update re-renders the log ring buffer into the Text control only when its
 * added-count changed, scrolling toward the newest lines. Arrow keys dock the console panel to a
 * screen edge. The collapse and word-wrap toggles reset lastRenderCount to -1, which forces the
 * next update to redraw.
 */
using System;
using App.Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateConsole : StateConsoleBase
{
    public Button ButtonClear;
    public Button ButtonCollapse;
    public Button ButtonWordWrap;
    public Button ButtonClose;
    public Canvas Canvas;
    public Canvas CanvasText;
    public Text Text;

    private enum ConsoleMode
    {
        Top,
        Bottom,
        Left,
        Right,
    }

    /// <summary>
    /// Docks Canvas to one screen edge. wantedHeight is used as the height for Top and Bottom and
    /// as the width for Left and Right, the other size is cleared with null, and both opposite
    /// sides are pinned to 0. Returns early when the mode is unchanged, and mode starts as Bottom.
    /// </summary>
    private void SetMode(ConsoleMode mode)
    {
        if (this.mode == mode)
            return;

        this.mode = mode;

        switch (this.mode)
        {
            case ConsoleMode.Top:
                Canvas.SetHeight(wantedHeight);
                Canvas.SetTop(0);
                Canvas.SetWidth(null);
                Canvas.SetRight(0);
                Canvas.SetLeft(0);
            break;

            case ConsoleMode.Bottom:
                Canvas.SetHeight(wantedHeight);
                Canvas.SetBottom(0);
                Canvas.SetWidth(null);
                Canvas.SetRight(0);
                Canvas.SetLeft(0);
            break;

            case ConsoleMode.Left:
                Canvas.SetWidth(wantedHeight);
                Canvas.SetLeft(0);
                Canvas.SetHeight(null);
                Canvas.SetBottom(0);
                Canvas.SetTop(0);
            break;

            case ConsoleMode.Right:
                Canvas.SetWidth(wantedHeight);
                Canvas.SetRight(0);
                Canvas.SetHeight(null);
                Canvas.SetBottom(0);
                Canvas.SetTop(0);
            break;
        }
        // After relayout, collapse and word wrap are reapplied, which also forces the log text to
        // be rendered again.
        Canvas.RefreshLayout();
        SetCollapse(m_collapse);
        SetWordWrap(wordwrap);
    }

    /// <summary>
    /// Value of LogRingBuffer.TotalAdded at the last render; -1 forces the next UpdateOrdered to
    /// redraw.
    /// </summary>
    int lastRenderCount = -1;

    private ConsoleMode mode = ConsoleMode.Bottom;

    /// <summary>
    /// Panel thickness for any docked edge.
    /// </summary>
    private float wantedHeight;
    private bool m_collapse;
    private bool wordwrap;

    public override void Initialize()
    {
        base.Initialize();

        SetLayout((GuiLayout)GuiReader.LoadGui(this, "StateConsole"));

        RootControl.InvokeLayout();

        // Read after InvokeLayout has run; a null canvas height falls back to 250.
        wantedHeight = Canvas.GetHeight() ?? 250;

        ButtonClear.SetCaption("Clear");
        ButtonClear.OnClick = v => LogRingBuffer.Reset();
        ButtonCollapse.OnClick = ButtonCollapse_Click;
        ButtonWordWrap.OnClick = ButtonWordWrap_Click;
        ButtonClose.OnClick = ButtonClose_Click;

        SetMode(ConsoleMode.Bottom);
        SetCollapse(m_collapse);
        SetWordWrap(wordwrap);
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // Arrow keys act only while user input is allowed, with at most one mode change per call
        // and Left checked first.
        if (MagicApplication.IsUserInputAllowed())
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                SetMode(ConsoleMode.Left);
            }
            else if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                SetMode(ConsoleMode.Right);
            }
            else if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                SetMode(ConsoleMode.Top);
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                SetMode(ConsoleMode.Bottom);
            }
        }


        // Redraws only when the buffer's added-count differs from the last render, or after a
        // toggle set lastRenderCount to -1.
        if (lastRenderCount != LogRingBuffer.TotalAdded)
        {
            lastRenderCount = LogRingBuffer.TotalAdded;

            // update only when we have to
            Text.SetCaption(LogRingBuffer.DumpAll(m_collapse));

            // smart scrolling // only scroll when new messages arrives
            if (lastRenderCount == 0)
            {
                // A count of zero clears the text and removes focus from the scroll area.
                Text.SetCaption(String.Empty);
                CanvasText.Unfocus();
            }
            else
            {
                // Scrolls to the bottom unless already further down. With text 800 high and a view
                // of 250, y becomes at least 550, so a position of 100 jumps to 550.
                CanvasText.ScrollPosition.y = Math.Max(CanvasText.ScrollPosition.y, Text.GetBounds().height - CanvasText.GetBounds().height);
            }
        }
    }

    private void SetCollapse(bool collapse)
    {
        m_collapse = collapse;

        // Forces the next update to re-render with the new collapse setting.
        lastRenderCount = -1;
        ButtonCollapse.SetCaption(collapse ? "Collapse+" : "Collapse-");
    }

    
    private void SetWordWrap(bool ww)
    {
        // The assignment inside the call stores the flag and passes it to the Text control in one
        // step.
        Text.SetWordWrap(wordwrap = ww);

        lastRenderCount = -1;
        ButtonWordWrap.SetCaption(ww ? "Wordwrap+" : "Wordwrap-");
    }

    #region Events

    private void ButtonCollapse_Click(Button button)
    {
        SetCollapse(!m_collapse);
    }

    private void ButtonWordWrap_Click(Button button)
    {
        SetWordWrap(!wordwrap);
    }

    private void ButtonClose_Click(Button button)
    {
        Close();
    }

    #endregion //- Events
}
