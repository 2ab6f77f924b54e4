// Stand-in for the Unity engine (UnityEngine.dll): immediate-mode GUI. Nothing is rendered: each
// draw call of the Repaint pass is recorded (kind, rect, text) so that a screen reads as text, and
// the input events that EngineLoop feeds in reach OnGUI as Event.current.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Records Labels and Buttons drawn in Repaint events for Dump to list; Button returns true on
    /// a MouseUp inside its rect after a MouseDown inside it.
    /// </summary>
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }

    public sealed partial class Event
    {
        public static Event current { get; internal set; }

        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }

        public void Use() { type = EventType.Used; }
    }

    /// <summary>One recorded GUI draw call.</summary>
    public sealed partial class GuiDraw
    {
        public string Kind;
        public Rect Position;
        public string Text;

        public override string ToString()
        {
            return string.Format("{0} {1} \"{2}\"", Kind, Position, Text);
        }
    }

    public static partial class GUI
    {
        internal static readonly List<GuiDraw> draws = new List<GuiDraw>();
        internal static Vector2 pressedAt = new Vector2(-1f, -1f);

        internal static void Record(string kind, Rect position, string text)
        {
            if (Event.current != null && Event.current.type == EventType.Repaint)
                draws.Add(new GuiDraw { Kind = kind, Position = position, Text = text });
        }

        internal static string Dump()
        {
            var sb = new StringBuilder();
            foreach (GuiDraw d in draws) sb.AppendLine(d.ToString());
            return sb.ToString();
        }

        public static void Label(Rect position, string text) { Record("Label", position, text); }

        public static bool Button(Rect position, string text)
        {
            Record("Button", position, text);
            Event e = Event.current;
            if (e == null) return false;
            // Unity tracks the pressed button by its control id, but this stub keeps only the
            // press position.
            if (e.type == EventType.MouseDown && position.Contains(e.mousePosition))
            {
                pressedAt = e.mousePosition;
                e.Use();
            }
            else if (e.type == EventType.MouseUp && position.Contains(e.mousePosition) && position.Contains(pressedAt))
            {
                pressedAt = new Vector2(-1f, -1f);
                e.Use();
                return true;
            }
            return false;
        }
    }
}
