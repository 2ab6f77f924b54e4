namespace Magic.Gui.Unity.Controls
{
    using Magic.Gui.Unity.Reader;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using UnityEngine;
    using App.Core;
    
    
    /// <summary>
    /// The base class of all GUI controls
    /// </summary>
    public abstract class Control : GuiLayout
    {
        
        /// <summary>
        /// The list of all navigable controls, rebuilt once per frame
        /// </summary>
        private static List<Control> allControls = new List<Control>();
        
        /// <summary>
        /// The frame in which the navigable controls were collected last
        /// </summary>
        private static int currentFrame = -1;
        
        /// <summary>
        /// The focused control if there is any
        /// </summary>
        private static Control focusedControl;
        
        /// <summary>
        /// The style of ImageTooltip
        /// </summary>
        private static GUIStyle imageTooltipStyle;
        
        /// <summary>
        /// The style of LabelTooltip
        /// </summary>
        private static GUIStyle labelTooltipStyle;
        
        /// <summary>
        /// There is only one instance of CanvasTooltip
        /// </summary>
        private static Control tooltipCanvas;
        
        /// <summary>
        /// The tooltip offset
        /// </summary>
        private const float TOOLTIP_OFFSET = 15;
        
        /// <summary>
        /// Free user data attached to the control
        /// </summary>
        public object Tag;
        
        /// <summary>
        /// Indicates if the height is given in percent of the parent
        /// </summary>
        public bool HeightIsPercent;
        
        /// <summary>
        /// Indicates if this control is overlapping with other controls
        /// </summary>
        public bool IsOccluded;
        
        /// <summary>
        /// This field is invoked after the root control has been layouted.
        /// </summary>
        public System.Action LayoutCallback;
        
        /// <summary>
        /// Indicates if a relayout has been requested
        /// </summary>
        public bool RelayoutPending;
        
        /// <summary>
        /// The load conditions of the control
        /// </summary>
        public List<string> LoadConditions;
        
        /// <summary>
        /// Indicates if this control should check names of defined controls
        /// </summary>
        public bool CheckName;
        
        /// <summary>
        /// Indicates if this control should check overlaps with other controls
        /// </summary>
        public bool CheckOverlap;
        
        /// <summary>
        /// The offset subtracted from the position when checking overlaps
        /// </summary>
        public Vector2 PivotOffset;
        
        /// <summary>
        /// The tooltip text of the control
        /// </summary>
        private string textOfTooltipAttribute;
        
        /// <summary>
        /// Indicates if the width is given in percent of the parent
        /// </summary>
        public bool WidthIsPercent;
        
        /// <summary>
        /// Internal variable for Bottom
        /// </summary>
        private float? bottom;
        
        /// <summary>
        /// Internal variable for Height
        /// </summary>
        private float? height;
        
        /// <summary>
        /// Internal variable for HorizontalCenter
        /// </summary>
        private float? horizontalCenter;
        
        /// <summary>
        /// The runtime id
        /// </summary>
        private string id;
        
        /// <summary>
        /// The hash ID
        /// </summary>
        private int hashId;
        
        /// <summary>
        /// Indicates if this is the focused control
        /// </summary>
        protected bool HasFocus;
        
        /// <summary>
        /// The current tooltip, null if no tooltip is shown
        /// </summary>
        private string currentTooltip;
        
        /// <summary>
        /// The pixel scaling of the last layout
        /// </summary>
        private float lastPixelScaling;
        
        /// <summary>
        /// The screen size of the last layout
        /// </summary>
        private Vector2 lastLayoutSize;
        
        /// <summary>
        /// Internal variable for Left
        /// </summary>
        private float? left;
        
        /// <summary>
        /// Is the control in navigation mode?
        /// </summary>
        private bool navigation;
        
        /// <summary>
        /// The last position of the mouse
        /// </summary>
        private Vector3 lastMousePosition;
        
        /// <summary>
        /// The view of the control
        /// </summary>
        protected Rect Bounds;
        
        /// <summary>
        /// Internal variable for Right
        /// </summary>
        private float? right;
        
        /// <summary>
        /// Indicates if the control rotates around its center instead of its top left corner
        /// </summary>
        private bool rotateAroundCenter;
        
        /// <summary>
        /// The absolute transformation matrix, null if it has to be recalculated
        /// </summary>
        private Matrix4x4? transformMatrix;
        
        /// <summary>
        /// The scale of a control ranging from 0 to 1. When scale is 0 control is not scaled, 1 is fully scaled
        /// </summary>
        private float scale;
        
        /// <summary>
        /// The state of this control
        /// </summary>
        private State state;
        
        /// <summary>
        /// The last tooltip inquiry in real time seconds
        /// </summary>
        private float tooltipInquiryTime;
        
        /// <summary>
        /// Internal variable for Top
        /// </summary>
        private float? top;
        
        /// <summary>
        /// Internal variable for VerticalCenter
        /// </summary>
        private float? verticalCenter;
        
        /// <summary>
        /// Internal variable for Width
        /// </summary>
        private float? width;
        
        /// <summary>
        /// The parent of this control
        /// </summary>
        private Control parent;
        
        /// <summary>
        /// The amount of rotation
        /// </summary>
        private float rotation;
        
        /// <summary>
        /// The view of the control as it was laid out first
        /// </summary>
        private Rect screenRect;
        
        /// <summary>
        /// Usually color of the control is white, but you can override this value and fade the control
        /// </summary>
        public Color Tint = Color.white;
        
        /// <summary>
        /// Indicates if control should be visible
        /// </summary>
        public bool Visible = true;
        
        /// <summary>
        /// The child controls
        /// </summary>
        protected List<Control> Children = new List<Control>();
        
        /// <summary>
        /// Indicates if the control is enabled
        /// </summary>
        private bool enabled = true;
        
        /// <summary>
        /// The frame in which the control was drawn last
        /// </summary>
        protected int LastDrawFrame = -1;
        
        /// <summary>
        /// Indicates if the control is laid out without scaling
        /// </summary>
        protected bool UseDefaultLayout = true;
        
        /// <summary>
        /// Indicates if the view of the control has changed
        /// </summary>
        protected bool LayoutDirty = true;
        
        protected Control(State state, XmlNode xmlNode)
        {
            if (xmlNode == null)
            {
                // This returns before SetState, so the control has no state and keeps its field
                // defaults.
                Global.AssertWithMessage(false, "XmlNode is null");
                return;
            }

            this.SetState(state);
            
            float controlRotation;
            string controlId;
            GuiReader.TryGetAttribute(xmlNode, "id", out controlId, string.Empty);
            this.SetId(controlId);
            // x wins over left and y over top; left and top are read only when x or y is missing.
            GuiReader.TryGetNullableFloat(xmlNode, "x", out this.left, null);

            if (!this.left.HasValue)
            {
                GuiReader.TryGetNullableFloat(xmlNode, "left", out this.left, null);
            }

            GuiReader.TryGetNullableFloat(xmlNode, "y", out this.top, null);

            if (!this.top.HasValue)
            {
                GuiReader.TryGetNullableFloat(xmlNode, "top", out this.top, null);
            }

            GuiReader.TryGetPercent(xmlNode, "width", out this.width, out this.WidthIsPercent, null);
            GuiReader.TryGetPercent(xmlNode, "height", out this.height, out this.HeightIsPercent, null);
            GuiReader.TryGetNullableFloat(xmlNode, "right", out this.right, null);
            GuiReader.TryGetNullableFloat(xmlNode, "bottom", out this.bottom, null);
            GuiReader.TryGetNullableFloat(xmlNode, "horizontalCenter", out this.horizontalCenter, null);
            GuiReader.TryGetNullableFloat(xmlNode, "verticalCenter", out this.verticalCenter, null);
            GuiReader.TryGetBool(xmlNode, "enabled", out this.enabled, true);
            GuiReader.TryGetBool(xmlNode, "visible", out this.Visible, true);
            GuiReader.TryGetFloat(xmlNode, "scale", out this.scale, 0f);
            GuiReader.TryGetFloat(xmlNode, "rotation", out controlRotation, 0f);
            GuiReader.TryGetBool(xmlNode, "nameCheck", out this.CheckName, true);
            GuiReader.TryGetBool(xmlNode, "overlapCheck", out this.CheckOverlap, true);
            GuiReader.TryGetBool(xmlNode, "navigation", out this.navigation, true);

            string loadCondition;
            GuiReader.TryGetAttribute(xmlNode, "loadCondition", out loadCondition, string.Empty);
            if (!string.IsNullOrEmpty(loadCondition))
            {
                // The split keeps empty entries and spaces, so "a, b" gives "a" and " b".
                this.LoadConditions = loadCondition.Split(',').ToList();
            }

            // Maps the rotation into 0 to 360. For example, -90 gives 3510 % 360 = 270, and 360
            // gives 0. Values below -3600 stay negative because % keeps the sign of the left
            // operand.
            this.SetRotation((controlRotation + 3600f) % 360f);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="control">
        /// The other control
        /// </param>
        protected Control(Control control)
        {
            // Copies every instance field of the runtime type, including the parent, which Clone
            // clears afterwards. GUIStyle values get their own copy, so style changes on the copy
            // stay there. Other reference fields, such as LoadConditions and Tag, are shared.
            foreach (FieldInfo fi in Global.GetAllInstanceFields(this.GetType()))
            {
                object value = fi.GetValue(control);
                if (value != null && value is GUIStyle)
                {
                    fi.SetValue(this, new GUIStyle(value as GUIStyle));
                }
                else
                {
                    fi.SetValue(this, fi.GetValue(control)); //copy value (works on value types)
                }
            }

            // The copied Children list would otherwise be shared with the source. A fresh list
            // keeps both hierarchies apart, and Clone adds copies of the children itself.
            this.Children = new List<Control>();
        }

        /// <summary>
        /// Gets the bottom offset of a control
        /// </summary>
        public float? GetBottom()
        {
            return this.bottom;
        }

        /// <summary>
        /// Sets the bottom offset of a control
        /// </summary>
        public void SetBottom(float? value)
        {
            // Two of top, height, bottom and verticalCenter fix the vertical axis. A new bottom
            // keeps one other attribute and clears the rest, preferring height, then top, then
            // verticalCenter. Null, or no other attribute set, clears nothing.
            this.bottom = value;
            if (this.bottom.HasValue)
            {
                if (this.height.HasValue)
                {
                    this.verticalCenter = null;
                    this.top = null;
                }
                else 
                if (this.top.HasValue)
                {
                    this.verticalCenter = null;
                    this.height = null;
                }
                else 
                if (this.verticalCenter.HasValue)
                {
                    this.height = null;
                    this.top = null;
                }
            }
        }
        
        /// <summary>
        /// Gets the children of a control
        /// </summary>
        /// <returns>
        /// The children of a control
        /// </returns>
        public List<Control> GetChildren()
        {
            return this.Children;
        }
        
        /// <summary>
        /// Gets a Boolean value indicating whether the control and all of its parents are enabled
        /// </summary>
        public bool IsEnabledInTree()
        {
            return this.enabled && (this.GetParent() != null ? this.GetParent().IsEnabledInTree() : true);
        }

        /// <summary>
        /// Sets a Boolean value indicating whether the control is enabled or not
        /// </summary>
        public void SetEnabled(bool value)
        {
            this.enabled = value;
        }
        
        /// <summary>
        /// Gets the id of this control prefixed with the id of the root control
        /// </summary>
        public string GetQualifiedId()
        {
            // On the root itself, the id appears twice, as in "Root.Root".
            return this.GetRootControl().id + "." + this.id;
        }
        
        /// <summary>
        /// Gets the height of a control
        /// </summary>
        public float? GetHeight()
        {
            return this.height;
        }

        /// <summary>
        /// Sets the height of a control
        /// </summary>
        public void SetHeight(float? value)
        {
            // A new height keeps one other vertical attribute, preferring top, then
            // verticalCenter, then bottom, and clears the rest. Null clears nothing.
            this.height = value;
            if (this.height.HasValue)
            {
                if (this.top.HasValue)
                {
                    this.bottom = null;
                    this.verticalCenter = null;
                }
                else 
                if (this.verticalCenter.HasValue)
                {
                    this.bottom = null;
                    this.top = null;
                }
                else 
                if (this.bottom.HasValue)
                {
                    this.top = null;
                    this.verticalCenter = null;
                }
            }
        }
        
        /// <summary>
        /// Gets the horizontalCenter offset of a control
        /// </summary>
        public float? GetHorizontalCenter()
        {
            return this.horizontalCenter;
        }

        /// <summary>
        /// Sets the horizontalCenter offset of a control
        /// </summary>
        public void SetHorizontalCenter(float? value)
        {
            // A new horizontalCenter keeps one other horizontal attribute, preferring width, then
            // left, then right, and clears the rest. Null clears nothing.
            this.horizontalCenter = value;
            if (this.horizontalCenter.HasValue)
            {
                if (this.width.HasValue)
                {
                    this.right = null;
                    this.left = null;
                }
                else 
                if (this.left.HasValue)
                {
                    this.right = null;
                    this.width = null;
                }
                else 
                if (this.right.HasValue)
                {
                    this.width = null;
                    this.left = null;
                }
            }
        }
        
        /// <summary>
        /// Gets the id of a control
        /// </summary>
        public string GetId()
        {
            return this.id;
        }

        /// <summary>
        /// Sets the id of a control
        /// </summary>
        public void SetId(string value)
        {
            this.id = value;
            // GetControlById and FindAncestorById compare hashId, so it has to follow every id
            // change. A null id throws here.
            this.hashId = this.id.GetHashCode();
        }
        
        /// <summary>
        /// Gets a value indicating whether this instance is the focused control
        /// </summary>
        public bool IsFocused()
        {
            return this.HasFocus;
        }

        /// <summary>
        /// Sets a value indicating whether this instance is the focused control
        /// </summary>
        public void SetFocused(bool value)
        {
            // Only one control holds focus. The previous one drops its flag before this one
            // becomes focusedControl. Setting false only clears this flag; focusedControl is not
            // changed.
            if (this.HasFocus != value)
            {
                this.HasFocus = value;
                if (this.HasFocus)
                {
                    if (focusedControl != null && (object)focusedControl != (object)this)
                    {
                        focusedControl.Unfocus();
                    }

                    this.Focus();
                }
            }
        }
        
        /// <summary>
        /// Gets the left offset of a control
        /// </summary>
        public float? GetLeft()
        {
            return this.left;
        }

        /// <summary>
        /// Sets the left offset of a control
        /// </summary>
        public void SetLeft(float? value)
        {
            // A new left keeps one other horizontal attribute, preferring width, then
            // horizontalCenter, then right, and clears the rest. Null clears nothing.
            left = value;
            if (left.HasValue)
            {
                if (width.HasValue)
                {
                    this.right = null;
                    this.horizontalCenter = null;
                }
                else 
                if (this.horizontalCenter.HasValue)
                {
                    this.right = null;
                    this.width = null;
                }
                else 
                if (this.right.HasValue)
                {
                    this.width = null;
                    this.horizontalCenter = null;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether navigation is enabled for this control
        /// </summary>
        public bool IsNavigable()
        {
            return this.navigation;
        }
        
        /// <summary>
        /// Gets the parent of this control
        /// </summary>
        public Control GetParent()
        {
            return this.parent;
        }

        private void SetParent(Control parent)
        {
            this.parent = parent;
        }
        
        /// <summary>
        /// Gets the position of this control
        /// </summary>
        public Rect GetBounds()
        {
            return this.Bounds;
        }
        
        /// <summary>
        /// Gets the right offset of a control
        /// </summary>
        public float? GetRight()
        {
            return right;
        }

        /// <summary>
        /// Sets the right offset of a control
        /// </summary>
        public void SetRight(float? value)
        {
            // A new right keeps one other horizontal attribute, preferring width, then left, then
            // horizontalCenter, and clears the rest. Null clears nothing.
            right = value;
            if (right.HasValue)
            {
                if (width.HasValue)
                {
                    this.horizontalCenter = null;
                    this.left = null;
                }
                else 
                if (left.HasValue)
                {
                    this.horizontalCenter = null;
                    this.width = null;
                }
                else 
                if (this.horizontalCenter.HasValue)
                {
                    this.width = null;
                    this.left = null;
                }
            }
        }
        
        /// <summary>
        /// Gets the root control
        /// </summary>
        public Control GetRootControl()
        {
            return this.GetParent() == null ? this : this.GetParent().GetRootControl();
        }
        
        /// <summary>
        /// Gets the rotation of the control
        /// </summary>
        public float GetRotation()
        {
            return this.rotation;
        }

        /// <summary>
        /// Sets the rotation value of the control
        /// </summary>
        /// <param name="value">
        /// The new rotation value
        /// </param>
        private void SetRotation(float value)
        {
            this.rotation = value;
        }
        
        /// <summary>
        /// Gets the view of the control as it was laid out first
        /// </summary>
        public Rect GetScreenRect()
        {
            return this.screenRect;
        }

        private void SetScreenRect(Rect value)
        {
            this.screenRect = value;
        }
        
        /// <summary>
        /// Gets the state of this control
        /// </summary>
        public State GetState()
        {
            return this.state;
        }

        /// <summary>
        /// Sets the state of this control, a state can only be set once
        /// </summary>
        public void SetState(State value)
        {
            // A state can be set only once; setting the same state again is accepted.
            if (this.state == null || this.state == value)
            {
                this.state = value;
            }
            else
            {
                Global.Fail("Control.SetState: state already set");
            }
        }
        
        /// <summary>
        /// Sets the tooltip text of a control, on mobile platforms no tooltip is shown
        /// </summary>
        public void SetTooltip(string value)
        {
            bool isMobile = Global.CurrentMagicPlatform() == MagicPlatform.MOBILE;
            // On mobile the text is dropped, and GetTooltip returns an empty string there.
            this.textOfTooltipAttribute = isMobile ? string.Empty : value;
        }
        
        /// <summary>
        /// Gets the tooltip text of a control
        /// </summary>
        public string GetTooltip()
        {
            return this.textOfTooltipAttribute;
        }
        
        /// <summary>
        /// Gets the top offset of a control
        /// </summary>
        public float? GetTop()
        {
            return this.top;
        }

        /// <summary>
        /// Sets the top offset of a control
        /// </summary>
        public void SetTop(float? value)
        {
            // A new top keeps one other vertical attribute, preferring height, then
            // verticalCenter, then bottom, and clears the rest. Null clears nothing.
            this.top = value;
            if (this.top.HasValue)
            {
                if (this.height.HasValue)
                {
                    this.bottom = null;
                    this.verticalCenter = null;
                }
                else 
                if (this.verticalCenter.HasValue)
                {
                    this.bottom = null;
                    this.height = null;
                }
                else 
                if (this.bottom.HasValue)
                {
                    this.height = null;
                    this.verticalCenter = null;
                }
            }
        }
        
        /// <summary>
        /// Gets the verticalCenter offset of a control
        /// </summary>
        public float? GetVerticalCenter()
        {
            return this.verticalCenter;
        }

        /// <summary>
        /// Sets the verticalCenter offset of a control
        /// </summary>
        public void SetVerticalCenter(float? value)
        {
            // A new verticalCenter keeps one other vertical attribute, preferring height, then
            // top, then bottom, and clears the rest. Null clears nothing.
            this.verticalCenter = value;
            if (this.verticalCenter.HasValue)
            {
                if (this.height.HasValue)
                {
                    this.bottom = null;
                    this.top = null;
                }
                else 
                if (this.top.HasValue)
                {
                    this.bottom = null;
                    this.height = null;
                }
                else 
                if (this.bottom.HasValue)
                {
                    this.height = null;
                    this.top = null;
                }
            }
        }
        
        /// <summary>
        /// Gets a Boolean value indicating whether the control and all of its parents are visible
        /// </summary>
        /// <returns>
        /// Boolean value indicating whether the control is visible or not
        /// </returns>
        public bool IsVisibleInTree()
        {
            bool flag = this.Visible;
            if (this.GetParent() != null)
            {
                flag &= this.GetParent().IsVisibleInTree();
            }

            return flag;
        }
        
        /// <summary>
        /// Gets the width of a control
        /// </summary>
        public float? GetWidth()
        {
            return this.width;
        }

        /// <summary>
        /// Sets the width of a control
        /// </summary>
        public void SetWidth(float? value)
        {
            // A new width keeps one other horizontal attribute, preferring left, then
            // horizontalCenter, then right, and clears the rest. Null clears nothing.
            this.width = value;
            if (this.width.HasValue)
            {
                if (left.HasValue)
                {
                    this.right = null;
                    this.horizontalCenter = null;
                }
                else 
                if (horizontalCenter.HasValue)
                {
                    this.right = null;
                    this.left = null;
                }
                else 
                if (this.right.HasValue)
                {
                    this.left = null;
                    this.horizontalCenter = null;
                }
            }
        }

        /// <summary>
        /// Indicates if the debug frame of this instance can be drawn or not
        /// </summary>
        protected virtual bool ShouldDrawFrame()
        {
            return true;
        }

        /// <summary>
        /// Assigns this control and its children to the fields of the state named after their ids
        /// </summary>
        /// <param name="state">
        /// The state the controls belong to
        /// </param>
        public void BindState(State state)
        {
            if (this.GetState() != state)
            {
                Global.LogError(this.GetState() + " != " + state, null);
            }

            // Uses reflection: the State needs a public field named exactly like the id. Root
            // controls and empty ids are skipped. If the field already holds a value, an error is
            // logged and the first control stays. Children receive the passed state, but each
            // looks up fields on its own state.
            if (!string.IsNullOrEmpty(this.id) && this.GetParent() != null)
            {
                FieldInfo field = this.GetState().GetType().GetField(this.id);
                if (field != null)
                {
                    if (field.GetValue(this.GetState()) != null)
                    {
                        Global.LogCategoryError(LogCat.GUI, this.GetState().GetType().Name + ": " + this.id + " specified multiple times!", null);
                    }
                    else
                    {
                        field.SetValue(this.GetState(), this);
                    }
                }
            }

            foreach (Control child in this.Children)
            {
                child.BindState(state);
            }
        }

        /// <summary>
        /// Gets the id of the control
        /// </summary>
        public string GetIdText()
        {
            return this.GetId();
        }

        /// <summary>
        /// Draws the GUI, according to hierarchy of the control
        /// </summary>
        public virtual void Draw()
        {
            // This runs before the visibility check, so the shared overlap data is refreshed even
            // when the first control drawn in a frame is hidden.
            this.UpdateOverlaps();
            if (!this.Visible || Global.IsGuiHidden())
            {
                return;
            }

            this.UpdateHover();
            if (this.RelayoutPending || this.IsScreenChanged())
            {
                Global.LogCategoryInfo(LogCat.GUI, string.Format("Relayout to {0}x{1}", RootNode.ScreenWidthScaled, ScreenManager.Height), null);
                // InvokeLayout checks the root's own flag, so this control's request is handed to
                // the root before the root lays out.
                this.GetRootControl().RelayoutPending = this.RelayoutPending;
                this.GetRootControl().InvokeLayout();
            }

            if (!this.transformMatrix.HasValue)
            {
                this.UpdateTransform();
            }

            if (this.transformMatrix.HasValue)
            {
                GUI.matrix = this.transformMatrix.Value;
            }

            // A modal state disables its controls. GUI.enabled and GUI.color are reset right after
            // the background, so children start from the same defaults.
            GUI.enabled = !this.GetState().IsDisabledByModalState && this.IsEnabledInTree();
            Color previousColor = GUI.color;
            GUI.color = this.Tint;
            this.DrawBackground();
            GUI.color = previousColor;
            GUI.enabled = true;

            foreach (Control child in this.Children)
            {
                child.Draw();
            }

            // Only the State's root control handles tooltips, after all children are drawn, so
            // GUI.tooltip has seen the whole tree and the tooltip is drawn on top.
            if ((object)this == (object)this.GetState().RootControl)
            {
                this.UpdateTooltip();
            }

            this.LastDrawFrame = Time.frameCount;
            this.OnAfterDraw();
        }

        /// <summary>
        /// Passes an event to this control and its children until it is handled
        /// </summary>
        /// <param name="message">
        /// The event
        /// </param>
        /// <param name="done">
        /// Set to true when the event has been handled
        /// </param>
        public void PropagateEvent(object message, ref bool done)
        {
            // Pre-order: this control first, then the children in order. The first handler that
            // sets done ends the walk.
            this.HandleEvent(message, ref done);
            if (done)
            {
                return;
            }

            foreach (Control child in this.Children)
            {
                child.PropagateEvent(message, ref done);
                if (done)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Layouts the root control and its children if needed (as InvokeLayout)
        /// </summary>
        public void Update() { this.InvokeLayout(); }

        /// <summary>
        /// Layouts the root control and its children if needed
        /// </summary>
        public void InvokeLayout()
        {
            // When called on a child, the call is logged and forwarded to the root.
            if (this.GetParent() != null)
            {
                Global.LogError("InvokeLayout should only be called on Root control", null);
                this.GetRootControl().InvokeLayout();
                return;
            }

            // There is nothing to do when no relayout is pending and screen size and pixel scaling
            // match the last layout.
            if (!this.RelayoutPending && !this.IsScreenChanged())
            {
                return;
            }

            this.InvalidateTransform();
            if (this.UseDefaultLayout)
            {
                if (this.GetWidth().HasValue && this.GetHeight().HasValue)
                {
                    // Laying out once at the root's own width and height gives every control its
                    // unscaled screen rect, and the screen-size pass right after scales against
                    // it. Without width and height the screen pass becomes the first pass, and
                    // that layout is the one later scaling refers to.
                    this.LayoutWithin((int)this.GetWidth().Value, (int)this.GetHeight().Value, false);
                }
            }

            this.LayoutWithin(RootNode.ScreenWidthScaled, ScreenManager.Height, false);
            if (this.LayoutCallback != null)
            {
                this.LayoutCallback();
            }
        }

        public override string ToString()
        {
            return this.GetType().Name + ":" +
                (this.id != string.Empty ? " id " + this.id : string.Empty) +
                (this.GetLeft().HasValue ? " left " + this.GetLeft() : string.Empty) +
                (this.GetRight().HasValue ? " right " + this.GetRight() : string.Empty) +
                (this.GetTop().HasValue ? " top " + this.GetTop() : string.Empty) +
                (this.GetBottom().HasValue ? " bottom " + this.GetBottom() : string.Empty) +
                (this.GetHorizontalCenter().HasValue ? " hCenter " + this.GetHorizontalCenter() : string.Empty) +
                (this.GetVerticalCenter().HasValue ? " vCenter " + this.GetVerticalCenter() : string.Empty) +
                (this.GetWidth().HasValue ? " width " + this.GetWidth() + (this.WidthIsPercent ? "%" : string.Empty) : string.Empty) +
                (this.GetHeight().HasValue ? " height " + this.GetHeight() + (this.HeightIsPercent ? "%" : string.Empty) : string.Empty) +
                " enabled " + this.IsEnabledInTree().ToString().ToLower() +
                " visible " + this.Visible.ToString().ToLower() +
                " scale " + this.scale;
        }
        
        /// <summary>
        /// Adds the specified control as a child of this control
        /// </summary>
        /// <param name="control">
        /// </param>
        public virtual void AddChild(Control control)
        {
            if (control == null)
            {
                return;
            }

            // The child takes the flag from its new parent. When it is set, ids must start with
            // the type name, as in ButtonOk for a Button.
            control.CheckName = this.CheckName;
            if (this.CheckName && !string.IsNullOrEmpty(control.id) && !control.id.StartsWith(control.GetType().Name))
            {
                Global.LogWarning(string.Format("Control with ill named id '{0}' found (type of control is '{1}')", control.id, control.GetType().Name), null);
            }

            // A control that is already attached elsewhere is refused rather than moved; Detach it
            // first.
            if (control.GetParent() != null)
            {
                Global.LogError("new child already has a parent. child: " + control.id + " parent: " + control.GetParent().id + " new parent: " + id, null);
                return;
            }

            this.Children.Add(control);
            control.AttachTo(this);
        }
        
        /// <summary>
        /// Applies horizontal translation of this control
        /// </summary>
        /// <param name="delta">
        /// A delta offset to move control horizontally
        /// </param>
        public virtual void OffsetX(float delta)
        {
            if (delta == 0)
            {
                return;
            }

            this.Bounds.x += delta;
            this.LayoutDirty = true;
            // The rotation origin depends on Bounds, so a rotated control needs a new matrix after
            // moving. Children are moved by the same delta.
            if (this.GetRotation() != 0)
            {
                this.UpdateTransform();
            }

            foreach (Control child in this.GetChildren())
            {
                child.OffsetX(delta);
            }
        }
        
        /// <summary>
        /// Applies vertical translation of this control
        /// </summary>
        /// <param name="delta">
        /// A delta offset to move control vertically
        /// </param>
        public virtual void OffsetY(float delta)
        {
            if (delta == 0)
            {
                return;
            }

            this.Bounds.y += delta;
            this.LayoutDirty = true;
            if (this.GetRotation() != 0)
            {
                this.UpdateTransform();
            }

            foreach (Control child in this.GetChildren())
            {
                child.OffsetY(delta);
            }
        }
        
        /// <summary>
        /// Rates how well a candidate fits the navigation direction, lower is better
        /// </summary>
        protected float ScoreCandidate(Control control, Control candidateControl, KeyCode keyCode)
        {
            if (control == null || candidateControl == null)
            {
                return 0;
            }

            float maxDist = float.MaxValue;
            float screenWidth = ScreenManager.Width;
            float screenHeight = ScreenManager.Height;
            float x = candidateControl.GetBounds().x / screenWidth - control.GetBounds().x / screenWidth;
            float y = candidateControl.GetBounds().y / screenHeight - control.GetBounds().y / screenHeight;
            // This is the weight of the vertical deviation for left and right moves. Offsets are
            // fractions of the screen. A candidate 0.2 to the right and 0.05 lower scores 0.2 +
            // 0.5 = 0.7, while one 0.4 to the right on the same row scores 0.4 and wins. Up and
            // down use the squared distance instead. GUI y grows downwards, so up means y < 0.
            float a = 10;
            switch (keyCode)
            {
                case KeyCode.UpArrow:
                    if (y < 0)
                    {
                        maxDist = x * x + y * y;
                    }

                    break;
                case KeyCode.DownArrow:
                    if (y > 0)
                    {
                        maxDist = x * x + y * y;
                    }

                    break;
                case KeyCode.LeftArrow:
                    if (x < 0)
                    {
                        maxDist = -x + Mathf.Abs(y) * a;
                    }

                    break;
                case KeyCode.RightArrow:
                    if (x > 0)
                    {
                        maxDist = x + Mathf.Abs(y) * a;
                    }

                    break;
            }

            return maxDist;
        }
        
        /// <summary>
        /// Gets a value indicating if this control is interactive and has navigation enabled
        /// </summary>
        public bool IsFocusable()
        {
            return this.IsInteractiveType() && this.IsNavigable();
        }
        
        /// <summary>
        /// Only two attributes per axis can be honored. Horizontally, left beats horizontalCenter,
        /// horizontalCenter beats right, and left together with right beats width. Vertical
        /// conflicts are not dropped here; ComputeLayout checks top first, then bottom, then
        /// verticalCenter.
        /// </summary>
        protected virtual void ResolveConflictingAttributes()
        {
            if (this.left != null && this.horizontalCenter != null)
            {
                Global.LogCategoryInfo(LogCat.GUI, "ignoring attribute 'horizontalCenter' as 'left' is set for '" + id + "'", null);
                this.horizontalCenter = null;
            }

            if (this.horizontalCenter != null && this.right != null)
            {
                Global.LogCategoryInfo(LogCat.GUI, "ignoring attribute 'right' as 'horizontalCenter' is set for '" + id + "'", null);
                this.right = null;
            }

            if (this.width != null && this.left != null && this.right != null)
            {
                Global.LogCategoryInfo(LogCat.GUI, "ignoring attribute 'width' as 'left and 'right' are set for '" + id + "'", null);
                this.width = null;
            }

            if (this.right != null)
            {
                if (this.left != null && this.width != null)
                {
                    Global.LogCategoryInfo(LogCat.GUI, "ignoring attribute 'right' as 'left' and 'width' are set for '" + id + "'", null);
                    this.right = null;
                }

                if (this.horizontalCenter != null && this.width != null)
                {
                    Global.LogCategoryInfo(LogCat.GUI, "ignoring attribute 'right' as 'horizontalCenter' and 'width' are set for '" + id + "'", null);
                    this.right = null;
                }
            }

            // Only in the first pass: a missing left becomes 0 unless width together with right or
            // horizontalCenter already fixes the axis. Top is handled the same way.
            if (this.UseDefaultLayout)
            {
                if (this.left == null)
                {
                    if (this.width == null || (this.right == null && this.horizontalCenter == null))
                    {
                        this.left = 0f;
                    }
                }

                if (this.top == null)
                {
                    if (this.height == null || (this.bottom == null && this.verticalCenter == null))
                    {
                        this.top = 0f;
                    }
                }
            }
        }
        
        /// <summary>
        /// Moves a rect back onto the screen if it leaves the screen
        /// </summary>
        protected static Rect ClampToScreen(Rect rect)
        {
            bool flag1 = rect.x + rect.width > ScreenManager.Width;
            bool flag2 = rect.y + rect.height > ScreenManager.Height;
            // When both edges overflow, the rect's right edge is put at the pointer's x and its
            // bottom at the screen bottom. A single overflow only slides the rect along that axis.
            if (flag1 && flag2)
            {
                rect.x = RootNode.MousePosition.x - rect.width;
                rect.y = ScreenManager.Height - rect.height;
            }
            else 
            if (flag1)
            {
                rect.x = ScreenManager.Width - rect.width;
            }
            else 
            if (flag2)
            {
                rect.y = ScreenManager.Height - rect.height;
            }

            return rect;
        }

        /// <summary>
        /// Copies a control with its children
        /// </summary>
        /// <param name="wilCopyChildren">
        /// Should the children be copied too
        /// </param>
        /// <returns>
        /// The copied control
        /// </returns>
        public Control Clone(bool wilCopyChildren)
        {
            // Activator needs a public constructor on the runtime type that takes the control. The
            // copy constructor also copies the parent and the tooltip, so both are set again
            // below.
            var copiedControl = System.Activator.CreateInstance(this.GetType(), new object[] { this }) as Control;
            if (copiedControl != null)
            {
                copiedControl.SetParent(null);
                copiedControl.SetTooltip(this.GetTooltip());
            }

            if (wilCopyChildren && copiedControl != null)
            {
                foreach (Control child in this.Children)
                {
                    // Children are cloned deeply and attached through AddChild, so the name check
                    // and CheckName inheritance run again for each copy.
                    copiedControl.AddChild(child.Clone(true));
                }
            }
            
            return copiedControl;
        }
        
        /// <summary>
        /// Removes this control from it's parent's children colection
        /// </summary>
        public void Detach()
        {
            if (this.GetParent() != null)
            {
                this.GetParent().GetChildren().Remove(this);
                this.SetParent(null);
            }
        }

        /// <summary>
        /// Shows the current GUI tooltip after a delay
        /// </summary>
        protected void UpdateTooltip()
        {
            // Works only on Repaint, so the other events of a frame do not disturb the timer or
            // the text. A new text restarts the timer, and the tooltip shows from 0.5 to 3 seconds
            // after that; hovering from t = 10 shows it between 10.5 and 13.
            if (Event.current.type == EventType.Repaint)
            {
                if (!string.IsNullOrEmpty(GUI.tooltip))
                {
                    if (this.currentTooltip != GUI.tooltip)
                    {
                        this.currentTooltip = GUI.tooltip;
                        this.tooltipInquiryTime = Global.RealtimeSeconds();
                    }

                    float elapsedTime = Global.RealtimeSeconds() - this.tooltipInquiryTime;
                    if (elapsedTime >= 0.5f && elapsedTime <= 3f)
                    {
                        this.DrawTooltip(GUI.tooltip);
                    }
                }
                else 
                if (!string.IsNullOrEmpty(currentTooltip))
                {
                    this.currentTooltip = null;
                }
            }
        }
        
        /// <summary>
        /// Expands the view of the control and of its parents
        /// </summary>
        /// <param name="deltaPosition">The delta position.</param>
        /// <param name="deltaSize">Size of the delta.</param>
        /// <param name="checkCollision">if set to <c>true</c> the parents are expanded too.</param>
        /// <param name="floodingControlId">The flooding control id.</param>
        protected virtual void ExpandBounds(Vector2 deltaPosition, Vector2 deltaSize, bool checkCollision = true, string floodingControlId = "")
        {
            // floodingControlId stops the expansion when it reaches that control, so an expansion
            // started there does not come back to it.
            if (!string.IsNullOrEmpty(floodingControlId) && this.id.Equals(floodingControlId))
            {
                // do not flood both way!
                return;
            }

            Rect newRect = new Rect(this.Bounds);
            // Bounds only grow. Example: x 100 and width 50 with a deltaPosition.x of -20 give x
            // 80 and width 70, which keeps the right edge in place. A deltaSize.x of 10 then makes
            // the width 80. Positive position deltas and negative size deltas change nothing.
            newRect.x = Mathf.Min(newRect.x, newRect.x + deltaPosition.x);
            newRect.y = Mathf.Min(newRect.y, newRect.y + deltaPosition.y);
            newRect.width = newRect.width + this.Bounds.x - newRect.x;
            newRect.height = newRect.height + this.Bounds.y - newRect.y;
            newRect.width = Mathf.Max(newRect.width, newRect.width + deltaSize.x);
            newRect.height = Mathf.Max(newRect.height, newRect.height + deltaSize.y);
            if (this.Bounds != newRect)
            {
                this.Bounds = newRect;
                this.LayoutDirty = true;
                
                // Only parents below the root are expanded, because the root's Bounds always come
                // from the screen. Siblings are then laid out again with checkScreenCollision set,
                // so ShouldSkipLayout can leave some of them as they are.
                if (checkCollision && this.GetParent() != null && this.GetParent().GetParent() != null)
                {
                    this.GetParent().ExpandBounds(deltaPosition, deltaSize, checkCollision, floodingControlId);
                    foreach (var sibling in this.GetParent().GetChildren())
                    {
                        if ((object)sibling == (object)this)
                        {
                            continue;
                        }
                    
                        sibling.LayoutWithin(RootNode.ScreenWidthScaled, ScreenManager.Height, true);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns nearest control according to given key code
        /// </summary>
        /// <param name="keyCode">The key pressed</param>
        /// <param name="control">The focused control</param>
        /// <returns>The nearest control</returns>
        protected Control FindNearestControl(KeyCode keyCode, Control control)
        {
            Control nearestControl = null;
            float nearestDist = float.MaxValue;

            foreach (Control candidateControl in allControls)
            {
                if ((object)candidateControl == (object)focusedControl)
                {
                    continue; // don't select myself!
                }

                if (!candidateControl.Visible)
                {
                    continue;
                }

                if (!candidateControl.IsEnabledInTree())
                {
                    continue;
                }
                
                if (candidateControl.GetState() == null)
                {
                    continue;
                }
                
                if (candidateControl.GetState().IsDisabledByModalState)
                {
                    continue;
                }

                // never ever select an overlapping control 
                if (candidateControl.IsOccluded)
                {
                    continue;
                }
                
                if (!candidateControl.IsNavigable())
                {
                    continue;
                }

                float dist = this.ScoreCandidate(control, candidateControl, keyCode);
                // ScoreCandidate returns float.MaxValue for candidates in the wrong direction, and
                // the strict comparison never picks them. Null comes back when nothing lies in
                // that direction. On equal scores, the earlier control in the collection wins.
                if (dist < nearestDist)
                {
                    nearestDist = dist;
                    nearestControl = candidateControl;
                }
            }

            return nearestControl;
        }

        /// <summary>
        /// Layouts the control to the current screen size
        /// </summary>
        public void RefreshLayout()
        {
            this.LayoutWithin(RootNode.ScreenWidthScaled, ScreenManager.Height, false);
        }
        
        /// <summary>
        /// Gets all controls of a type in this control's hierarchy
        /// </summary>
        /// <typeparam name="TType">
        /// Control type
        /// </typeparam>
        /// <returns>
        /// The controls
        /// </returns>
        public LinkedList<TType> GetAllControlsByType<TType>() where TType : Control
        {
            LinkedList<TType> controlsByType = new LinkedList<TType>();
            GetAllControlsByType<TType>(this, controlsByType);
            return controlsByType;
        }

        /// <summary>
        /// Gets the center of the control in screen space
        /// </summary>
        /// <returns>
        /// The center of the control in screen space
        /// </returns>
        public Vector2 GetCenter()
        {
            return new Vector2(Bounds.x + (Bounds.width * 0.5f), Bounds.y + (Bounds.height * 0.5f));
        }

        /// <summary>
        /// Gets a control by name id
        /// </summary>
        /// <typeparam name="TType">
        /// Control type
        /// </typeparam>
        /// <param name="id">
        /// Name id
        /// </param>
        /// <returns>
        /// The control
        /// </returns>
        public TType GetControlById<TType>(string id) where TType : Control
        {
            return this.GetControlById<TType>(id.GetHashCode());
        }
        
        /// <summary>
        /// Gets the style adjusted for key navigation
        /// </summary>
        /// <param name="currentStyle">Current style of the control</param>
        /// <returns>Revised style</returns>
        public GUIStyle GetHoverAdjustedStyle(GUIStyle currentStyle)
        {
            // With key navigation, the focused control shows its hover look as its normal look,
            // and the others lose their hover look, so only focus highlights a control. Both are
            // copies, and the passed style is left unchanged.
            if (GuiHelper.IsGuiNavigationAvailable())
            {
                if (this.IsFocused())
                {
                    var tempStyle = new GUIStyle(currentStyle);
                    tempStyle.normal = tempStyle.hover;
                    return tempStyle;
                }

                var revisedStyle = new GUIStyle(currentStyle);
                revisedStyle.hover = revisedStyle.normal;
                return revisedStyle;
            }

            return currentStyle;
        }

        /// <summary>
        /// Gets the position of the last cursor
        /// </summary>
        /// <returns>
        /// The position of the last cursor
        /// </returns>
        public static Vector2 GetMousePosition()
        {
            // (-1, -1) is kept when no touch is active, and after the transform below it lies
            // outside the screen.
            var mousePoint = new Vector2(-1, -1);
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                if (RootNode.TouchInputs.Length > 0)
                {
                    mousePoint = RootNode.TouchInputs[0].position;
                }
            }
            else
            {
                mousePoint = RootNode.MousePosition;
            }

            mousePoint.x /= RootNode.PixelScaling;
            // Flips y from bottom-up to the top-down GUI space. With height 600, a pointer at y
            // 100 becomes 500.
            mousePoint.y = ScreenManager.Height - mousePoint.y;
            return mousePoint;
        }

        /// <summary>
        /// Gets an ancestor by name id
        /// </summary>
        /// <param name="id">
        /// Name id
        /// </param>
        /// <returns>
        /// The control
        /// </returns>
        public Control FindAncestorById(string id)
        {
            // The search starts at the parent, so the control itself is never returned.
            return this.GetParent() == null ? null : this.FindControlReverse(id.GetHashCode());
        }
        
        /// <summary>
        /// Checks if control contains specified child
        /// </summary>
        /// <param name="control">
        /// Possible child
        /// </param>
        /// <returns>
        /// True if control is child of this control, false if not
        /// </returns>
        public bool ContainsChild(Control control)
        {
            foreach (Control child in this.Children)
            {
                if ((object)child == (object)control)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Checks if two controls are overlapping
        /// </summary>
        /// <param name="candidate">
        /// Possible colliding control
        /// </param>
        /// <returns>
        /// True if collision has been detected, false if not
        /// </returns>
        protected bool OverlapsWith(Control candidate)
        {
            Vector2 firstPosition = new Vector2(Bounds.x, Bounds.y) - PivotOffset;
            Vector2 candidatePosition = new Vector2(candidate.GetBounds().x, candidate.GetBounds().y) - candidate.PivotOffset;

            float firstLeft = firstPosition.x;
            float firstRight = firstPosition.x + Bounds.width;
            float firstTop = firstPosition.y;
            float firstBottom = firstPosition.y + Bounds.height;
            float candidateLeft = candidatePosition.x;
            float candidateRight = candidatePosition.x + candidate.GetBounds().width;
            float candidateTop = candidatePosition.y;
            float candidateBottom = candidatePosition.y + candidate.GetBounds().height;

            // Rects that only touch do not overlap: a right edge at 100 and a left edge at 100
            // give no collision. Both positions are shifted by their own PivotOffset first.
            bool withoutCollision = firstLeft >= candidateRight || candidateLeft >= firstRight || firstTop >= candidateBottom || candidateTop >= firstBottom;

            return !withoutCollision;
        }
        
        /// <summary>
        /// Internal layout utility method
        /// </summary>
        protected void LayoutWithin(int width, int height, bool checkScreenCollision = false)
        {
            if (checkScreenCollision && this.ShouldSkipLayout())
            {
                return;
            }

            // ComputeLayout sets the rect, and ArrangeAt aligns it and lays out the children.
            // ShouldSkipLayout is consulted only during collision relayouts.
            this.ComputeLayout((float)width, (float)height);
            this.ArrangeAt(width, height, checkScreenCollision);
        }
        
        /// <summary>
        /// Gets a value indicating if this control is of an interactive type
        /// </summary>
        public bool IsInteractiveType()
        {
            // This list decides which types take part in key navigation and overlap marking.
            return this is Button || this is RadioButton || this is TextInput || this is Slider;
        }
        
        /// <summary>
        /// Gets a value indicating if the layout of this control may be skipped
        /// </summary>
        protected virtual bool ShouldSkipLayout()
        {
            return false;
        }
        
        /// <summary>
        /// Computes the view of this instance
        /// </summary>
        /// <param name="availableWidth">
        /// The available width
        /// </param>
        /// <param name="availableHeight">
        /// The available height
        /// </param>
        protected virtual void ComputeLayout(float availableWidth, float availableHeight)
        {
            // The flag is cleared before computing, so a relayout requested during layout stays
            // pending for the next Draw.
            this.RelayoutPending = false;
            this.ResolveConflictingAttributes();
            
            // The root always covers the whole available area, whatever its own attributes say.
            if (this.parent == null)
            {
                // default to full screen
                Bounds = new Rect(0, 0, availableWidth, availableHeight);
                LayoutDirty = true;
            }
            else
            {
                // Scale of this control relative to its parent's first layout. With scale 1 and a
                // parent first laid out 800 wide and now 1600 wide, the factor is 2. Scale 0.5
                // gives 0.5 * 2 + 0.5 = 1.5, and scale 0 keeps 1. The first pass of every control
                // uses 1, so GetScreenRect holds the unscaled rect that this factor is measured
                // against.
                float pixelScaling = this.UseDefaultLayout ? 1 : this.scale * parent.GetBounds().width / parent.GetScreenRect().width + (1 - this.scale); // relative pixel scale

                // calculate width, left, right
                if (this.width != null)
                {
                    float width = (float)this.width * pixelScaling; // dynamically calculated width
                    if (this.left != null)
                    {
                        float left = (float)this.left * pixelScaling;
                        Bounds.x = parent.Bounds.x + left;
                        LayoutDirty = true;

                        // A percent width is a share of the parent, cut to fit beside the left
                        // offset. For example, 50 percent of a 400 wide parent is 200, and with
                        // left 300 it is cut to 100.
                        if (this.WidthIsPercent)
                        {
                            Bounds.width = parent.Bounds.width * width / 100;
                            LayoutDirty = true;
                            if ((Bounds.width + left) > parent.Bounds.width)
                            {
                                Bounds.width = parent.Bounds.width - left;
                                LayoutDirty = true;
                            }
                        }
                        else
                        {
                            Bounds.width = width;
                            LayoutDirty = true;
                        }
                    }
                    else if (this.right != null)
                    {
                        float right = (float)this.right * pixelScaling;
                        if (this.WidthIsPercent)
                        {
                            Bounds.width = parent.Bounds.width * width / 100;
                            LayoutDirty = true;
                            if ((Bounds.width + right) > parent.Bounds.width)
                            {
                                Bounds.width = parent.Bounds.width - right;
                                LayoutDirty = true;
                            }
                        }
                        else
                        {
                            Bounds.width = width;
                            LayoutDirty = true;
                        }

                        // Anchored from the right: with parent x 0, parent width 400, right 10 and
                        // width 100, x becomes 290.
                        Bounds.x = parent.Bounds.x + parent.Bounds.width - right - Bounds.width;
                        LayoutDirty = true;
                    }
                    else if (this.horizontalCenter != null)
                    {
                        float hc = (float)this.horizontalCenter * pixelScaling;
                        Bounds.width = this.WidthIsPercent ? parent.Bounds.width * width / 100 : width;
                        LayoutDirty = true;
                        // Centered: with parent width 400, width 100 and horizontalCenter 20, x
                        // becomes 170 past the parent's left edge.
                        Bounds.x = parent.Bounds.x + (parent.Bounds.width / 2) - (Bounds.width / 2) + hc;
                        LayoutDirty = true;
                        // For percent widths, the part sticking out past a parent edge is cut off.
                        // Cutting at the left also pins x to the parent's left edge.
                        if (this.WidthIsPercent)
                        {
                            float right = (parent.Bounds.width / 2) + (Bounds.width / 2) + hc;
                            float left = (parent.Bounds.width / 2) - (Bounds.width / 2) + hc;
                            if (right > parent.Bounds.width)
                            {
                                Bounds.width -= right - parent.Bounds.width;
                                LayoutDirty = true;
                            }
                            else if (left < 0)
                            {
                                Bounds.width += left;
                                Bounds.x = parent.Bounds.x;
                                LayoutDirty = true;
                            }
                        }
                    }
                    else 
                    {
                        Global.LogCategoryError(LogCat.GUI, this.id + ": 'left', 'right' or 'horizontalCenter' has to be set if 'width' is used", null);
                    }
                }
                else 
                {
                    // Without a width the axis needs both left and right. Anything else logs an
                    // error and leaves the previous x and width in Bounds.
                    if (this.right != null && this.left != null)
                    {
                        Bounds.x = parent.Bounds.x + (float)this.left * pixelScaling;
                        Bounds.width = parent.Bounds.width - (float)this.right * pixelScaling - (float)this.left * pixelScaling;
                        LayoutDirty = true;
                    }
                    else 
                    {
                        Global.LogCategoryError(LogCat.GUI, this.id + ": failed to do horizontal layouting", null);
                    }
                }

                float vScale = this.UseDefaultLayout ? 1 : this.scale * parent.GetBounds().height / parent.GetScreenRect().height + (1 - this.scale); // relative pixel vScale
                
                // calculate height, top, bottom
                if (this.height != null)
                {
                    float height = (float)this.height * vScale;
                    if (this.top != null)
                    {
                        float top = (float)this.top * vScale;
                        Bounds.y = parent.Bounds.y + top;
                        LayoutDirty = true;
                        if (this.HeightIsPercent)
                        {
                            Bounds.height = parent.Bounds.height * height / 100;
                            if ((Bounds.height + top) > parent.Bounds.height)
                            {
                                Bounds.height = parent.Bounds.height - top;
                            }
                        }
                        else
                        {
                            Bounds.height = height;
                        }
                    }
                    else if (this.bottom != null)
                    {
                        float bottom = (float)this.bottom * vScale;
                        if (this.HeightIsPercent)
                        {
                            Bounds.height = parent.Bounds.height * height / 100;
                            if ((Bounds.height + bottom) > parent.Bounds.height)
                            {
                                Bounds.height = parent.Bounds.height - bottom;
                            }
                        }
                        else
                        {
                            Bounds.height = height;
                        }
                        
                        Bounds.y = parent.Bounds.y + parent.Bounds.height - bottom - Bounds.height;
                        LayoutDirty = true;
                    }
                    else if (this.verticalCenter != null)
                    {
                        float vc = (float)this.verticalCenter * vScale;
                        Bounds.height = this.HeightIsPercent ? parent.Bounds.height * height / 100 : height;
                        Bounds.y = parent.Bounds.y + (parent.Bounds.height / 2) - (Bounds.height / 2) + vc;
                        LayoutDirty = true;
                        if (this.HeightIsPercent)
                        {
                            float bottom = (parent.Bounds.height / 2) + (Bounds.height / 2) + vc;
                            float top = (parent.Bounds.height / 2) - (Bounds.height / 2) + vc;
                            if (bottom > parent.Bounds.height)
                            {
                                Bounds.height -= bottom - parent.Bounds.height;
                            }
                            else if (top < 0)
                            {
                                Bounds.height += top;
                                Bounds.y = parent.Bounds.y;
                            }
                        }
                    }
                    else 
                    {
                        Global.LogCategoryError(LogCat.GUI, this.id + ": 'top', 'bottom' or 'VerticalCenter' has to be set if 'height' is used", null);
                    }
                }
                else 
                {
                    // Without a height the axis needs both top and bottom. Otherwise the previous
                    // y and height stay.
                    if (this.bottom != null && this.top != null)
                    {
                        Bounds.y = parent.Bounds.y + (float)this.top * vScale;
                        Bounds.height = parent.Bounds.height - (float)this.bottom * vScale - (float)this.top * vScale;
                        LayoutDirty = true;
                    }
                    else 
                    {
                        Global.LogCategoryError(LogCat.GUI, this.id + ": failed to do vertical layouting", null);
                    }
                }
            }
        }
        
        /// <summary>
        /// Checks if a point inside of the control. Rotation is respected.
        /// </summary>
        public bool ContainsPoint(Vector2 position)
        {
            if (this.GetRotation() == 0)
            {
                return this.Bounds.Contains(position);
            }

            Vector2 rectFrom = new Vector2(Bounds.x, Bounds.y);
            // Moves the point into the unrotated space of the control, relative to its top left
            // corner, using the matrix from the last transform update, so Bounds.Contains can test
            // it.
            Vector2 point = (Vector2)(Matrix4x4.Inverse(this.transformMatrix.GetValueOrDefault()) * (Vector4)(position - rectFrom)) + rectFrom;

            return this.Bounds.Contains(point);
        }
        
        /// <summary>
        /// Gets a Boolean value indicating if mouse is in this control
        /// </summary>
        /// <returns>
        /// A Boolean value indicating if mouse is in this control
        /// </returns>
        public bool IsMouseOver()
        {
            return this.ContainsPoint(GetMousePosition());
        }

        /// <summary>
        /// Registers this control as tooltip canvas or takes the tooltip styles from it
        /// </summary>
        public void RegisterTooltipStyle()
        {
            if (this.GetId().Equals("CanvasTooltip"))
            {
                // The canvas is hidden; DrawTooltip reads only its height.
                tooltipCanvas = this;
                tooltipCanvas.Visible = false;
            }
            else if (this.GetId().Equals("ImageTooltip"))
            {
                imageTooltipStyle = (this as Image).GetQualifiedId();
            }
            else if (this.GetId().Equals("LabelTooltip"))
            {
                labelTooltipStyle = (this as Label).GetStyle();
            }
        }
        
        /// <summary>
        /// Called when a key event arrives for the focused control
        /// </summary>
        /// <param name="message">
        /// Key event
        /// </param>
        /// <param name="done">
        /// Set to true when the event has been handled
        /// </param>
        protected virtual void HandleEvent(object message, ref bool done)
        {
            // Only the focused control of an active state that is not modally disabled reacts.
            if ((object)this != (object)focusedControl || this.GetState() == null || !((ControlNode)this.GetState()).IsActive() || this.GetState().IsDisabledByModalState)
            {
                return;
            }

            if (!this.GetState().IsGuiActionKeyBlocked)
            {
                // A KeyCodeBinding clicks the focused button and ends propagation; a KeyCodeOption
                // moves the focus.
                if (message is KeyCodeBinding)
                {
                    if (this is Button)
                    {
                        var button = focusedControl as Button;
                        if (button != null)
                        {
                            done = true;
                            button.Click();
                        }
                    }
                }
                else 
                {
                    if (message is KeyCodeOption)
                    {
                        var key = message as KeyCodeOption;
                        this.HandleKeyNavigation(key.keyCode);
                        done = true;
                    }
                }
            }
        }

        /// <summary>
        /// Makes this control the focused control
        /// </summary>
        protected virtual void Focus()
        {
            focusedControl = this;
            GUI.FocusControl(focusedControl.GetId());
        }
        
        /// <summary>
        /// Invokes control response for unfocusing
        /// </summary>
        protected virtual void Unfocus()
        {
            this.SetFocused(false);
        }
        
        /// <summary>
        /// Draws the debug frame of the control
        /// </summary>
        public virtual void DrawBackground()
        {
            if (Global.ShowGuiDebugBorder() && this.ShouldDrawFrame() && this.GetParent() != null)
            {
                bool stateCache = GUI.enabled;
                GUI.enabled = true;
                // Red marks occluded controls. GUI.enabled is forced so that disabled controls
                // still get a full frame.
                if (this.IsOccluded)
                {
                    GUI.Box(this.Bounds, string.Empty, GuiHelper.RedBoxStyle);
                }
                else
                {
                    GUI.Box(this.Bounds, string.Empty, GuiHelper.GreenBoxStyle);
                }

                GUI.enabled = stateCache;
            }
        }
        
        /// <summary>
        /// Called after the control and its children have been drawn
        /// </summary>
        protected virtual void OnAfterDraw()
        {
        }

        /// <summary>
        /// Moves the focus to the nearest control in the direction of the key
        /// </summary>
        protected virtual void HandleKeyNavigation(KeyCode keyCode)
        {
            Control nearestControl = this.FindNearestControl(keyCode, focusedControl);
            if (nearestControl != null)
            {
                nearestControl.SetFocused(true);
            }
        }

        /// <summary>
        /// Aligns the control inside a grid item and layouts the children
        /// </summary>
        /// <param name="width">The width of the layout area</param>
        /// <param name="height">The height of the layout area</param>
        protected virtual void ArrangeAt(int width, int height, bool checkScreenCollision = false)
        {
            GridItem gridItem = this.GetParent() as GridItem;
            if (gridItem != null)
            {
                // Alignment shifts only when the grid item is larger than the control. AttachTo
                // set top and left to 0, so the control starts at the item's origin, and other
                // align values keep it there.
                if (this.GetParent().Bounds.width > Bounds.width)
                {
                    if (gridItem.HorizontalAlign == "center")
                    {
                        Bounds.x += (this.GetParent().Bounds.width - Bounds.width) * 0.5f;
                        LayoutDirty = true;
                    }
                    else if (gridItem.HorizontalAlign == "right")
                    {
                        Bounds.x += this.GetParent().Bounds.width - Bounds.width;
                        LayoutDirty = true;
                    }
                }

                if (this.GetParent().Bounds.height > Bounds.height)
                {
                    if (gridItem.VerticalAlign == "middle")
                    {
                        Bounds.y += (this.GetParent().Bounds.height - Bounds.height) * 0.5f;
                        LayoutDirty = true;
                    }
                    else if (gridItem.VerticalAlign == "bottom")
                    {
                        Bounds.y += this.GetParent().Bounds.height - Bounds.height;
                        LayoutDirty = true;
                    }
                }
            }

            // Recorded for IsScreenChanged.
            this.lastLayoutSize.x = width;
            this.lastLayoutSize.y = height;
            this.lastPixelScaling = RootNode.PixelScaling;

            // The first layout only records the rect that later scale factors refer to, then
            // clears the flag so every later pass scales. It skips UpdateTransform; Draw computes
            // the matrix lazily when it is missing.
            if (this.UseDefaultLayout)
            {
                this.UseDefaultLayout = false;
                this.SetScreenRect(new Rect(this.Bounds));
            }
            else
            {
                this.UpdateTransform();
            }

            foreach (var child in this.Children)
            {
                child.LayoutWithin(width, height, checkScreenCollision);
            }
        }

        /// <summary>
        /// Gets a value indicating if the screen size or scaling changed since the last layout
        /// </summary>
        public bool IsScreenChanged()
        {
            // lastLayoutSize starts at zero, so this is true before the first layout on any screen
            // with a nonzero size.
            return this.lastLayoutSize.x != RootNode.ScreenWidthScaled || this.lastLayoutSize.y != ScreenManager.Height || this.lastPixelScaling != RootNode.PixelScaling;
        }
        
        /// <summary>
        /// Shows a tooltip at the pointer position
        /// </summary>
        /// <param name="text">
        /// The text to draw
        /// </param>
        protected virtual void DrawTooltip(string text)
        {
            Vector3 screenMousePos = RootNode.MousePosition;
            if (tooltipCanvas != null)
            {
                GUIContent textContent = new GUIContent(text);
                // The tooltip width is the text width plus half the canvas height, so text 120
                // wide with height 30 gives 135. The tooltip sits 15 right of and 15 below the
                // pointer, and ClampToScreen pulls it back onto the screen.
                Vector2 sizeOfText = labelTooltipStyle.CalcSize(textContent);
                float tooltipHeight = tooltipCanvas.GetBounds().height;
                float sizeOfTextWithPadding = sizeOfText.x + (tooltipHeight * 0.5f);
                
                Rect rect = ClampToScreen(new Rect(screenMousePos.x + TOOLTIP_OFFSET, ScreenManager.Height - screenMousePos.y + TOOLTIP_OFFSET, sizeOfTextWithPadding, tooltipHeight));
                if (imageTooltipStyle != null)
                {
                    bool tempstate = GUI.enabled;
                    GUI.enabled = true;
                    GUI.Box(rect, string.Empty, imageTooltipStyle);
                    GUI.enabled = tempstate;
                }

                if (labelTooltipStyle != null)
                {
                    GUI.Label(rect, textContent, labelTooltipStyle);
                }
            }
            else
            {
                Rect rect = ClampToScreen(new Rect(screenMousePos.x + TOOLTIP_OFFSET, ScreenManager.Height - screenMousePos.y + TOOLTIP_OFFSET, 130, 25));
                GUI.Label(rect, text);
            }
        }

        /// <summary>
        /// Sets width and height to the given values where they are not defined by the layout attributes
        /// </summary>
        protected void ApplyDefaultSize(float width, float height)
        {
            if (!this.GetWidth().HasValue)
            {
                // Width gets a default only when left and right do not both fix it; SetWidth then
                // drops whichever attributes conflict.
                if (!this.GetLeft().HasValue || !this.GetRight().HasValue)
                {
                    this.SetWidth(width);
                }
            }

            if (!this.GetHeight().HasValue)
            {
                if (!this.GetTop().HasValue || !this.GetBottom().HasValue)
                {
                    this.SetHeight(height);
                }
            }
        }
        
        /// <summary>
        /// Sets the height of the view
        /// </summary>
        /// <param name="height">
        /// The height to set
        /// </param>
        /// <param name="invokeRelayout">
        /// Should control be relayouted
        /// </param>
        public virtual void SetHeightValue(float height, bool invokeRelayout = false)
        {
            if (Bounds.height != height)
            {
                Bounds.height = height;
                LayoutDirty = true;
                if (invokeRelayout)
                {
                    // ArrangeAt keeps this control's Bounds and only lays the children out again
                    // inside them.
                    this.ArrangeAt(RootNode.ScreenWidthScaled, ScreenManager.Height, false);
                }
            }
        }

        /// <summary>
        /// Sets the parent control
        /// </summary>
        public virtual void AttachTo(Control parent)
        {
            this.SetParent(parent);
            // Needs the parent to be set first, because the tooltip key is built from the root's
            // id.
            this.RefreshTooltip();

            if (this.GetParent() is GridItem)
            {
                // Goes through the setters, so depending on width and height, bottom,
                // verticalCenter, right or horizontalCenter may be dropped.
                float? zero = 0f;
                this.SetTop(zero);
                this.SetLeft(zero);
            }
        }
        
        /// <summary>
        /// Sets the view by the specified rectangle
        /// </summary>
        /// <param name="rect">
        /// The new view
        /// </param>
        public virtual void SetBounds(Rect rect)
        {
            if (Bounds != rect)
            {
                Bounds = rect;
                LayoutDirty = true;
                // The rect is used as given; only alignment and the children's layout are redone.
                this.ArrangeAt(RootNode.ScreenWidthScaled, ScreenManager.Height, false);
            }
        }
        
        /// <summary>
        /// Sets the rotation of the control
        /// </summary>
        /// <param name="value">
        /// The new rotation value in degrees
        /// </param>
        /// <param name="aroundCenter">
        /// Indicates if the control rotates around its center
        /// </param>
        public void SetRotationDegrees(float value, bool aroundCenter = false)
        {
            // The normalized angle is compared, so 370 and 10 count as the same rotation.
            float newRotation = (value + 3600f) % 360f;
            this.rotateAroundCenter = aroundCenter;
            if (this.GetRotation() != newRotation)
            {
                this.SetRotation(newRotation);
                this.InvalidateTransform();
            }
        }
        
        /// <summary>
        /// Sets the width of the view
        /// </summary>
        /// <param name="width">
        /// The width to set
        /// </param>
        public virtual void SetWidthValue(float width)
        { 
            if (Bounds.width != width)
            {
                Bounds.width = width;
                LayoutDirty = true;
                this.ArrangeAt(RootNode.ScreenWidthScaled, ScreenManager.Height, false);
            }
        }

        /// <summary>
        /// Sets the X position of the control
        /// </summary>
        /// <param name="newPositionX">
        /// Position of the control on X axis
        /// </param>
        public virtual void SetX(float newPositionX)
        {
            this.OffsetX(newPositionX - this.Bounds.x);
        }
        
        /// <summary>
        /// Sets the Y position of the control
        /// </summary>
        /// <param name="newPositionY">
        /// Position of the control on Y axis
        /// </param>
        public virtual void SetY(float newPositionY)
        {
            this.OffsetY(newPositionY - this.Bounds.y);
        }

        /// <summary>
        /// Reloads the tooltip of this control
        /// </summary>
        public void RefreshTooltip()
        {
            this.UpdateTooltipText(false);
        }

        /// <summary>
        /// Initializes the tooltip from translations
        /// </summary>
        /// <param name="showTooltip">
        /// Should tooltip be shown or not
        /// </param>
        public virtual void UpdateTooltipText(bool showTooltip)
        {
            // Looks up the translation under the qualified id plus ".TT"; a missing entry gives an
            // empty tooltip.
            this.SetTooltip(StringTable.TranslateWithFallback(this.GetQualifiedId() + ".TT", string.Empty));
        }

        /// <summary>
        /// Reloads the tooltips of all controls below the given node
        /// </summary>
        /// <param name="controlNode">
        /// The node to start from
        /// </param>
        public static void ReloadTooltips(ControlNode controlNode)
        {
            // Walks the whole node tree; only State nodes carry a root control.
            State state = controlNode as State;
            if (state != null)
            {
                Control control = state.RootControl as Control;
                if (control != null)
                {
                    control.RefreshTooltipTree();
                }
            }

            foreach (ControlNode child in controlNode.ChildList)
            {
                ReloadTooltips(child);
            }
        }

        /// <summary>
        /// Reloads the tooltips of this control and its children
        /// </summary>
        public void RefreshTooltipTree()
        {
            this.UpdateTooltipText(true);
            foreach (Control child in this.GetChildren())
            {
                child.RefreshTooltipTree();
            }
        }

        /// <summary>Takes the texts of this control and its children from the string table again</summary>
        public void UpdateLanguage() { this.RefreshTooltipTree(); }

        /// <summary>Lays this control and its children out again</summary>
        public void ApplyRecursive() { this.RefreshLayout(); }

        /// <summary>
        /// Collects the navigable controls once per frame and marks the overlapping ones
        /// </summary>
        private void UpdateOverlaps()
        {
            // Draw runs for every control, and more than once per frame. The shared frame counter
            // makes the collection and overlap pass run once per frame, for whichever control
            // draws first.
            if (Time.frameCount == currentFrame)
            {
                return;
            }

            currentFrame = Time.frameCount;
            allControls.Clear();
            this.FindControlsForCollisionCheck((ControlNode)ControlNode.GetRoot());

            // Each control is compared only with those after it in collection order, and only the
            // earlier control of an overlapping pair is marked, so the later one stays selectable.
            // CheckOverlap is read only on the other control, so a control with CheckOverlap false
            // can still be marked itself.
            for (int i = 0; i < allControls.Count; i++)
            {
                Control control = allControls[i];
                control.IsOccluded = false;
                if (control.Visible && control.IsEnabledInTree() && !control.GetState().IsDisabledByModalState)
                {
                    for (int j = i + 1; j < allControls.Count; j++)
                    {
                        Control other = allControls[j];
                        if (!other.Visible || !other.CheckOverlap)
                        {
                            continue;
                        }

                        if (control.OverlapsWith(other) && !other.GetState().IsDisabledByModalState)
                        {
                            control.IsOccluded = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the transformation matrix of this control and its children for recalculation
        /// </summary>
        private void InvalidateTransform()
        {
            // Children build their matrices on their parent's, so they are invalidated together.
            this.transformMatrix = null;
            foreach (Control child in this.Children)
            {
                child.InvalidateTransform();
            }
        }

        /// <summary>
        /// Pre-order, and the control itself is included.
        /// </summary>
        private static void GetAllControlsByType<TType>(Control control, LinkedList<TType> list) where TType : Control
        {
            if (control is TType)
            {
                list.AddLast(control as TType);
            }

            for (int i = 0; i < control.GetChildren().Count; i++)
            {
                GetAllControlsByType<TType>(control.GetChildren()[i], list);
            }
        }
        
        /// <summary>
        /// Gets the control with specified id
        /// </summary>
        /// <typeparam name="TType">
        /// The type of the control to find
        /// </typeparam>
        /// <param name="hashId">
        /// The hash of the control id
        /// </param>
        /// <returns>
        /// The control
        /// </returns>
        private TType GetControlById<TType>(int hashId) where TType : Control
        {
            // Depth-first pre-order: the first control whose type fits and whose id hash matches
            // is returned.
            TType result = this as TType;
            if (result != null && this.hashId == hashId)
            {
                return result;
            }

            for (int i = 0; i < this.GetChildren().Count; i++)
            {
                result = this.GetChildren()[i].GetControlById<TType>(hashId);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        private Control FindControlReverse(int hashId)
        {
            // Returns the nearest ancestor whose id hash matches. The root's parent is null, so
            // null comes back when no ancestor matches.
            return (this.GetParent() == null || this.GetParent().hashId == hashId) ? this.GetParent() : this.GetParent().FindControlReverse(hashId);
        }
        
        /// <summary>
        /// Focuses the control when the mouse moves over it
        /// </summary>
        private void UpdateHover()
        {
            if (!GuiHelper.IsGuiNavigationAvailable())
            {
                return;
            }

            // OnGUI can draw several times per frame. Comparing with LastDrawFrame limits hover
            // handling to the first pass of a frame. Focus follows the pointer only after it has
            // moved, so focus set by keys is kept while the mouse rests.
            if (this.IsFocusable() && Time.frameCount != this.LastDrawFrame)
            {
                Vector3 currentMousePosition = RootNode.MousePosition;
                bool hadMouseMoved = currentMousePosition.x != lastMousePosition.x || currentMousePosition.y != lastMousePosition.y || currentMousePosition.z != lastMousePosition.z;
                lastMousePosition = new Vector3(currentMousePosition.x, currentMousePosition.y, currentMousePosition.z);
                if (hadMouseMoved)
                {
                    this.SetFocused(this.IsMouseOver());
                }
            }
        }
        
        private void AddChildControlsForCollisionCheck(Control controlNode)
        {
            foreach (Control child in controlNode.GetChildren())
            {
                if (!child.Visible)
                {
                    continue;
                }

                // Only interactive types are collected, but their children are still searched.
                // Hidden subtrees are skipped entirely, and State root controls are never added.
                if (child.IsInteractiveType())
                {
                    allControls.Add(child);
                }

                this.AddChildControlsForCollisionCheck(child);
            }
        }
        
        /// <summary>
        /// Locates and adds controls
        /// </summary>
        /// <param name="current">
        /// Current node
        /// </param>
        private void FindControlsForCollisionCheck(ControlNode current)
        {
            foreach (ControlNode child in current.ChildList)
            {
                State item = child as State;
                if (item != null)
                {
                    Control rootControl = (Control)item.RootControl;
                    if (rootControl != null)
                    {
                        this.AddChildControlsForCollisionCheck(rootControl);
                    }
                }

                this.FindControlsForCollisionCheck(child);
            }
        }

        /// <summary>
        /// Calculates the absolute transformation matrix of the control
        /// </summary>
        private void UpdateTransform()
        {
            if (this.GetRotation() == 0f)
            {
                this.transformMatrix = Matrix4x4.identity;
            }
            else
            {
                Vector3 rotationOrigin = this.rotateAroundCenter ? new Vector3(this.Bounds.x + (this.Bounds.width / 2), this.Bounds.y + (this.Bounds.height / 2), 0f) : new Vector3(this.Bounds.x, this.Bounds.y, 0f);
                // Read right to left: move the rotation origin to zero, rotate about the z axis,
                // and move it back.
                this.transformMatrix =
                    Matrix4x4.TRS(rotationOrigin, Quaternion.identity, Vector3.one) *
                    Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(this.GetRotation(), Vector3.forward), Vector3.one) *
                    Matrix4x4.TRS(-rotationOrigin, Quaternion.identity, Vector3.one);
            }

            if (this.GetParent() != null)
            {
                // Nullable matrices multiply as lifted operators. If the parent has no matrix yet,
                // the result is null and Draw leaves GUI.matrix as it is. Parents are drawn and
                // arranged before their children, so the parent's matrix is normally ready.
                this.transformMatrix = this.GetParent().transformMatrix * this.transformMatrix;
            }
            else
            {
                // Only x is scaled by PixelScaling and y stays 1. GetMousePosition divides only x
                // by PixelScaling, which maps the pointer back into the same space.
                Vector2 scale = new Vector2(RootNode.PixelScaling, 1f);
                Matrix4x4 normalizationMatrix = Matrix4x4.identity;
                normalizationMatrix.SetTRS(new Vector3(0f, 0f, 0f), Quaternion.identity, new Vector3(scale.x, scale.y, 1));
                this.transformMatrix = normalizationMatrix * this.transformMatrix;
            }
        }
    }
}
