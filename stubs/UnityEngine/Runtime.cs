// Stand-in for the Unity engine (UnityEngine.dll): time, input, log, application and screen.
// Time and input advance with EngineLoop's frames (realtimeSinceStartup too, unless EngineLoop.Realtime); the log goes to EngineLoop.LogWritten.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return EngineLoop.Realtime ? (float)EngineLoop.Clock.Elapsed.TotalSeconds : EngineLoop.FrameClock; } }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static partial class Debug
    {
        public static void Log(object message) { EngineLoop.WriteLog(LogType.Log, message); }
        public static void LogWarning(object message) { EngineLoop.WriteLog(LogType.Warning, message); }
        public static void LogError(object message) { EngineLoop.WriteLog(LogType.Error, message); }
        public static void LogException(Exception exception) { EngineLoop.WriteLog(LogType.Exception, exception); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4,
        WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, PS3 = 9, XBOX360 = 10, Android = 11, NaCl = 12, LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown
    }

    public static partial class Application
    {
        /// <summary>The stand-in runs as the Linux player unless a test or the Player says otherwise.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        /// <summary>The language of the machine's culture (LANG), as Unity reads the device's; English where it names none that Unity knows.</summary>
        public static SystemLanguage systemLanguage { get; set; } = MachineLanguage(System.Globalization.CultureInfo.InstalledUICulture);

        private static SystemLanguage MachineLanguage(System.Globalization.CultureInfo culture)
        {
            SystemLanguage language;
            string name = (culture.IsNeutralCulture ? culture : culture.Parent).EnglishName;
            return Enum.TryParse(name, out language) ? language : SystemLanguage.English;
        }

        public static bool isEditor { get { return platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor; } }
        public static bool isQuitting { get; internal set; }

        /// <summary>
        /// Only sets isQuitting here, whereas a Unity player closes the application (and the editor
        /// ignores the call).
        /// </summary>
        public static void Quit() { isQuitting = true; }
    }

    public static partial class Screen
    {
        /// <summary>
        /// These are plain settable values starting at 1024 by 768; in Unity, Screen.width and
        /// Screen.height are read-only and follow the window or Screen.SetResolution.
        /// </summary>
        public static int width { get; set; } = 1024;
        public static int height { get; set; } = 768;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
        Plus = 43, Minus = 45, KeypadMinus = 269, KeypadPlus = 270
    }

    public static partial class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();

        /// <summary>Pixel position of the mouse, origin at the bottom left as in Unity.</summary>
        public static Vector3 mousePosition { get; internal set; }
        public static string inputString { get; internal set; } = "";

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }
    }
}
