// Stand-in for the Unity engine (UnityEngine.dll): the immediate-mode GUI's styles, skin, content,
// fonts, text editor and controls (GUI.Box, Button, Toggle, TextField, sliders, scroll views,
// textures), GUIUtility's keyboard focus, the GUI matrix, Matrix4x4, touches and the scroll wheel.
// Nothing is rendered: each draw call is recorded through GUI.Record (kind, rect on the screen,
// text, texture name); the controls answer the input events that EngineLoop feeds in.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's GUI types, matrix math and pointer input. Controls map their rects to the
    /// screen through the GUI matrix and the stack of scroll offsets. They keep focus and slider
    /// drags in static fields, which ResetAll clears together with GUIUtility's state.
    /// </summary>
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FocusType { Keyboard = 1, Passive = 2 }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>A font: its name; the stand-in measures text with fixed advance per character.</summary>
    public partial class Font : Object
    {
    }

    public partial class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }

        internal RectOffset Copy() { return new RectOffset(left, right, top, bottom); }
    }

    public partial class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;

        internal GUIStyleState Copy() { return new GUIStyleState { background = background, textColor = textColor }; }
    }

    public partial class GUIContent
    {
        public string text { get; set; }
        public string tooltip { get; set; }
        public Texture image { get; set; }

        public GUIContent() : this(string.Empty) { }
        public GUIContent(string text) : this(text, string.Empty) { }
        public GUIContent(string text, string tooltip) { this.text = text ?? string.Empty; this.tooltip = tooltip ?? string.Empty; }
        public GUIContent(Texture image) : this(string.Empty) { this.image = image; }
    }

    public partial class GUIStyle
    {
        public string name { get; set; } = string.Empty;
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public Vector2 contentOffset { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
            focused = other.focused.Copy();
            onNormal = other.onNormal.Copy();
            onHover = other.onHover.Copy();
            onActive = other.onActive.Copy();
            onFocused = other.onFocused.Copy();
            border = other.border.Copy();
            padding = other.padding.Copy();
            margin = other.margin.Copy();
            overflow = other.overflow.Copy();
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            contentOffset = other.contentOffset;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth;
            stretchHeight = other.stretchHeight;
        }

        public static GUIStyle none { get { return new GUIStyle { name = "none" }; } }

        /// <summary>The stand-in's font metrics: a character advances half the font size, a line is 1.2 font sizes high.</summary>
        private float CharWidth { get { return (fontSize > 0 ? fontSize : 12) * 0.5f; } }

        public float lineHeight { get { return (fontSize > 0 ? fontSize : 12) * 1.2f; } }

        public Vector2 CalcSize(GUIContent content)
        {
            string text = content == null || content.text == null ? string.Empty : content.text;
            float width = text.Length * CharWidth + padding.horizontal;
            float height = lineHeight + padding.vertical;
            if (content != null && content.image != null)
            {
                width += content.image.width;
                height = Mathf.Max(height, content.image.height + padding.vertical);
            }
            return new Vector2(fixedWidth > 0f ? fixedWidth : width, fixedHeight > 0f ? fixedHeight : height);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            string text = content == null || content.text == null ? string.Empty : content.text;
            int lines = 0;
            foreach (string line in text.Split('\n'))
            {
                if (!wordWrap) { lines++; continue; }
                // Unity wraps at word boundaries with real glyph widths, but this stub wraps by
                // character count. With width 60, no padding and fontSize 0, a line holds 10
                // characters, so a 25-character line takes 3 lines, 43.2 high.
                float inner = Mathf.Max(width - padding.horizontal, CharWidth);
                int perLine = Mathf.Max(1, (int)(inner / CharWidth));
                lines += Mathf.Max(1, (line.Length + perLine - 1) / perLine);
            }
            return fixedHeight > 0f ? fixedHeight : lines * lineHeight + padding.vertical;
        }

        public override string ToString() { return name; }
    }

    public sealed partial class GUISettings
    {
        public Color cursorColor { get; set; } = Color.white;
        public Color selectionColor { get; set; } = new Color(0.24f, 0.49f, 0.91f);
    }

    /// <summary>A skin: the standard styles and custom styles found by name.</summary>
    public partial class GUISkin : Object
    {
        private readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

        public GUISkin()
        {
            foreach (string style in new[] { "label", "button", "box", "textfield", "textarea", "toggle", "window",
				"horizontalslider", "horizontalsliderthumb", "verticalslider", "verticalsliderthumb",
				"horizontalscrollbar", "horizontalscrollbarthumb", "verticalscrollbar", "verticalscrollbarthumb", "scrollview" })
            {
                styles[style] = new GUIStyle { name = style };
            }
        }

        public Font font { get; set; }
        public GUISettings settings { get; } = new GUISettings();
        public GUIStyle label { get { return styles["label"]; } set { styles["label"] = value; } }
        public GUIStyle button { get { return styles["button"]; } set { styles["button"] = value; } }
        public GUIStyle box { get { return styles["box"]; } set { styles["box"] = value; } }
        public GUIStyle textField { get { return styles["textfield"]; } set { styles["textfield"] = value; } }
        public GUIStyle toggle { get { return styles["toggle"]; } set { styles["toggle"] = value; } }
        public GUIStyle horizontalSlider { get { return styles["horizontalslider"]; } set { styles["horizontalslider"] = value; } }
        public GUIStyle horizontalSliderThumb { get { return styles["horizontalsliderthumb"]; } set { styles["horizontalsliderthumb"] = value; } }
        public GUIStyle horizontalScrollbarThumb { get { return styles["horizontalscrollbarthumb"]; } set { styles["horizontalscrollbarthumb"] = value; } }
        public GUIStyle verticalScrollbarThumb { get { return styles["verticalscrollbarthumb"]; } set { styles["verticalscrollbarthumb"] = value; } }

        /// <summary>The custom styles of the skin (found by name after the standard ones).</summary>
        public GUIStyle[] customStyles
        {
            // Unity's customStyles holds only the skin's custom styles, but this stub returns
            // every style, the standard ones included. Its setter adds to the styles by name
            // rather than replacing the custom set.
            get { return new List<GUIStyle>(styles.Values).ToArray(); }
            set { foreach (GUIStyle s in value) styles[s.name] = s; }
        }

        /// <summary>The style of the given name; null when the skin has none.</summary>
        public GUIStyle FindStyle(string styleName)
        {
            GUIStyle style;
            return styleName != null && styles.TryGetValue(styleName, out style) ? style : null;
        }
    }

    /// <summary>The editor state of a text field with the keyboard focus: cursor and selection.</summary>
    public partial class TextEditor
    {
        public string text { get; set; } = string.Empty;
        public int pos { get; set; }
        public int selectPos { get; set; }

        public void SelectNone() { selectPos = pos; }
        public void OnLostFocus() { pos = selectPos = 0; }
    }

    public partial struct Vector4
    {
        public static implicit operator Vector4(Vector2 v) { return new Vector4(v.x, v.y, 0f, 0f); }
        public static implicit operator Vector2(Vector4 v) { return new Vector2(v.x, v.y); }
    }

    /// <summary>A 4x4 matrix (row major fields mRC as Unity's), computed for real.</summary>
    public partial struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

        public float this[int row, int column]
        {
            get
            {
                switch (row * 4 + column)
                {
                    case 0: return m00; case 1: return m01; case 2: return m02; case 3: return m03;
                    case 4: return m10; case 5: return m11; case 6: return m12; case 7: return m13;
                    case 8: return m20; case 9: return m21; case 10: return m22; case 11: return m23;
                    case 12: return m30; case 13: return m31; case 14: return m32; default: return m33;
                }
            }
            set
            {
                switch (row * 4 + column)
                {
                    case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m03 = value; break;
                    case 4: m10 = value; break; case 5: m11 = value; break; case 6: m12 = value; break; case 7: m13 = value; break;
                    case 8: m20 = value; break; case 9: m21 = value; break; case 10: m22 = value; break; case 11: m23 = value; break;
                    case 12: m30 = value; break; case 13: m31 = value; break; case 14: m32 = value; break; default: m33 = value; break;
                }
            }
        }

        public static Matrix4x4 identity
        {
            get { return new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f }; }
        }

        public bool isIdentity { get { return this == identity; } }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    float sum = 0f;
                    for (int k = 0; k < 4; k++) sum += a[i, k] * b[k, j];
                    r[i, j] = sum;
                }
            return r;
        }

        public static Vector4 operator *(Matrix4x4 m, Vector4 v)
        {
            return new Vector4(
                m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
                m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
                m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
                m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
        }

        public static bool operator ==(Matrix4x4 a, Matrix4x4 b)
        {
            for (int i = 0; i < 16; i++) if (a[i / 4, i % 4] != b[i / 4, i % 4]) return false;
            return true;
        }

        public static bool operator !=(Matrix4x4 a, Matrix4x4 b) { return !(a == b); }
        public override bool Equals(object other) { return other is Matrix4x4 && this == (Matrix4x4)other; }
        public override int GetHashCode() { return m00.GetHashCode() ^ m11.GetHashCode() ^ m03.GetHashCode() ^ m13.GetHashCode(); }

        public Vector3 MultiplyPoint(Vector3 p)
        {
            float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
            return new Vector3(
                (m00 * p.x + m01 * p.y + m02 * p.z + m03) / w,
                (m10 * p.x + m11 * p.y + m12 * p.z + m13) / w,
                (m20 * p.x + m21 * p.y + m22 * p.z + m23) / w);
        }

        /// <summary>Translation, rotation and scale in one matrix (T * R * S).</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
            float xx = q.x * x, yy = q.y * y, zz = q.z * z, xy = q.x * y, xz = q.x * z, yz = q.y * z;
            float wx = q.w * x, wy = q.w * y, wz = q.w * z;
            var m = new Matrix4x4();
            m.m00 = (1f - (yy + zz)) * s.x; m.m01 = (xy - wz) * s.y; m.m02 = (xz + wy) * s.z; m.m03 = pos.x;
            m.m10 = (xy + wz) * s.x; m.m11 = (1f - (xx + zz)) * s.y; m.m12 = (yz - wx) * s.z; m.m13 = pos.y;
            m.m20 = (xz - wy) * s.x; m.m21 = (yz + wx) * s.y; m.m22 = (1f - (xx + yy)) * s.z; m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        /// <summary>The inverse by Gauss-Jordan elimination (a singular matrix gives the zero matrix, as Unity's).</summary>
        public static Matrix4x4 Inverse(Matrix4x4 m)
        {
            var a = new float[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++) a[i, j] = m[i, j];
                a[i, 4 + i] = 1f;
            }
            for (int c = 0; c < 4; c++)
            {
                int pivot = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[pivot, c])) pivot = r;
                if (Math.Abs(a[pivot, c]) < 1e-12f) return new Matrix4x4();
                for (int j = 0; j < 8; j++) { float t = a[c, j]; a[c, j] = a[pivot, j]; a[pivot, j] = t; }
                float d = a[c, c];
                for (int j = 0; j < 8; j++) a[c, j] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c || a[r, c] == 0f) continue;
                    float f = a[r, c];
                    for (int j = 0; j < 8; j++) a[r, j] -= f * a[c, j];
                }
            }
            var inv = new Matrix4x4();
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) inv[i, j] = a[i, 4 + j];
            return inv;
        }
    }

    public static partial class GUIUtility
    {
        private static int nextControlId = 1;
        private static readonly Dictionary<int, object> stateObjects = new Dictionary<int, object>();

        /// <summary>The id of the control that has the keyboard focus (0: none).</summary>
        public static int keyboardControl { get; set; }

        /// <summary>
        /// The focus type is ignored and the counter never restarts, so one control gets a new id
        /// on every pass. Unity hands a control the same id across the passes of a frame. As a
        /// result, GetStateObject keyed by these ids makes a fresh object each pass.
        /// </summary>
        public static int GetControlID(FocusType focus) { return nextControlId++; }

        /// <summary>The state object of the given type kept for a control id (made on first use).</summary>
        public static object GetStateObject(Type type, int controlID)
        {
            object o;
            if (!stateObjects.TryGetValue(controlID, out o) || o.GetType() != type)
            {
                o = Activator.CreateInstance(type);
                stateObjects[controlID] = o;
            }
            return o;
        }

        internal static void Reset()
        {
            keyboardControl = 0;
            stateObjects.Clear();
        }
    }
}

namespace UnityEngine
{
    public sealed partial class GuiDraw
    {
        /// <summary>The name of the texture drawn (a style's background or an image), empty if none.</summary>
        public string Texture = string.Empty;
    }

    public static partial class GUI
    {
        private static string nextControlName;
        private static string focusedControlName;
        private static int draggingSlider;
        private static readonly Stack<Vector2> scrollOffsets = new Stack<Vector2>();

        public static bool enabled { get; set; } = true;
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get; set; } = new GUISkin();
        /// <summary>The tooltip of the control under the mouse in this pass.</summary>
        public static string tooltip { get; set; } = string.Empty;

        internal static void ResetAll()
        {
            nextControlName = null;
            focusedControlName = null;
            draggingSlider = 0;
            scrollOffsets.Clear();
            enabled = true;
            color = Color.white;
            matrix = Matrix4x4.identity;
            skin = new GUISkin();
            tooltip = string.Empty;
            GUIUtility.Reset();
        }

        /// <summary>A rect given in GUI coordinates (matrix, scroll views) as it lies on the screen.</summary>
        private static Rect OnScreen(Rect r)
        {
            Vector2 offset = scrollOffsets.Count > 0 ? scrollOffsets.Peek() : Vector2.zero;
            Vector3 a = matrix.MultiplyPoint(new Vector3(r.x + offset.x, r.y + offset.y, 0f));
            Vector3 b = matrix.MultiplyPoint(new Vector3(r.x + offset.x + r.width, r.y + offset.y + r.height, 0f));
            return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
        }

        private static void Draw(string kind, Rect position, string text, GUIStyle style, Texture texture)
        {
            if (texture == null && style != null) texture = style.normal.background;
            Record(kind, OnScreen(position), text ?? string.Empty);
            if (draws.Count > 0 && Event.current != null && Event.current.type == EventType.Repaint && texture != null)
                draws[draws.Count - 1].Texture = texture.name ?? string.Empty;
        }

        private static bool Hit(Rect position)
        {
            Event e = Event.current;
            return e != null && OnScreen(position).Contains(e.mousePosition);
        }

        /// <summary>Takes the name set by SetNextControlName for the control drawn now.</summary>
        private static string TakeName()
        {
            string name = nextControlName;
            nextControlName = null;
            return name;
        }

        private static void NoteTooltip(Rect position, GUIContent content)
        {
            if (content != null && !string.IsNullOrEmpty(content.tooltip) && Event.current != null && OnScreen(position).Contains(Event.current.mousePosition))
                tooltip = content.tooltip;
        }

        public static void Label(Rect position, string text, GUIStyle style) { TakeName(); Draw("Label", position, text, style, null); }
        public static void Label(Rect position, GUIContent content) { Label(position, content, skin.label); }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            TakeName();
            NoteTooltip(position, content);
            Draw("Label", position, content.text, style, content.image);
        }

        public static void Box(Rect position, string text, GUIStyle style) { TakeName(); Draw("Box", position, text, style, null); }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            TakeName();
            NoteTooltip(position, content);
            Draw("Button", position, content.text, style, content.image);
            return Clicked(position);
        }

        /// <summary>True on the mouse-up that ends a press inside the rect (an enabled control only).</summary>
        private static bool Clicked(Rect position)
        {
            Event e = Event.current;
            if (e == null || !enabled) return false;
            if (e.type == EventType.MouseDown && Hit(position))
            {
                pressedAt = e.mousePosition;
                e.Use();
            }
            else if (e.type == EventType.MouseUp && Hit(position) && OnScreen(position).Contains(pressedAt))
            {
                pressedAt = new Vector2(-1f, -1f);
                e.Use();
                return true;
            }
            return false;
        }

        /// <summary>True in every pass while the mouse is held down inside the rect.</summary>
        public static bool RepeatButton(Rect position, GUIContent content, GUIStyle style)
        {
            TakeName();
            NoteTooltip(position, content);
            Draw("RepeatButton", position, content.text, style, content.image);
            return enabled && Input.GetMouseButton(0) && Event.current != null && OnScreen(position).Contains(GuiMouse());
        }

        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
        {
            TakeName();
            NoteTooltip(position, content);
            Draw(value ? "Toggle[x]" : "Toggle[ ]", position, content.text, style, value ? style.onNormal.background : null);
            return Clicked(position) ? !value : value;
        }

        public static string TextField(Rect position, string text, GUIStyle style) { return Field("TextField", position, text, null, style); }

        public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style)
        {
            return Field("PasswordField", position, password, maskChar, style);
        }

        /// <summary>A text field: a click focuses it; while it has the focus it takes typed characters and Backspace.</summary>
        private static string Field(string kind, Rect position, string text, char? mask, GUIStyle style)
        {
            // Unity's text field moves a cursor, selects, deletes forward and pastes. This stub
            // only appends printable characters at the end and removes the last one on Backspace,
            // whatever TextEditor's pos says.
            string name = TakeName() ?? (kind + position);
            int id = name.GetHashCode();
            text = text ?? string.Empty;
            Draw(kind, position, mask.HasValue ? new string(mask.Value, text.Length) : text, style, null);
            Event e = Event.current;
            if (e == null || !enabled) return text;
            if (e.type == EventType.MouseDown)
            {
                if (Hit(position))
                {
                    FocusControl(name);
                    e.Use();
                }
                else if (focusedControlName == name)
                {
                    FocusControl(null);
                }
            }
            if (focusedControlName == name)
            {
                GUIUtility.keyboardControl = id;
                if (e.type == EventType.KeyDown)
                {
                    if (e.keyCode == KeyCode.Backspace && text.Length > 0)
                    {
                        text = text.Substring(0, text.Length - 1);
                        e.Use();
                    }
                    else if (e.character != '\0' && !char.IsControl(e.character))
                    {
                        text += e.character;
                        e.Use();
                    }
                }
                var editor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), id);
                editor.text = text;
            }
            return text;
        }

        /// <summary>A horizontal slider: pressing or dragging on it sets the value from the mouse's x.</summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            TakeName();
            Rect screen = OnScreen(position);
            Draw("HorizontalSlider", position, value.ToString("0.##"), slider, null);
            Event e = Event.current;
            if (e == null || !enabled) return value;
            // The thumb style is ignored. The value comes from the mouse's share of the whole
            // track width: on a track at x 100, 200 wide, from 0 to 10, a mouse at x 150 gives
            // 2.5.
            int id = position.ToString().GetHashCode();
            if (e.type == EventType.MouseDown && screen.Contains(e.mousePosition)) draggingSlider = id;
            if (draggingSlider != id) return value;
            if (e.type == EventType.MouseDown || e.type == EventType.MouseDrag || e.type == EventType.MouseUp)
            {
                float t = screen.width > 0f ? Mathf.Clamp01((e.mousePosition.x - screen.x) / screen.width) : 0f;
                value = leftValue + (rightValue - leftValue) * t;
                if (e.type == EventType.MouseUp) draggingSlider = 0;
                e.Use();
            }
            return value;
        }

        /// <summary>Starts a scroll view: what is drawn until EndScrollView is moved by -scrollPosition; the wheel scrolls it.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            TakeName();
            Draw("ScrollView", position, string.Empty, null, null);
            Event e = Event.current;
            if (e != null && e.type == EventType.ScrollWheel && Hit(position))
            {
                // Unity draws scrollbars and clips the content to the view. This stub draws
                // neither and ignores both scrollbar styles. The wheel moves only y, by 20 pixels
                // a line, kept within 0 and the view's height minus the rect's: 3 lines from 0
                // gives 60.
                float maxY = Mathf.Max(0f, viewRect.height - position.height);
                scrollPosition = new Vector2(scrollPosition.x, Mathf.Clamp(scrollPosition.y + e.delta.y * 20f, 0f, maxY));
                e.Use();
            }
            Vector2 outer = scrollOffsets.Count > 0 ? scrollOffsets.Peek() : Vector2.zero;
            scrollOffsets.Push(new Vector2(outer.x + position.x - viewRect.x - scrollPosition.x, outer.y + position.y - viewRect.y - scrollPosition.y));
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            if (scrollOffsets.Count > 0) scrollOffsets.Pop();
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
            // The texture coordinates are ignored; only the image's name is recorded, while Unity
            // draws just that part of the texture.
            TakeName();
            Draw("Texture", position, string.Empty, null, image);
        }

        public static void SetNextControlName(string name) { nextControlName = name; }

        public static void FocusControl(string name)
        {
            focusedControlName = name;
            GUIUtility.keyboardControl = name == null ? 0 : name.GetHashCode();
        }

        public static string GetNameOfFocusedControl() { return focusedControlName ?? string.Empty; }

        private static Vector2 GuiMouse() { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); }
    }

    public sealed partial class Event
    {
        /// <summary>The scroll wheel's movement of a ScrollWheel event (y: lines, down positive).</summary>
        public Vector2 delta { get; set; }

        /// <summary>The type of the event as the control of the given id sees it (the stand-in does not hand events to single controls).</summary>
        public EventType GetTypeForControl(int controlID) { return type; }
    }
}

namespace UnityEngine
{
    public partial struct Vector2
    {
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
    }

    public partial struct Rect
    {
        public Rect(Rect source) { x = source.x; y = source.y; width = source.width; height = source.height; }

        public static bool operator ==(Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
        public static bool operator !=(Rect a, Rect b) { return !(a == b); }
        public override bool Equals(object other) { return other is Rect && this == (Rect)other; }
        public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
    }

    public partial struct Color
    {
        public static Color operator *(Color c, float d) { return new Color(c.r * d, c.g * d, c.b * d, c.a * d); }
        public static Color operator /(Color c, float d) { return new Color(c.r / d, c.g / d, c.b / d, c.a / d); }
        public static Color operator +(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }
        public static Color operator -(Color a, Color b) { return new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a); }
    }

    public partial struct Matrix4x4
    {
        public void SetTRS(Vector3 pos, Quaternion q, Vector3 s) { this = TRS(pos, q, s); }
    }

    public partial class AudioClip : Object { }

    /// <summary>An audio source keeps its clip and counts its plays; it plays nothing.</summary>
    public partial class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) { PlayCount++; }
    }

    public partial class Camera
    {
        public bool orthographic { get; set; }
    }


    public static partial class Input
    {
        internal static float scrollWheel;
        internal static readonly List<Touch> touchList = new List<Touch>();

        /// <summary>Only "Mouse ScrollWheel" is an axis here (the wheel's movement of this frame, up positive).</summary>
        public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? scrollWheel : 0f; }

        /// <summary>The touches of this frame (the mouse acts as one finger on a touch platform).</summary>
        public static Touch[] touches { get { return touchList.ToArray(); } }
        public static int touchCount { get { return touchList.Count; } }
    }
}

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        /// <summary>Moves the held mouse to the point (GUI pixels from the top left): a drag.</summary>
        public static void MouseDrag(float x, float y) { pending.Add(new Event { type = EventType.MouseDrag, mousePosition = new Vector2(x, y) }); }

        /// <summary>Turns the scroll wheel at the mouse's position by the given lines (positive: down, as Unity's event delta).</summary>
        public static void Wheel(float lines)
        {
            Vector3 m = Input.mousePosition;
            pending.Add(new Event { type = EventType.ScrollWheel, mousePosition = new Vector2(m.x, Screen.height - m.y), delta = new Vector2(0f, lines) });
        }

        /// <summary>The pointer part of a frame's input: drags move the mouse, the wheel sets its axis, and on a
        /// touch platform the mouse acts as one finger (Began on down, Moved on drag, Ended on up).</summary>
        private static void ApplyPointer(List<Event> events)
        {
            Input.scrollWheel = 0f;
            bool touchScreen = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
            var touches = new List<Touch>();
            foreach (Touch t in Input.touchList)
                if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled) touches.Add(new Touch { fingerId = t.fingerId, position = t.position, phase = TouchPhase.Stationary });
            foreach (Event e in events)
            {
                var at = new Vector2(e.mousePosition.x, Screen.height - e.mousePosition.y);
                switch (e.type)
                {
                    case EventType.MouseDrag:
                        Input.mousePosition = new Vector3(at.x, at.y, 0f);
                        break;
                    case EventType.ScrollWheel:
                        Input.scrollWheel -= e.delta.y * 0.1f;
                        break;
                }
                if (!touchScreen) continue;
                if (e.type == EventType.MouseDown) { touches.Clear(); touches.Add(new Touch { fingerId = 0, position = at, phase = TouchPhase.Began }); }
                else if (e.type == EventType.MouseDrag || e.type == EventType.MouseUp)
                {
                    touches.Clear();
                    touches.Add(new Touch { fingerId = 0, position = at, phase = e.type == EventType.MouseUp ? TouchPhase.Ended : TouchPhase.Moved });
                }
            }
            Input.touchList.Clear();
            Input.touchList.AddRange(touches);
        }
    }
}
