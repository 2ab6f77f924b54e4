namespace Client
{
  /// <summary>
  /// A group of list buttons of which one at a time is selected: when a button of the group becomes selected
  /// (or is clicked), the one selected before goes back to its normal look.
  /// </summary>
  public class ButtonGroup
  {
    private ListButton selected;

    /// <summary>
    /// A button of the group was clicked: it is the group's selected button from now on
    /// </summary>
    public void OnClicked(ListButton button)
    {
      Select(button);
    }

    /// <summary>
    /// A button of the group changed its state: keeps the group's selection in line with it
    /// </summary>
    public void UpdateSelectedItem(ListButton button)
    {
      if (button.GetState() == ListButton.ButtonState.Selected)
      {
        Select(button);
      }
      else if (button == selected)
      {
        selected = null;
      }
    }

    private void Select(ListButton button)
    {
      // Selecting the current button again does nothing, so Engine is not called on it.
      if (button == selected)
      {
        return;
      }
      ListButton previous = selected;
      selected = button;
      // Only a previous button still in the Selected state gets Engine. One that already left that
      // state is left as it is.
      if (previous != null && previous.GetState() == ListButton.ButtonState.Selected)
      {
        previous.Engine();
      }
    }
  }
}
