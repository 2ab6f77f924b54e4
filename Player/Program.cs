// The start: does the engine's part and no more. It makes the first scene's root GameObject with
// the game's start behaviour, feeds the input file's events on their frames and runs the engine
// stand-in's frame loop, printing the log and each frame's GUI when it changed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        /// <summary>The behaviour that the first scene holds; --start names another.</summary>
        public const string StartBehaviour = "RootNode";

        public static int Main(string[] args)
        {
            int frames = 100;
            string input = null;
            string start = StartBehaviour;
            var added = new List<string>();
            string opened = null;
            bool realtime = false;
            string checks = null;
            // Options come in pairs, so the step is 2. The second test lets a --realtime at the
            // very end still be read, since it has no value. Any other option left without a value
            // at the end is not read.
            for (int i = 0; i + 1 < args.Length || (i < args.Length && args[i] == "--realtime"); i += 2)
            {
                switch (args[i])
                {
                    // The i-- makes the i += 2 step forward by one, because --realtime takes no
                    // value.
                    case "--realtime": realtime = true; i--; break;
                    case "--frames": frames = int.Parse(args[i + 1]); break;
                    case "--input": input = args[i + 1]; break;
                    case "--start": start = args[i + 1]; break;
                    case "--add": added.Add(args[i + 1]); break;
                    case "--state": opened = args[i + 1]; break;
                    case "--mode": ModeStart.Pending = args[i + 1]; break;
                    case "--checks": checks = args[i + 1]; break;
                    case "--platform": UsePlatform((RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[i + 1])); break;
                    // "--screen 800x600" splits into 800 and 600. The current fullScreen setting
                    // is kept.
                    case "--screen": string[] size = args[i + 1].Split('x'); Screen.SetResolution(int.Parse(size[0]), int.Parse(size[1]), Screen.fullScreen); break;
                    default:
                        // "-name value" is a player argument that the game reads itself (e.g. the launcher's -pipein/-pipeout)
                        if (args[i].StartsWith("-") && !args[i].StartsWith("--")) break;
                        // Exit code 2 is returned before anything runs; Main returns 0 after a
                        // run.
                        Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            // Without --input the script is empty and feeds no events.
            InputScript script = input == null ? new InputScript() : InputScript.Parse(File.ReadAllLines(input));
            Run(start, frames, script, Console.Out, added, realtime, opened, checks, true);
            return 0;
        }

        /// <summary>Boots the start behaviour and runs the frames, writing the log and the GUI to output.</summary>
        /// <param name="realtime">each frame waits for its time (a time step of real time), as Unity's frames take real time:
        /// the launcher's pipe and the network answer while the game runs</param>
        /// <param name="checks">a check list file (--checks, see CheckList) whose run starts after the first frame</param>
        /// <param name="closes">the frames' end is the window closed (the Player's own run; a test keeps the game as it is)</param>
        public static void Run(string start, int frames, InputScript script, TextWriter output, IList<string> added = null, bool realtime = false, string opened = null, string checks = null, bool closes = false)
        {
            // With throwOnError set, an unknown class throws here, before the engine is reset or
            // the log hooked.
            Type type = Type.GetType(start + ", Assembly-CSharp", true);
            // Each entry becomes one line headed by its kind. Trailing line breaks are cut so a
            // newline-ended message leaves no blank line.
            Action<LogType, string> log = (kind, text) => output.WriteLine("[" + kind + "] " + text.TrimEnd('\r', '\n'));
            EngineLoop.Reset();
            EngineLoop.Realtime = realtime;
            EngineLoop.BetweenFrames = () => NetworkGate.Between(AwaitNetwork);
            // Redirect's result is written back into GAME_SERVER in finally. After a run without
            // --realtime, the variable holds that value again.
            string server = realtime ? null : NetworkGate.Redirect();
            // Unhooked in finally, so a later Run does not also write into this run's output.
            EngineLoop.LogWritten += log;
            // Frame N is due N time steps after this point. With a step of 0.02 s, frame 50 is due
            // at 1000 ms.
            var paced = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                EngineLoop.StartScene(type);
                // Added objects exist before frame 1, as in the loaded scene.
                foreach (string name in added ?? new string[0]) AddToScene(name);
                for (int frame = 1; frame <= frames && !Application.isQuitting; frame++)
                {
                    // Tried again each frame until the boot has loaded; cleared so the state opens
                    // only once.
                    if (opened != null && OpenStateAfterBoot(opened)) opened = null;
                    if (ModeStart.Pending != null && ModeStart.StartAfterBoot(ModeStart.Pending)) ModeStart.Pending = null;
                    // Events are fed before the frame runs, so that frame sees them.
                    script.Feed(frame, output);
                    // A late frame sleeps 0 ms (Math.Max), so lost time is never caught up. At
                    // 1200 ms elapsed, frame 50 (due at 1000 ms) runs at once.
                    if (realtime) System.Threading.Thread.Sleep(Math.Max(0, (int)(frame * EngineLoop.TimeStep * 1000 - paced.ElapsedMilliseconds)));
                    if (EngineLoop.RunFrame())
                    {
                        output.WriteLine("--- frame " + frame + " GUI ---");
                        output.Write(EngineLoop.GuiText);
                    }
                    // Called on every frame, changed or not, so a waiting "while" can pass.
                    script.Drawn(EngineLoop.GuiText);
                    if (Application.isQuitting) output.WriteLine("[Player] the game quit (Application.Quit) in frame " + frame);
                    // The check list starts only after frame 1 has run, and only once.
                    if (checks != null && frame == 1) { CheckList.Start(checks); checks = null; }
                }
                // When a test passes closes false and the game has not quit, the game is left
                // running after Run.
                if (Application.isQuitting || closes) EngineLoop.Quit();  // Application.Quit or the window closed: Unity ends the player
            }
            finally
            {
                EngineLoop.LogWritten -= log;
                if (!realtime) Environment.SetEnvironmentVariable("GAME_SERVER", server);
            }
        }

        /// <summary>Without --realtime a frame takes no real time, while the game's HTTP requests (HttpConnection's
        /// HttpRequest, asynchronous sockets) are answered in real time by the server on this machine. As a frame of real
        /// time would, the host waits between frames (the NetworkGate open) until each request of the game's connections
        /// has its answer or its error (at most the connection's own 30 s), so it arrives in the same frame on any machine.</summary>
        public static void AwaitNetwork()
        {
            // Before the root or the connection manager exists there is nothing to wait for.
            if (ControlNode.GetRoot() == null || !State.Exists<StateConnectionManager>()) return;
            const BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
            // The private field is read by its name; if it is renamed, GetField gives null and
            // this line throws.
            var networks = (IEnumerable<Http.ProtocolBase>)typeof(StateConnectionManager).GetField("m_networks", field).GetValue(State.Get<StateConnectionManager>());
            var waited = System.Diagnostics.Stopwatch.StartNew();
            // Connections are taken as they are now; ones added while waiting are not waited for.
            foreach (Http.ProtocolBase network in networks.ToArray())
            {
                var request = network == null ? null : typeof(Networking.HttpConnection).GetField("request", field).GetValue(network.GetConnection() as Networking.HttpConnection);
                // One stopwatch covers every connection of the pass, so the 30 s is shared. If the
                // first request takes 25 s, the rest get 5 s. It polls every millisecond.
                while (request != null && !(bool)typeof(Http.HttpRequest).GetField("done", field).GetValue(request)
                    && typeof(Http.HttpRequest).GetField("error", field).GetValue(request) == null && waited.Elapsed.TotalSeconds < 30)
                    System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>--state CLASS: once the boot has loaded its bundles (StateLoading is loaded), the state of that class
        /// is opened as a child of the control tree's root through the game's State API. False while the boot still runs.</summary>
        public static bool OpenStateAfterBoot(string className)
        {
            ControlNode root = ControlNode.GetRoot();
            // False until the boot is done; the caller retries on the next frame.
            if (root == null || !State.Get<StateLoading>().IsLoaded()) return false;
            // An unknown class throws here, on the first frame after the boot, not at start.
            Type type = Type.GetType(className + ", Assembly-CSharp", true);
            // The type is known only at run time, so State.Get<T> is made by reflection. A second
            // method named Get on State would make GetMethod ambiguous.
            var state = (ControlNode)typeof(State).GetMethod("Get").MakeGenericMethod(type).Invoke(null, null);
            root.AddChild(state);
            return true;
        }

        /// <summary>--platform NAME: the device the game runs on; on Android the device's platform plug-ins
        /// (stubs/Plugins) are there for the game's Java bridge to find, and the app's files are where a device keeps
        /// them (…/Android/data/PACKAGE/files).</summary>
        public static void UsePlatform(RuntimePlatform platform)
        {
            Application.platform = platform;
            // The Contains check keeps a second call from nesting the path again.
            if (platform == RuntimePlatform.Android && !Application.persistentDataPath.Contains("/Android/"))
                Application.persistentDataPath = Path.Combine(Application.persistentDataPath, "Android", "data", "com.magic.skigame", "files");
            // Forces the plug-in's static constructor to run now; it runs at most once per type.
            if (platform == RuntimePlatform.Android) System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Plugins.AndroidPlugin).TypeHandle);
        }

        /// <summary>--add CLASS[,CLASS...]: a new GameObject named after the first class, holding those behaviours or engine
        /// components (and what they require), as a Unity scene would hold it.</summary>
        public static GameObject AddToScene(string classes)
        {
            string[] names = classes.Split(',');
            var holder = new GameObject(names[0]);
            foreach (string name in names)
            {
                // The game's assembly is searched first, so a game class takes the place of an
                // engine component of the same name. Only the engine lookup throws when nothing is
                // found.
                Type type = Type.GetType(name + ", Assembly-CSharp") ?? Type.GetType("UnityEngine." + name + ", UnityEngine", true);
                holder.AddComponent(type);
            }
            return holder;
        }
    }

    /// <summary>
    /// The input file: one event a line, "FRAME WHAT ARGS". WHAT is click X Y, click TEXT (the drawn
    /// text of a button), down X Y, up X Y, key NAME (down on the frame, up on the next), keydown NAME,
    /// keyup NAME, type TEXT, drag X Y (the held mouse moves), wheel LINES (positive: down) or tilt X Y Z (the device's acceleration). GUI coordinates: pixels from the top left. Lines starting with # are notes.
    /// "FRAME while TEXT" holds the events after it back while the drawn GUI shows TEXT; their frames then count from the
    /// first frame that no longer shows it, so an input of a --realtime run waits for what the network brings.
    /// </summary>
    public sealed class InputScript
    {
        /// <summary>
        /// Kept in file order, not sorted by frame. A key's up is added right after its down.
        /// </summary>
        private readonly List<KeyValuePair<int, string[]>> events = new List<KeyValuePair<int, string[]>>();
        /// <summary>
        /// -1 means no such event.
        /// </summary>
        private int held = -1, passed = -1, delay;  // the waiting "while" event, the last one passed, the frames they held

        public static InputScript Parse(IEnumerable<string> lines)
        {
            var script = new InputScript();
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                // Splitting into at most three parts keeps the spaces inside a TEXT argument.
                string[] parts = line.Split(new[] { ' ' }, 3);
                if (parts.Length < 2) throw new FormatException("input line needs a frame and an event: " + line);
                script.events.Add(new KeyValuePair<int, string[]>(int.Parse(parts[0]), new[] { parts[1], parts.Length > 2 ? parts[2] : "" }));
                // The up is an ordinary event on the next frame, so a "while" shifts it too.
                if (parts[1] == "key") script.events.Add(new KeyValuePair<int, string[]>(int.Parse(parts[0]) + 1, new[] { "keyup", parts[2] }));
            }
            return script;
        }

        public void Feed(int frame, TextWriter output)
        {
            // Each frame held adds one to delay, pushing later events back by that many frames.
            if (held >= 0) { delay++; return; }
            for (int i = 0; i < events.Count; i++)
            {
                KeyValuePair<int, string[]> e = events[i];
                // Events up to the passed "while", and at no later frame, were already fed.
                // Example: a "while" at script frame 5 held through frames 5–7 gives delay 3. At
                // frame 8, script frame 5 comes round again, and only the events after the "while"
                // run.
                if (e.Key != frame - delay || (i <= passed && e.Key <= events[passed].Key)) continue;
                string what = e.Value[0], arg = e.Value[1];
                // The "while" holds only if its text is showing when its frame comes; if not, it
                // is skipped. It reads the GUI drawn in the last frame.
                if (what == "while") { if (EngineLoop.GuiText.Contains(arg)) { held = i; return; } continue; }
                string[] xy = arg.Split(' ');
                // An argument that is not two numbers makes "click" look for a drawn text instead.
                bool point = xy.Length == 2 && float.TryParse(xy[0], out _) && float.TryParse(xy[1], out _);
                switch (what)
                {
                    case "click":
                        if (point)
                        {
                            EngineLoop.MouseDown(float.Parse(xy[0]), float.Parse(xy[1]));
                            EngineLoop.MouseUp(float.Parse(xy[0]), float.Parse(xy[1]));
                        }
                        else if (!EngineLoop.Click(arg.Trim('"')))
                        {
                            // A missing button is logged and the run goes on.
                            output.WriteLine("[input] frame " + frame + ": nothing drawn reads \"" + arg + "\"");
                        }
                        break;
                    case "down": EngineLoop.MouseDown(float.Parse(xy[0]), float.Parse(xy[1])); break;
                    case "up": EngineLoop.MouseUp(float.Parse(xy[0]), float.Parse(xy[1])); break;
                    case "drag": EngineLoop.MouseDrag(float.Parse(xy[0]), float.Parse(xy[1])); break;
                    case "wheel": EngineLoop.Wheel(float.Parse(arg)); break;
                    case "key":
                    case "keydown": EngineLoop.KeyDown((KeyCode)Enum.Parse(typeof(KeyCode), arg)); break;
                    case "keyup": EngineLoop.KeyUp((KeyCode)Enum.Parse(typeof(KeyCode), arg)); break;
                    case "type": EngineLoop.Type(arg); break;
                    case "tilt": Input.acceleration = new Vector3(float.Parse(xy[0]), float.Parse(xy[1]), float.Parse(xy[2])); break;
                    // An unknown event throws on its frame, not when the file is parsed.
                    default: throw new FormatException("unknown input event " + what);
                }
            }
        }

        /// <summary>A frame's GUI: the "while" holding the events back passes once it no longer shows its text.</summary>
        public void Drawn(string gui)
        {
            // The passing frame counts as held too, so the events after the "while" run one frame
            // later.
            if (held >= 0 && !gui.Contains(events[held].Value[1])) { passed = held; held = -1; delay++; }
        }
    }
}
