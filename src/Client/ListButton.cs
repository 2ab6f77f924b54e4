/*
 * Shows one of five state images on a canvas and moves between Normal, Hover, Pressed, Selected
 * and Disabled from the mouse on each Update. SetCanvas must be called first: it looks up the
 * images by id, marks the button as selectable and shows the normal image. Each state change
 * reports to the ButtonGroup through UpdateSelectedItem, and a completed click reports through
 * OnClicked. Selected and Disabled are left only through outside calls, since Update returns early
 * in both.
 */
using System.Collections.Generic;
using App.Core;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Client
{
  public class ListButton
  {
    public Dictionary<string, string> Attributes;
    protected Canvas canvas;
    protected ButtonGroup group;
    protected Image disabledImage;
    protected Image downImage;
    protected Image normalImage;
    protected Image hoverImage;
    protected Image selectedImage;
    protected ButtonState state;
    /// <summary>
    /// Set true by Initialize; a release over the button selects and activates it only while this
    /// is true, otherwise the button falls back to hover.
    /// </summary>
    private bool selected;

    public ListButton(ButtonGroup stateTable)
    {
      group = stateTable;
    }



    public virtual bool IsSelected()
    {
      return selected;
    }

    public virtual void SetSelected(bool value)
    {
      selected = value;
    }

    public ButtonState GetState()
    {
      return state;
    }

    public Canvas GetCanvas()
    {
      return canvas;
    }

    public bool IsEnabled()
    {
      return state != ButtonState.Disabled;
    }

    public void SetEnabled(bool isSelect)
    {
      if (isSelect)
      {
        Engine();
      }
      else
      {
        Disable();
      }
    }

    public virtual void Activate()
    {
      group.OnClicked(this);
    }

    public virtual void Disable()
    {
      state = ButtonState.Disabled;
      group.UpdateSelectedItem(this);
      SetImageActive(disabledImage);

      // Without a disabled image the whole canvas is disabled instead; every other state
      // re-enables the canvas in that same case.
      if (disabledImage == null)
      {
        canvas.SetEnabled(false);
      }


      SetImageActive(hoverImage, false);
      SetImageActive(downImage, false);
      SetImageActive(selectedImage, false);
      SetImageActive(normalImage, false);
    }

    protected virtual void ShowPressed()
    {
      // Each Show method returns without changing state when its image is missing, so a button
      // lacking a down image never enters Pressed.
      if (downImage == null)
      {
        return;
      }

      state = ButtonState.Pressed;
      group.UpdateSelectedItem(this);

      SetImageActive(downImage);

      SetImageActive(hoverImage, false);
      SetImageActive(normalImage, false);
      SetImageActive(selectedImage, false);
      SetImageActive(disabledImage, false);

      if (disabledImage == null)
      {
        canvas.SetEnabled(true);
      }
    }

    /// <summary>
    /// Normal state; Update calls it whenever the mouse is outside the bounds, which also cancels a
    /// press begun inside.
    /// </summary>
    public virtual void Engine()
    {
      if (normalImage == null)
      {
        return;
      }

      state = ButtonState.Normal;
      group.UpdateSelectedItem(this);
      SetImageActive(normalImage);

      SetImageActive(hoverImage, false);
      SetImageActive(downImage, false);
      SetImageActive(selectedImage, false);
      SetImageActive(disabledImage, false);

      if (disabledImage == null)
      {
        canvas.SetEnabled(true);
      }
    }

    protected virtual void ShowHover()
    {
      if (hoverImage == null)
      {
        return;
      }

      state = ButtonState.Hover;
      group.UpdateSelectedItem(this);
      SetImageActive(hoverImage);


      SetImageActive(normalImage, false);
      SetImageActive(downImage, false);
      SetImageActive(selectedImage, false);
      SetImageActive(disabledImage, false);

      if (disabledImage == null)
      {
        canvas.SetEnabled(true);
      }
    }

    public virtual void ShowSelected()
    {
      if (selectedImage == null)
      {
        return;
      }

      state = ButtonState.Selected;
      group.UpdateSelectedItem(this);
      SetImageActive(selectedImage);


      SetImageActive(normalImage, false);
      SetImageActive(hoverImage, false);
      SetImageActive(downImage, false);
      SetImageActive(disabledImage, false);

      if (disabledImage == null)
      {
        canvas.SetEnabled(true);
      }
    }

    protected void Initialize()
    {
      SetSelected(true);


      normalImage = GetCanvas().GetControlById<Image>("ImageNormal");
      hoverImage = GetCanvas().GetControlById<Image>("ImageOver");
      downImage = GetCanvas().GetControlById<Image>("ImageDown");
      selectedImage = GetCanvas().GetControlById<Image>("ImageSelected");
      disabledImage = GetCanvas().GetControlById<Image>("ImageDisabled");

      if (normalImage == null || downImage == null)
      {
        Global.LogError("ListButton: a state image is missing", null);
      }

      Engine();
    }

    public void SetCanvas(Canvas canvas)
    {
      this.canvas = canvas;
      Initialize();
    }

    protected void SetImageActive(Image img, bool isShow = true)
    {
      if (img != null)
      {
        img.Visible = isShow;
      }
    }

    public virtual void Update()
    {
      if (GetCanvas() == null || !GetCanvas().Visible)
      {
        return;
      }

      if (state == ButtonState.Disabled)
      {
        return;
      }

      if (state == ButtonState.Selected)
      {
        return;
      }


      // The mouse position is shifted by the canvas pivot offset before the bounds test.
      var mousePosition = Control.GetMousePosition() + GetCanvas().PivotOffset;

      if (GetCanvas().GetBounds().Contains(mousePosition))
      {
        // A press completes only on release while still over the canvas; a press held without
        // release keeps Pressed and skips hover.
        if (state == ButtonState.Pressed && Input.GetMouseButtonUp(0))
        {
          if (IsSelected())
          {
            ShowSelected();
            Activate();
            return;
          }
        }
        else if (state == ButtonState.Pressed)
        {
          return;
        }

        ShowHover();

        // Hover is shown first, so a click on the same frame goes Hover then Pressed.
        if (Input.GetMouseButtonDown(0))
        {
          ShowPressed();
        }
      }
      else
      {
        Engine();
      }
    }

    public enum ButtonState
    {
      Normal,
      Hover,
      Pressed,
      Selected,
      Disabled
    }
  }
}
