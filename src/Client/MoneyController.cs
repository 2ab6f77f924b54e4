/*
 * Binds a canvas to a title label, a value label and a button whose click runs an optional action,
 * taking the first Button and first two Labels in the order the canvas returns them.
 */
using System;
using System.Linq;
using Magic.Gui.Unity.Controls;

namespace Client
{
  public class LabeledButton
  {
    public Label LabelTitle;
    public Label LabelValue;
    private Action Func;
    private Button LabelAdd;

    public LabeledButton(Canvas c, Action action = null)
    {
      Func = action;

      LabelAdd = c.GetAllControlsByType<Button>().FirstOrDefault();

      var l = c.GetAllControlsByType<Label>().ToList();
      LabelTitle = l[0];
      LabelValue = l[1];

      LabelAdd.OnClick = AddCallback;
    }

    private void AddCallback(Button button)
    {
      if (Func != null)
      {
        Func();
      }
    }
  }
}
