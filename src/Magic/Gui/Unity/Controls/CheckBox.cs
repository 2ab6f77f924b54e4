/*
 * Builds a check box control from an mx:CheckBox XML node and draws it on each GUI pass with a
 * Unity IMGUI toggle. The constructor reads the checked flag, icons and text colours for the
 * unchecked (normal, hover, active) and checked (on*) states, keeping the base style for any that
 * are not given, and lays the icon left of the caption. ArrangeAt then shrinks the drawn
 * background to the icon's size. A click changes the checked flag during drawing and queues
 * Toggled on the root node rather than calling it directly.
 */
using System;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
  public class CheckBox : TextControl

  {

    public Action<CheckBox> Toggled;
    private bool _selected;
    protected GUIStyle checkedStyle;

    #region Create / Constructor

    private CheckBox(State state, XmlNode xmlNode)
      : base(state, xmlNode, "toggle")
    {
      //read selected
      GuiReader.TryGetBool(xmlNode, "selected", out _selected, false);

      //retrieve icons
      string arg;

      GuiReader.TryGetAttribute(xmlNode, "upIcon", out arg, string.Empty);
      string arg1;

      GuiReader.TryGetAttribute(xmlNode, "overIcon", out arg1,string.Empty);
      string arg2;
      GuiReader.TryGetAttribute(xmlNode, "downIcon", out arg2,string.Empty);
      var iconUp = GuiHelper.LoadTexture(GetState(), arg, true);
      style.normal.background = iconUp ?? style.normal.background;
      style.hover.background = GuiHelper.LoadTexture(GetState(), arg1, true)
        ?? style.hover.background;
      style.active.background = GuiHelper.LoadTexture(GetState(), arg2, true)
        ?? style.active.background;

      GuiReader.TryGetAttribute(xmlNode, "selectedUpIcon", out arg,string.Empty);
      GuiReader.TryGetAttribute(xmlNode, "selectedOverIcon", out arg1,string.Empty);
      GuiReader.TryGetAttribute(xmlNode, "selectedDownIcon", out arg2,string.Empty);
      style.onNormal.background =
        GuiHelper.LoadTexture(GetState(), arg, true) ?? style.onNormal.background;
      style.onHover.background =
        GuiHelper.LoadTexture(GetState(), arg1, true) ?? style.onHover.background;
      style.onActive.background = GuiHelper.LoadTexture(GetState(), arg2, true)
        ?? style.onActive.background;

      //retrieve colors
      string colorOver,colorDown, colorSelected, colorSelectedOver, colorSelectedDown;
      GuiReader.TryGetAttribute(xmlNode, "colorOver", out colorOver,string.Empty);
      GuiReader.TryGetAttribute(xmlNode, "colorDown", out colorDown,string.Empty);
      GuiReader.TryGetAttribute(xmlNode, "colorSel", out colorSelected,string.Empty);
      GuiReader.TryGetAttribute(xmlNode, "colorSelOver", out colorSelectedOver,string.Empty);
      GuiReader.TryGetAttribute(xmlNode, "colorSelDown", out colorSelectedDown,string.Empty);

      style.hover.textColor = GuiHelper.ParseColorOrDefault(colorOver, style.normal.textColor);
      style.active.textColor = GuiHelper.ParseColorOrDefault(colorDown, style.normal.textColor);
      style.onNormal.textColor = GuiHelper.ParseColorOrDefault(colorSelected, style.normal.textColor);
      style.onHover.textColor = GuiHelper.ParseColorOrDefault(colorSelectedOver, style.normal.textColor);
      style.onActive.textColor = GuiHelper.ParseColorOrDefault(colorSelectedDown, style.normal.textColor);

      // Border and padding come from the unchecked icon size, so a normal background must exist,
      // from upIcon or the base style; the caption starts 5 pixels right of the icon.
      style.border.left = style.normal.background.width;
      style.border.top = style.normal.background.height;

      style.padding.left = style.normal.background.width + 5;
      style.padding.right = style.padding.bottom = style.padding.top = 0;



      style.overflow.left = 0;

      style.alignment = TextAnchor.MiddleLeft;


      // Same style with the checked icon as its normal background, used to show the checked look
      // when the box is drawn as a plain label.
      checkedStyle = new GUIStyle(style) {normal = style.onNormal};

      ApplyDefaultSize(57.0f, 22.0f);
    }

    public CheckBox(CheckBox source)
      : base(source)
    {
    }

    #endregion


    #region Property

    public new bool ShouldDrawFrame()
    {
      return _selected;
    }

    public new void UpdateTooltipText(bool value)
    {
      _selected = value;
    }

    #endregion

    #region Method

    public override void DrawBackground()
    {
      


      base.DrawBackground();
      // When occluded, the box is drawn as a non-interactive label in the checked or unchecked
      // style, with GUI.enabled forced on so it is not shown greyed.
      if (IsOccluded)
      {
        GUI.enabled = true;
          GUI.Label(Bounds, GetCaption(), ShouldDrawFrame() ? checkedStyle : style);
        return;
      }

      var newValue = GUI.Toggle(Bounds, ShouldDrawFrame(),
        new GUIContent(GetCaption(),GetTooltip()), style);

      if (State.ButtonsDeactivated==false)
      {
        

        var isChanged = ShouldDrawFrame() != newValue;

        // The flag is also rewritten when another action is already queued on the root and the
        // pointer is over this box, so this box's handler replaces the queued one.
        if (isChanged || RootNode.GuiAction != null && IsMouseOver())
        {
          UpdateTooltipText(newValue);
          if (Toggled != null)
          {
            RootNode.GuiAction = ClickInnerFunction;
          }
        }
      }
    }

    protected override void ArrangeAt(int xIndex, int yIndex, bool isSizeChange)
    {
      base.ArrangeAt(xIndex, yIndex, isSizeChange);

      // Negative overflow shrinks the drawn background to the icon. With the default 57 by 22
      // bounds and a 16 by 16 icon, overflow.right is -41 and top and bottom are -3, centring the
      // icon vertically at the left.
      style.overflow.right = -(int) (Bounds.width - style.normal.background.width);
      style.overflow.top = style.overflow.bottom =
        -(int) ((Bounds.height - style.normal.background.height) / 2.0f);


      checkedStyle = new GUIStyle(style) {normal = style.onNormal};
    }

    #endregion

    public static Control Create(State state, XmlNode xmlNode)
    {
      if (xmlNode == null || xmlNode.Name != "mx:CheckBox")
      {
        return null;
      }
      return new CheckBox(state, xmlNode);
    }

    private void ClickInnerFunction()
    {
      Toggled(this);
    }
  }
}
