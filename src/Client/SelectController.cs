/*
 * Steps through a fixed list with minus and plus buttons and reports each step to an optional
 * callback with its direction, new index and item. Without wrapping, the buttons are disabled at
 * the ends; with wrapping, the index wraps around and the buttons stay enabled.
 */
using System;
using System.Linq;
using Magic.Gui.Unity.Controls;

namespace Client
{
  public class OptionSelector
  {
    public Label LabelValue;
    private Action<bool, int, object> SelectValue;
    private Button buttonAdd;
    private Button buttonMinus;
    private Canvas canvas;
    private bool isValueUnlimited;
    private object[] selectList;
    private int selectedIndex;

    public OptionSelector(Canvas c, int size, int def, Action<bool, int, object> selectAction = null)
    {
      canvas = c;
      SelectValue = selectAction;
      isValueUnlimited = false;
      selectedIndex = def;
      // Every entry starts null, so the callback receives a null item and only the index carries
      // meaning.
      selectList = new object[size];

      Init();
    }

    public OptionSelector(Canvas c, object[] list, object def, Action<bool, int, object> selectAction = null)
    {
      canvas = c;
      SelectValue = selectAction;
      isValueUnlimited = false;
      selectList = list;
      selectedIndex = IndexOf(def);

      Init();
    }

    public void SetWrapping(bool value)
    {
      isValueUnlimited = value;

      // Wrapping mode never touches the buttons, so both are re-enabled here; turning wrapping off
      // disables them again at the ends.
      buttonMinus.SetEnabled(true);
      buttonAdd.SetEnabled(true);

      UpdateButtonState();
    }

    public int SelectedIndex()
    {
      return selectedIndex;
    }

    public void SetIndex(int value)
    {
      selectedIndex = value;
      UpdateButtonState();
    }

    public void SelectOption(object selectedObject)
    {
      selectedIndex = IndexOf(selectedObject);
      UpdateButtonState();
    }

    private void Init()
    {
      var l = canvas.GetAllControlsByType<Button>().ToList();
      // The first Button found is minus and the second is plus.
      buttonMinus = l[0];
      buttonAdd = l[1];


      LabelValue = canvas.GetAllControlsByType<Label>().FirstOrDefault();


      buttonAdd.OnClick = AddCallback;
      buttonMinus.OnClick = MinusCallback;

      UpdateButtonState();
    }

    public void SetCanvasEnabled(bool value)
    {
      canvas.SetEnabled(value);
    }

    public bool IsCanvasEnabled()
    {
      return canvas.IsEnabledInTree();
    }

    private int IndexOf(object obj)
    {
      for (var i = 0; i < selectList.Length; i += 1)
      {
        if (selectList[i].Equals(obj))
        {
          return i;
        }
      }

      // An item that is not in the list selects index 0.
      return 0;
    }

    private void UpdateButtonState()
    {
      if (isValueUnlimited)
      {
        // With 3 items, plus at index 2 gives 3, which wraps to 0; minus at 0 gives -1, which
        // wraps to 2.
        selectedIndex = selectedIndex >= selectList.Length ? 0 : selectedIndex;
        selectedIndex = selectedIndex < 0 ? selectList.Length - 1 : selectedIndex;
      }
      else
      {
        // SetIndex is not clamped here; the buttons only limit single steps.
        buttonAdd.SetEnabled(selectedIndex < selectList.Length - 1);
        buttonMinus.SetEnabled(selectedIndex > 0);
      }
    }


    private void SelectCallback(bool isAdd)
    {
      var weightCorrection = isAdd ? 1 : -1;
      selectedIndex += weightCorrection;

      UpdateButtonState();

      if (SelectValue != null)
      {
        SelectValue(isAdd, selectedIndex, selectList[selectedIndex]);
      }
    }

    private void AddCallback(Button button)
    {
      SelectCallback(true);
    }

    private void MinusCallback(Button button)
    {
      SelectCallback(false);
    }
  }
}
