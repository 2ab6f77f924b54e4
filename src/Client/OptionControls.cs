/*
 * Turns a canvas into an on/off toggle: its button flips the state and runs an optional action,
 * the first Image shows when on, and an optional second Image shows when off.
 */
using System;
using System.Linq;
using Magic.Gui.Unity.Controls;

namespace Client
{
  public class ToggleButton
  {
    private Action Func;
    private Button LabelAdd;
    private Canvas canvas;

    private Image LabelMinus;

    private Label LabelTitle;
    private bool add;
    private Image imageMinus;

    public ToggleButton(Canvas c, Action action = null)
    {
      Func = action;

      canvas = c;
      LabelAdd = canvas.GetAllControlsByType<Button>().FirstOrDefault();
      LabelTitle = canvas.GetAllControlsByType<Label>().FirstOrDefault();

      var l = canvas.GetAllControlsByType<Image>().ToList();
      LabelMinus = l[0];

      if (l.Count > 1)
      {
        imageMinus = l[1];
      }

      // Only the flag is set here, so the images keep their canvas defaults until SetOn runs.
      add = false;


      LabelAdd.OnClick = AddCallback;
    }

    public bool IsCanvasActive()
    {
      return canvas.IsEnabledInTree();
    }

    public void SetVisible(bool value)
    {
      if (imageMinus != null)
      {
        imageMinus.Tint.a = value ? 1f : 0.5f;
      }

      LabelMinus.Tint.a = value ? 1f : 0.5f;
      canvas.SetEnabled(value);
    }

    public bool IsOn()
    {
      return add;
    }

    /// <summary>
    /// The text goes to the button tooltip, not its caption.
    /// </summary>
    public void SetButtonText(string text)
    {
      LabelAdd.SetTooltip(text);
    }

    public bool IsCanvasEnabled()
    {
      return canvas.Visible;
    }

    public void SetCanvasEnabled(bool value)
    {
      canvas.Visible = value;
    }

    public void SetOpacity(float a)
    {
      SubSet(canvas, a);
    }

    public void SetOn(bool value)
    {
      add = value;
      LabelMinus.Visible = add;


      if (imageMinus != null)
      {
        imageMinus.Visible = !add;
      }
    }

    public void SetLabelText(string title)
    {
      LabelTitle.SetCaption(title);
    }

    private void SubSet(Control control, float a)
    {
      // Applies alpha a to the control and every descendant, hiding all of them at a <= 0. For a >
      // 0 it hides only the image for the inactive state: with a = 0.5 and the toggle on,
      // imageMinus is hidden and LabelMinus shows.
      var isPrevClose = a > control.Tint.a;

      var isClose = (isPrevClose || a > 0)
                    && (control == imageMinus && IsOn()
                        || control == LabelMinus && !IsOn());

      control.Tint.a = a;
      control.Visible = a > 0 && !isClose;

      foreach (var sub in control.GetChildren())
      {
        SubSet(sub, a);
      }
    }

    private void AddCallback()
    {
      SetOn(!add);

      if (Func != null)
      {
        Func();
      }
    }

    private void AddCallback(Button button)
    {
      AddCallback();
    }
  }
}
