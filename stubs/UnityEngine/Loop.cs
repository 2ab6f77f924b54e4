// Stand-in for the Unity engine's player loop: what Unity does between frames. The Player start
// and the tests drive it: Feed queues input for the next frame, RunFrame runs one frame with a
// fixed time step and calls the behaviours' messages in Unity's order.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        public const float TimeStep = 0.02f;

        internal static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>Whether realtimeSinceStartup follows the wall clock (the Player's --realtime, for a peer that talks to
        /// the running game). Otherwise it is the frames' own time, so the same input gives the same frames on any machine.</summary>
        public static bool Realtime { get; set; }
        internal static float FrameClock;

        /// <summary>What the host waits for after each frame when the frames don't take real time (the Player: the answers
        /// to the game's network requests in flight), so that they arrive in the same frame on any machine.</summary>
        public static Action BetweenFrames;
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> toDestroy = new List<Object>();
        private static readonly List<Event> pending = new List<Event>();
        private static readonly List<string> pendingText = new List<string>();
        private static List<GuiDraw> lastGui = new List<GuiDraw>();

        /// <summary>Every log line that the game writes: its type and text.</summary>
        public static event Action<LogType, string> LogWritten;

        /// <summary>The draw calls of the last frame's Repaint pass.</summary>
        public static IList<GuiDraw> Gui { get { return lastGui; } }

        /// <summary>The last frame's GUI as text, one draw call a line.</summary>
        public static string GuiText { get; private set; } = "";

        internal static void WriteLog(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            if (LogWritten != null) LogWritten(type, text);
        }

        internal static void Register(MonoBehaviour b) { behaviours.Add(b); }
        internal static void Unregister(MonoBehaviour b) { behaviours.Remove(b); }
        internal static void DestroyLater(Object obj) { toDestroy.Add(obj); }

        /// <summary>Makes the first scene's root GameObject with the given behaviour (Awake and OnEnable run now).</summary>
        public static MonoBehaviour StartScene(Type behaviour)
        {
            var root = new GameObject(behaviour.Name);
            return (MonoBehaviour)root.AddComponent(behaviour);
        }

        /// <summary>Forgets every behaviour and all state, as a new run of the player would.</summary>
        public static void Reset()
        {
            behaviours.Clear();
            toDestroy.Clear();
            pending.Clear();
            pendingText.Clear();
            lastGui = new List<GuiDraw>();
            GuiText = "";
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            Clock.Restart(); // realtimeSinceStartup counts from the start of the run
            FrameClock = 0f;
            Realtime = false;
            Application.isQuitting = false;
            Input.held.Clear();
            Input.acceleration = Vector3.zero; // a new run starts with the device lying flat
            GUI.ResetAll();
            Application.isQuitting = false;
            ResetScene();
            ResetDevice();
        }

        public static void MouseDown(float x, float y) { pending.Add(new Event { type = EventType.MouseDown, mousePosition = new Vector2(x, y) }); }
        public static void MouseUp(float x, float y) { pending.Add(new Event { type = EventType.MouseUp, mousePosition = new Vector2(x, y) }); }
        public static void KeyDown(KeyCode key) { pending.Add(new Event { type = EventType.KeyDown, keyCode = key }); }
        public static void KeyUp(KeyCode key) { pending.Add(new Event { type = EventType.KeyUp, keyCode = key }); }

        public static void Type(string text)
        {
            pendingText.Add(text);
            foreach (char c in text) pending.Add(new Event { type = EventType.KeyDown, character = c });
        }

        /// <summary>Clicks the middle of the last frame's draw call whose text is the given one; false if none is drawn.</summary>
        public static bool Click(string text)
        {
            GuiDraw d = lastGui.LastOrDefault(g => g.Text == text);
            if (d == null) return false;
            float x = d.Position.x + d.Position.width / 2f, y = d.Position.y + d.Position.height / 2f;
            MouseDown(x, y);
            MouseUp(x, y);
            return true;
        }

        /// <summary>Runs one frame; true when the GUI differs from the frame before.</summary>
        public static bool RunFrame()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = TimeStep;
            FrameClock += TimeStep;
            Time.deltaTime = TimeStep * Time.timeScale;  // Unity's frame time is scaled: 0 while the game is paused
            Time.time += Time.deltaTime;
            List<Event> events = new List<Event>(pending);
            pending.Clear();
            ApplyInput(events);
            DeliverJavaMessages();

            DestroyDue();
            foreach (Object o in toDestroy.ToArray()) o.DestroyNow();
            toDestroy.Clear();

            MonoBehaviour[] live = behaviours.ToArray();
            foreach (MonoBehaviour b in live)
            {
                if (Runs(b) && !b.started)
                {
                    b.started = true;
                    b.Call("Start");
                }
            }
            Each(live, "FixedUpdate");
            Each(live, "Update");
            foreach (MonoBehaviour b in live)
            {
                if (!Runs(b)) continue;
                foreach (Coroutine c in b.coroutines.ToArray()) c.Step();
                b.coroutines.RemoveAll(c => c.done);
            }
            Each(live, "LateUpdate");
            RenderCameras();

            GUI.draws.Clear();
            events.Add(new Event { type = EventType.Repaint, mousePosition = GuiPoint(Input.mousePosition) });
            foreach (Event e in events)
            {
                foreach (MonoBehaviour b in behaviours.ToArray())
                {
                    if (!Runs(b) || !b.Has("OnGUI")) continue;
                    Event.current = new Event { type = e.type, mousePosition = e.mousePosition, keyCode = e.keyCode, character = e.character, delta = e.delta };
                    GUI.tooltip = string.Empty;  // as in Unity, each OnGUI call starts without a tooltip: the controls drawn under the mouse set it
                    b.Call("OnGUI");
                }
            }
            Event.current = null;
            DrawGuiTexts();
            Input.down.Clear();
            Input.up.Clear();
            Input.inputString = "";
            lastGui = new List<GuiDraw>(GUI.draws);
            string text = GUI.Dump();
            bool changed = text != GuiText;
            GuiText = text;
            if (!Realtime && BetweenFrames != null) BetweenFrames();
            return changed;
        }

        private static bool Runs(MonoBehaviour b)
        {
            return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        private static void Each(MonoBehaviour[] live, string message)
        {
            foreach (MonoBehaviour b in live) if (Runs(b) && b.started) b.Call(message);
        }

        /// <summary>The player closes (its window, or Application.Quit), as Unity ends it: every behaviour gets
        /// OnApplicationQuit, then PlayerPrefs are saved.</summary>
        public static void Quit()
        {
            Application.isQuitting = true;
            foreach (MonoBehaviour b in behaviours.ToArray()) if (Runs(b)) b.Call("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        private static Vector2 GuiPoint(Vector3 mouse) { return new Vector2(mouse.x, Screen.height - mouse.y); }

        private static void ApplyInput(List<Event> events)
        {
            Input.inputString = string.Concat(pendingText);
            pendingText.Clear();
            ApplyPointer(events);
            foreach (Event e in events)
            {
                switch (e.type)
                {
                    case EventType.MouseDown:
                    case EventType.MouseUp:
                        Input.mousePosition = new Vector3(e.mousePosition.x, Screen.height - e.mousePosition.y, 0f);
                        Press(KeyCode.Mouse0, e.type == EventType.MouseDown);
                        break;
                    case EventType.KeyDown:
                    case EventType.KeyUp:
                        if (e.keyCode != KeyCode.None) Press(e.keyCode, e.type == EventType.KeyDown);
                        break;
                }
            }
        }

        private static void Press(KeyCode key, bool isDown)
        {
            if (isDown)
            {
                Input.held.Add(key);
                Input.down.Add(key);
            }
            else
            {
                Input.held.Remove(key);
                Input.up.Add(key);
            }
        }
    }
}
