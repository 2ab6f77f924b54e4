/*
 * Serves as the game's static service hub. It resolves the running platform, build target and data
 * folder, simulating a built player's folder layout when run in the editor. It sends every log
 * message through one formatter to the Unity console, LogRingBuffer and LogFileWriter, and offers
 * file, parsing, encoding, cloning and reflection helpers. State lives in static fields:
 * InitCachedSettings must run first so Settings() and DialogSettings() stop returning null, and on
 * a web player ParseWebPlayerParams must run before GetUrlParam or IsBatchMode can see URL
 * parameters. Category, logging and debug switches are written by their setters and read by the
 * matching queries.
 */
namespace App.Core
{
    using App.Configuration;
    using AppConfig;
    using JetBrains.Annotations;
    using ProtoBuf;
    using ProtoBuf.Meta;
    using Results;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Text;
    using System.Text.RegularExpressions;
    using UnityEngine;
    using Debug = UnityEngine.Debug;
    using Object = UnityEngine.Object;

    public class Global
    {
        /// <summary>
        /// Unit suffixes for FormatByteSize, indexed by the power of 1024; an int byte count
        /// reaches at most index 3 (GB).
        /// </summary>
        private static readonly string[] ByteSizeUnits = new string[] { "B", "kB", "MB", "GB", "TB", "PB" };
        /// <summary>
        /// When set, its returned text is appended as an extra line to every message built by
        /// FormatLogMessage, so it runs once per log call.
        /// </summary>
        public static ExtraLogAppender2 ExtraLogAppender;
        /// <summary>
        /// Set by LogCategoryErrorWithException on the first error that passes LogFilter; nothing
        /// here resets it, so LastErrorMessage keeps that first formatted message and later errors
        /// do not overwrite it.
        /// </summary>
        public static bool HasLoggedError;
        public static string LastErrorMessage;
        public static bool IsLogSilenced;
        /// <summary>
        /// Filled by InitCachedSettings from GsSimulateInvalidBundles; null when that setting is
        /// empty.
        /// </summary>
        public static string[] InvalidBundleNames;
        /// <summary>
        /// Receives the raw message text; returning true keeps the message out of the Unity console
        /// only, while the ring buffer and the log file still record it.
        /// </summary>
        public static Predicate<string> LogFilter;
        /// <summary>
        /// Key/value pairs from the web player's source URL query, filled only by
        /// ParseWebPlayerParams.
        /// </summary>
        private static Dictionary<string, string> urlParams = new Dictionary<string, string>();
        /// <summary>
        /// Caches the dialog's BsPlatform for CurrentMagicPlatform; it stays null, and is re-read
        /// on each call, until the dialog supplies a value, after which later dialog changes are
        /// not seen there.
        /// </summary>
        private static MagicBuildTarget? cachedBuildTarget;
        /// <summary>
        /// Enabled state per category for IsLogCategoryEnabled; categories missing from the map
        /// count as disabled.
        /// </summary>
        private static Dictionary<LogCat, bool> logCategories = new Dictionary<LogCat, bool> { { LogCat.DEFAULT, true } };
        private static bool loggingEnabled;
        private static bool debugEnabled;
        private static DeviceInfo deviceInfo;
        /// <summary>
        /// Assigned only by InitCachedSettings; until then DialogSettings() and Settings() return
        /// null.
        /// </summary>
        private static XmlLocalSettingsDialogApp dialogSettings;

        public static float AppTimeSeconds()
        {
            return RootNode.AppTime;
        }

        public static float FocusedAppTimeSeconds()
        {
            return RootNode.AppTimeFocused;
        }

        /// <summary>
        /// Maps Unity's runtime platform to four coarse platform groups; any other platform logs an
        /// error and is treated as standalone.
        /// </summary>
        public static ApplicationPlatform CurrentPlatform()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor:
                    return ApplicationPlatform.EDITOR;

                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.LinuxPlayer:
                    return ApplicationPlatform.STANDALONE;

                case RuntimePlatform.OSXWebPlayer:
                case RuntimePlatform.WindowsWebPlayer:
                    return ApplicationPlatform.WEBPLAYER;

                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    return ApplicationPlatform.MOBILE;
            }
            LogError("unexpected platform " + Application.platform);
            return ApplicationPlatform.STANDALONE;
        }

        public static bool IsMacPlatform()
        {
            return ((Application.platform == RuntimePlatform.OSXEditor) || (Application.platform == RuntimePlatform.OSXPlayer));
        }

        /// <summary>
        /// In the editor, and in players flagged as emulation builds, the target comes from the
        /// build dialog's BsPlatform, read fresh on each call; other players derive it from
        /// Application.platform via ToBuildTarget.
        /// </summary>
        public static MagicBuildTarget BuildTarget()
        {
            if (Application.isEditor || Settings().BsEmulationBuild)
            {
                MagicBuildTarget? bsPlatform = DialogSettings().BsPlatform;
                if (!bsPlatform.HasValue)
                {
                    LogError("no platform set, see dialog Magic->Build");
                    return MagicBuildTarget.StandaloneWindows;
                }
                return bsPlatform.Value;
            }
            return ToBuildTarget(Application.platform);
        }

        /// <summary>
        /// Returns the folder holding the game's data files, or an empty string after Fail when the
        /// platform has none; Fail only logs in the editor, so in a player the empty result is the
        /// only sign.
        /// </summary>
        public static string DataPath()
        {
            string path = null;
            // Real players take the path from Unity; the editor and web-player cases in this
            // switch leave path null and end in Fail below.
            if (!Application.isEditor)
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.WindowsEditor:
                        break;

                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.LinuxPlayer:
                        path = Application.dataPath;
                        // Only macOS players get /Data appended beneath Unity's dataPath.
                        if (Application.platform == RuntimePlatform.OSXPlayer)
                        {
                            path = path + "/Data";
                        }
                        break;

                    case RuntimePlatform.WindowsWebPlayer:
                    case RuntimePlatform.OSXWebPlayer:
                        break;

                    case RuntimePlatform.IPhonePlayer:
                    case RuntimePlatform.Android:
                        if (Application.platform == RuntimePlatform.IPhonePlayer)
                        {
                            path = PersistentDataPath();
                        }
                        else if (Application.platform == RuntimePlatform.Android)
                        {
                            // Android prefers the persistent folder and falls back to the
                            // temporary cache folder when Unity returns null for it.
                            path = Application.persistentDataPath ?? Application.temporaryCachePath;
                        }
                        break;

                    default:
                        Fail("not supported for platform " + Application.platform);
                        return string.Empty;
                }
                if (path == null)
                {
                    Fail("not supported for platform " + Application.platform);
                    return string.Empty;
                }
                return path;
            }
            // In the editor the path is simulated inside the project's Build folder, where a build
            // for the selected target and package would put its data; e.g. target
            // StandaloneWindows and package Main on a Windows editor give
            // <project>/Assets/../Build/StandaloneWindows/Main/Game_Data.
            switch (CurrentMagicPlatform())
            {
                case MagicPlatform.WEBPLAYER:
                    break;

                case MagicPlatform.STANDALONE:
                    // With BsEmulationBuild the target folder is forced to StandaloneOSXIntel; the
                    // data folder name follows the host OS (Data on Mac, Game_Data elsewhere), not
                    // the target.
                    path = string.Concat(new object[] { Application.dataPath, "/../Build/", Settings().BsEmulationBuild ? MagicBuildTarget.StandaloneOSXIntel : BuildTarget(), "/", ProjectConfig.GetOrCreateSection<XmlLocalSettingsDialogApp>().BsSelectedPackage, IsMacPlatform() ? "/Data" : "/Game_Data" });
                    break;

                case MagicPlatform.MOBILE:
                    MagicBuildTarget target = Settings().BsEmulationBuild ? MagicBuildTarget.StandaloneOSXIntel : BuildTarget();
                    string targetName = target.ToString();
                    if (target == MagicBuildTarget.Android)
                    {
                        AndroidSubtargetFilter filter = new AndroidSubtargetFilter {
                            EnabledSubtargets = DialogSettings().BsAndroidBuildSubtarget
                        };
                        // Android folders get one subtarget name as a suffix: AssetLoader.D()
                        // supplies the names, and the dialog's BsAndroidBuildSubtarget flags pick
                        // the first enabled one by position, e.g. flags { false, true } select the
                        // second name, giving Android.<second name>.
                        if ((filter.EnabledSubtargets != null) && (BuildTarget() == MagicBuildTarget.Android))
                        {
                            string[] subtargets = AssetLoader.D();
                            // The lengths must match because IsSubtargetEnabled indexes the flag
                            // array by each name's position; if no flag is set, FirstOrDefault
                            // yields null and the folder name ends in a bare dot.
                            if (subtargets.Length == filter.EnabledSubtargets.Length)
                            {
                                targetName = targetName + "." + subtargets.Where<string>(new Func<string, int, bool>(filter.IsSubtargetEnabled)).FirstOrDefault<string>();
                            }
                        }
                    }
                    path = Application.dataPath + "/../Build/" + targetName + "/" + ProjectConfig.GetOrCreateSection<XmlLocalSettingsDialogApp>().BsSelectedPackage + (IsMacPlatform() ? "/Data" : "/Game_Data");
                    break;
            }
            if (path == null)
            {
                Fail("DataPath simulation not possible for platform " + CurrentMagicPlatform());
                return string.Empty;
            }
            return path;
        }

        public static bool ShowGuiDebugBorder()
        {
            return DialogSettings().GsGuiDebugBorder;
        }

        public static bool ShowGuiDebugText()
        {
            return DialogSettings().GsGuiDebugText;
        }

        public static bool IsGuiHidden()
        {
            return DialogSettings().GsGuiHide;
        }

        /// <summary>
        /// Creates the DeviceInfo lazily on the first call and returns that same instance
        /// afterwards.
        /// </summary>
        public static DeviceInfo GetServiceHub()
        {
            return (deviceInfo ?? (deviceInfo = new DeviceInfo()));
        }

        public static bool ShowHudDebugBorder()
        {
            return DialogSettings().GsHudDebugBorder;
        }

        /// <summary>
        /// The id is generated once and stored in PlayerPrefs under InstallationId, so later runs
        /// return the stored value; a new id is the 16 bytes of a fresh GUID written as 32
        /// uppercase hex digits.
        /// </summary>
        public static string LoadOrCreateInstallationId()
        {
            string id = PlayerPrefs.GetString("InstallationId", null);
            if (string.IsNullOrEmpty(id))
            {
                Guid guid = Guid.NewGuid();
                byte[] buffer = guid.ToByteArray();
                id = string.Empty;
                for (int i = 0; i < buffer.Length; i++)
                {
                    id = id + buffer[i].ToString("X2");
                }
                PlayerPrefs.SetString("InstallationId", id);
            }
            return id;
        }

        /// <summary>
        /// Web players have no command line, so the URL parameter batchmode=1 stands in, which
        /// needs ParseWebPlayerParams to have run; elsewhere it looks for an exact -batchmode
        /// argument.
        /// </summary>
        public static bool IsBatchMode()
        {
            string[] commandLineArgs;
            if (Application.isWebPlayer)
            {
                return (GetUrlParam("batchmode") == "1");
            }
            commandLineArgs = Environment.GetCommandLineArgs();
            return ((commandLineArgs != null) && commandLineArgs.Any<string>(new Func<string, bool>(IsBatchModeArg)));
        }

        /// <summary>
        /// Null until InitCachedSettings has loaded the dialog section; callers that dereference
        /// the result need that call to have happened first.
        /// </summary>
        public static XmlLocalSettingsApp Settings()
        {
            return ((DialogSettings() == null) ? null : DialogSettings().Settings);
        }

        public static XmlLocalSettingsDialogApp DialogSettings()
        {
            return dialogSettings;
        }

        /// <summary>
        /// Unlike BuildTarget, this ignores the dialog: an editor reports its host OS as a
        /// standalone target, and players fall through to ToBuildTarget.
        /// </summary>
        public static MagicBuildTarget EditorBuildTarget()
        {
            if (Application.isEditor)
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXEditor:
                        return MagicBuildTarget.StandaloneOSXIntel;

                    case RuntimePlatform.WindowsEditor:
                        return MagicBuildTarget.StandaloneWindows;
                }
            }
            return ToBuildTarget(Application.platform);
        }

        /// <summary>
        /// Emulation-build players are treated as the editor so they follow the dialog's platform;
        /// that editor branch uses cachedBuildTarget instead of reading the dialog each time.
        /// </summary>
        public static MagicPlatform CurrentMagicPlatform()
        {
            RuntimePlatform platform = Application.platform;
            // For standalone players Settings() is dereferenced here, so InitCachedSettings has to
            // run before this is called there.
            if (((platform == RuntimePlatform.OSXPlayer) || (platform == RuntimePlatform.WindowsPlayer)) || (platform == RuntimePlatform.LinuxPlayer))
            {
                if (Settings().BsEmulationBuild)
                {
                    platform = RuntimePlatform.WindowsEditor;
                }
            }
            switch (platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor:
                {
                    MagicBuildTarget? cached = cachedBuildTarget;
                    if (!cached.HasValue)
                    {
                        cachedBuildTarget = DialogSettings().BsPlatform;
                    }
                    MagicBuildTarget? buildTarget = cachedBuildTarget;
                    if (!buildTarget.HasValue)
                    {
                        LogError("no platform set, see dialog Magic->Build");
                        return MagicPlatform.STANDALONE;
                    }
                    return ToMagicPlatform(buildTarget.Value);
                }
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.LinuxPlayer:
                    return MagicPlatform.STANDALONE;

                case RuntimePlatform.OSXWebPlayer:
                case RuntimePlatform.WindowsWebPlayer:
                    return MagicPlatform.WEBPLAYER;

                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    return MagicPlatform.MOBILE;
            }
            LogError("unexpected platform " + Application.platform);
            return MagicPlatform.STANDALONE;
        }

        /// <summary>
        /// The editor uses Unity's own clock; players read RootNode's value.
        /// </summary>
        public static float RealtimeSeconds()
        {
            if (Application.isEditor)
            {
                return Time.realtimeSinceStartup;
            }
            return RootNode.RealtimeSinceStartup;
        }

        public static MagicUpdateServer UpdateServer()
        {
            return ((MagicUpdateServer) Settings().GsUpdateServer);
        }

        /// <summary>
        /// Only has an effect in the editor, where AssertWithMessage logs the message as a DEFAULT
        /// error; in players it does nothing.
        /// </summary>
        public static void Fail(string message)
        {
            AssertWithMessage(false, message);
        }

        /// <summary>
        /// The body is empty, so a call has no runtime effect; the JetBrains attributes only tell
        /// code analysis to assume the condition holds afterwards.
        /// </summary>
        [AssertionMethod]
        public static void Assert([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition)
        {
        }

        public static void Placeholder()
        {
        }

        [AssertionMethod]
        public static void AssertWithMessage([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, string message)
        {
            // A failed condition is reported only in the editor and only as a logged error, never
            // as an exception, so execution continues after it.
            if (Application.isEditor && (!condition))
            {
                LogCategoryErrorWithException(LogCat.DEFAULT, message, null, null);
            }
        }

        /// <summary>
        /// Runs data through HashUtility.ComputeAltChecksum and turns the resulting buffer into
        /// text with BlockDigest.A; data must be non-null because its Length is read first.
        /// </summary>
        public static string BytesToText(byte[] data)
        {
            byte[] buffer;
            HashUtility.ComputeAltChecksum(out buffer, data, data.Length);
            return BlockDigest.A(buffer);
        }

        /// <summary>
        /// Round-trips source through BinaryFormatter in memory to build an independent object
        /// graph; T must be marked serializable or an ArgumentException is thrown, even when source
        /// is null.
        /// </summary>
        public static T DeepClone<T>(T source)
        {
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }
            if (object.ReferenceEquals(source, null))
            {
                return default(T);
            }
#pragma warning disable SYSLIB0011 // BinaryFormatter is obsolete in .NET 5+ (and throws there); kept as Unity built it
            IFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, source);
                // The stream must be rewound after writing, or Deserialize would start reading at
                // its end.
                stream.Seek(0L, SeekOrigin.Begin);
                return (T) formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Converts hue in degrees plus saturation and value in 0..1 to RGB; e.g. hue 90,
        /// saturation 1, value 1 gives sector 1, fraction 0.5, p 0, q 0.5, t 0.5, so Color(0.5, 1,
        /// 0).
        /// </summary>
        public static Color HsvToColor(float hue, float saturation, float value)
        {
            // Hue 360 wraps to sector 0; a negative hue yields a negative sector, which matches no
            // case and takes the final return.
            int sector = ((int) Mathf.Floor(hue / 60f)) % 6;
            float fraction = (hue / 60f) - Mathf.Floor(hue / 60f);
            float p = value * (1f - saturation);
            float q = value * (1f - (fraction * saturation));
            float t = value * (1f - ((1f - fraction) * saturation));
            switch (sector)
            {
                case 0:
                    return new Color(value, t, p);

                case 1:
                    return new Color(q, value, p);

                case 2:
                    return new Color(p, value, t);

                case 3:
                    return new Color(p, q, value);

                case 4:
                    return new Color(t, p, value);
            }
            // Reached for sector 5, e.g. hue 300 at full saturation and value gives fraction 0, p
            // 0, q 1, so Color(1, 0, 1).
            return new Color(value, p, q);
        }

        public static void EnsureDirectory(string path)
        {
            CreateDirectoryRecursive(new DirectoryInfo(path));
        }

        /// <summary>
        /// Returns the listener that was switched, or null when GameObject.Find finds no object of
        /// that name or neither it nor its children hold an AudioListener.
        /// </summary>
        public static AudioListener SetAudioListenerEnabled(string objectName, bool enabled)
        {
            GameObject target = GameObject.Find(objectName);
            if (target != null)
            {
                AudioListener componentInChildren = target.GetComponentInChildren<AudioListener>();
                if (componentInChildren != null)
                {
                    componentInChildren.enabled = enabled;
                    return componentInChildren;
                }
            }
            return null;
        }

        [Conditional("UNITY_EDITOR")]
        public static void EditorLog(string message, Object context = null)
        {
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds without UNITY_EDITOR;
        /// otherwise it behaves like LogCategoryInfo.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public static void LogIfEnabled(LogCat category, string text, Object context = null)
        {
            if (IsLogCategoryEnabled(category))
            {
                string message = FormatLogMessage(category, text, null);
                if ((LogFilter == null) || !LogFilter.Invoke(text))
                {
                    Debug.Log(message, context);
                }
                LogRingBuffer.Record(message);
                LogFileWriter.WriteLine(message);
            }
        }

        public static void LogError(string message, Object context = null)
        {
            LogCategoryErrorWithException(LogCat.DEFAULT, message, null, context);
        }

        public static void LogCategoryError(LogCat category, string message, Object context = null)
        {
            LogCategoryErrorWithException(category, message, null, context);
        }

        public static void LogErrorWithException(string message, Exception exception, Object context = null)
        {
            LogCategoryErrorWithException(LogCat.DEFAULT, message, exception, context);
        }

        /// <summary>
        /// Errors ignore the category switches: they are always formatted, recorded in the ring
        /// buffer and written to the log file as errors before LogFilter is consulted.
        /// </summary>
        public static void LogCategoryErrorWithException(LogCat category, string text, Exception exception, Object context = null)
        {
            string message = FormatLogMessage(category, text, exception);
            LogRingBuffer.Record(message);
            LogFileWriter.WriteError(message);
            if ((LogFilter == null) || !LogFilter.Invoke(text))
            {
                Debug.LogError(message, context);
                // Only the first unfiltered error is kept, giving a stable message to show or
                // report later.
                if (!HasLoggedError)
                {
                    LastErrorMessage = message;
                    HasLoggedError = true;
                }
            }
        }

        public static void LogObject(object value)
        {
            LogCategoryMessage(LogCat.DEFAULT, FormatNamedValue(string.Empty, value));
        }

        public static void LogCategoryMessage(LogCat category, string message)
        {
            LogCategoryInfo(category, message, null);
        }

        /// <summary>
        /// Logs one line per node, depth-first, prefixed with one dash per level, so a grandchild
        /// of the start node logs as --TypeName; with no node given it starts at
        /// ControlNode.GetRoot().
        /// </summary>
        public static void DumpControlTree(ControlNode node = null, int depth = 0)
        {
            if (node == null)
            {
                node = ControlNode.GetRoot();
            }
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < depth; i++)
            {
                builder.Append('-');
            }
            builder.Append(node.GetType().Name);
            LogInfo(builder.ToString(), null);
            foreach (ControlNode child in node.ChildList)
            {
                DumpControlTree(child, depth + 1);
            }
        }

        public static void LogInfo(string message, Object context = null)
        {
            LogCategoryInfo(LogCat.DEFAULT, message, context);
        }

        /// <summary>
        /// Info messages are dropped entirely when their category is disabled; when enabled,
        /// LogFilter only suppresses the console output.
        /// </summary>
        public static void LogCategoryInfo(LogCat category, string text, Object context = null)
        {
            if (IsLogCategoryEnabled(category))
            {
                string message = FormatLogMessage(category, text, null);
                if ((LogFilter == null) || !LogFilter.Invoke(text))
                {
                    Debug.Log(message, context);
                }
                LogRingBuffer.Record(message);
                LogFileWriter.WriteLine(message);
            }
        }

        public static void LogMessage(string message)
        {
            LogCategoryMessage(LogCat.DEFAULT, message);
        }

        public static void LogWarning(string message, Object context = null)
        {
            LogCategoryWarning(LogCat.DEFAULT, message, context);
        }

        /// <summary>
        /// Warnings, like errors, bypass the category switches and are always recorded.
        /// </summary>
        public static void LogCategoryWarning(LogCat category, string text, Object context = null)
        {
            string message = FormatLogMessage(category, text, null);
            if ((LogFilter == null) || !LogFilter.Invoke(text))
            {
                Debug.LogWarning(message, context);
            }
            LogRingBuffer.Record(message);
            LogFileWriter.WriteWarning(message);
        }

        /// <summary>
        /// Maps the remainder into 0..divisor-1 for positive divisors, e.g. value -7, divisor 3: -7
        /// % 3 is -1, plus 3 gives 2. A zero divisor throws DivideByZeroException.
        /// </summary>
        public static int PositiveModulo(int value, int divisor)
        {
            int num = value % divisor;
            if (num < 0)
            {
                num += divisor;
            }
            return num;
        }

        public static bool TryParseEnum<T>(string text, ref T result)
        {
            return TryParseEnumIgnoreCase<T>(text, ref result, false);
        }

        /// <summary>
        /// Any parse failure, including a null or unknown name, returns false and leaves result
        /// unchanged; Enum.Parse also accepts numeric strings, so "7" succeeds even when no member
        /// has that value.
        /// </summary>
        public static bool TryParseEnumIgnoreCase<T>(string text, ref T result, bool ignoreCase)
        {
            try
            {
                result = (T) Enum.Parse(typeof(T), text, ignoreCase);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deep-copies through protobuf-net: it serializes as T but deserializes as the runtime
        /// type of source, so a subclass instance comes back as that subclass.
        /// </summary>
        public static T ProtoClone<T>(T source)
        {
            MagicSerializer.EnsureTypesRegistered();  // the subtypes ([IdForParent]) are known before the first clone
            using (Stream stream = new MemoryStream())
            {
                Serializer.Serialize<T>(stream, source);
                stream.Seek(0L, SeekOrigin.Begin);
                return ((T) RuntimeTypeModel.Default.Deserialize(stream, null, source.GetType()));
            }
        }

        /// <summary>
        /// Leaving differs per platform: the editor calls AssetLoader.C(), a web player navigates
        /// to the translated ExitUrl, and other players call Application.Quit.
        /// </summary>
        public static void Quit()
        {
            if (Application.isEditor)
            {
                AssetLoader.C();
            }
            else if (Application.isWebPlayer)
            {
                string exitUrl = StringTable.Translate("ExitUrl");
                LogCategoryInfo(LogCat.NETWORK, "opening ExitUrl " + exitUrl, null);
                Application.OpenURL(exitUrl);
            }
            else
            {
                Application.Quit();
            }
        }

        /// <summary>
        /// Returns null for a missing file; open and read errors reach the caller, with the stream
        /// closed by the finally block. FileShare.ReadWrite lets the file be read while another
        /// handle has it open for writing.
        /// </summary>
        public static byte[] ReadFileBytes(FileInfo file)
        {
            if (!file.Exists)
            {
                return null;
            }
            byte[] buffer;
            FileStream stream = null;
            try
            {
                stream = File.Open(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                buffer = new byte[stream.Length];
                int offset = 0;
                int remaining = buffer.Length;
                // Stream.Read may return fewer bytes than requested, so it loops until the buffer
                // is full; if the stream ends early the rest of the buffer stays zero.
                while (remaining > 0)
                {
                    int read = stream.Read(buffer, offset, remaining);
                    if (read <= 0)
                    {
                        break;
                    }
                    remaining -= read;
                    offset += read;
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return buffer;
        }

        public static string ReadText(string path)
        {
            return ReadTextFile2(path, true);
        }

        /// <summary>
        /// Paths under Assets/Resources/ are loaded as TextAssets through Resources.Load, all
        /// others from disk; any exception yields null, logged only when logErrors is set.
        /// </summary>
        public static string ReadTextFile2(string path, bool logErrors)
        {
            try
            {
                if (path.StartsWith("Assets/Resources/"))
                {
                    // Resources.Load wants the path relative to the Resources folder without
                    // extension, e.g. Assets/Resources/Text/intro.txt becomes Text/intro. A
                    // missing asset is logged through LogError whatever logErrors says.
                    string resourcePath = path.Substring("Assets/Resources/".Length);
                    int extensionIndex = resourcePath.LastIndexOf('.');
                    if (extensionIndex > 0)
                    {
                        resourcePath = resourcePath.Remove(extensionIndex);
                    }
                    TextAsset asset = Resources.Load(resourcePath) as TextAsset;
                    if (asset == null)
                    {
                        LogError("ReadTextFile(" + path + "): could not load TextAsset");
                        return null;
                    }
                    using (StringReader stringReader = new StringReader(asset.text))
                    {
                        return stringReader.ReadToEnd();
                    }
                }
                using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception exception)
            {
                if (logErrors)
                {
                    // The inner exception, when present, is logged in place of the outer one.
                    LogErrorWithException("Failed to load " + path, exception.InnerException ?? exception);
                }
                return null;
            }
        }

        /// <summary>
        /// Mirrors the rectangle vertically within the screen, e.g. with Screen.height 600 a rect
        /// at y 100 with height 50 moves to y 450; applying it twice restores the original.
        /// </summary>
        public static Rect FlipRectY(Rect rect)
        {
            return new Rect(rect.x, Screen.height - (rect.y + rect.height), rect.width, rect.height);
        }

        /// <summary>
        /// Sets the flag on the object and on every descendant one by one, so each object's own
        /// active state changes, not just the root's.
        /// </summary>
        public static void SetActiveRecursive(GameObject target, bool active)
        {
            target.SetActive(active);
            for (int i = 0; i < target.transform.childCount; i++)
            {
                SetActiveRecursive(target.transform.GetChild(i).gameObject, active);
            }
        }

        /// <summary>
        /// The flag's enum value is its index into GsRuntimeFlags; a missing array or an index
        /// beyond it is ignored, while a missing Settings() triggers Fail.
        /// </summary>
        public static void SetRuntimeFlag(FeatureFlags flag, bool enabled)
        {
            if (Settings() == null)
            {
                Fail("Global.SetEnabled called without prior Global.InitCachedSettings");
                return;
            }
            int index = (int) flag;
            if ((Settings().GsRuntimeFlags == null) || (Settings().GsRuntimeFlags.Length <= index))
            {
                return;
            }
            Settings().GsRuntimeFlags[index] = enabled;
        }

        /// <summary>
        /// A null or empty name yields just the dump, e.g. FormatNamedValue("hp", new int[] { 1, 2
        /// }) gives hp=Int32[2]{1, 2}; nesting is cut off after five levels.
        /// </summary>
        public static string FormatNamedValue(string name, object value)
        {
            return (!string.IsNullOrEmpty(name) ? name + "=" : string.Empty) + DumpObject(value, 0, 5);
        }

        /// <summary>
        /// Must run before any method that reads Settings() or DialogSettings(); it loads the
        /// dialog section, then derives the ring-buffer switch, the simulated invalid bundle names
        /// and the synchronised runtime flags from it.
        /// </summary>
        public static void InitCachedSettings()
        {
            dialogSettings = ProjectConfig.GetOrCreateSection<XmlLocalSettingsDialogApp>();
            if (dialogSettings == null)
            {
                LogError("Global.InitCachedSettings: could not load XmlLocalSettingsApp");
            }
            else
            {
                // Read before SyncRuntimeFlags runs, so this switch sees the stored flag value,
                // not one the group settings would set.
                LogRingBuffer.IsEnabled = IsRuntimeFlagEnabled(FeatureFlags.aCF);
                if (!string.IsNullOrEmpty(dialogSettings.GsSimulateInvalidBundles))
                {
                    // Every run of word characters becomes an entry, as do the empty matches Regex
                    // yields at separators and at the end, e.g. "a,b" gives four entries: a,
                    // empty, b, empty.
                    MatchCollection matches = Regex.Matches(dialogSettings.GsSimulateInvalidBundles, @"\w*");
                    InvalidBundleNames = new string[matches.Count];
                    for (int i = 0; i < matches.Count; i++)
                    {
                        InvalidBundleNames[i] = matches[i].Value;
                    }
                }
                else
                {
                    InvalidBundleNames = null;
                }
                // Runs last so group states are applied to flags that are already loaded.
                SyncRuntimeFlags();
            }
        }

        /// <summary>
        /// Returns false when the flag's index lies beyond GsRuntimeFlags or the array is missing;
        /// called before InitCachedSettings it triggers Fail and also returns false.
        /// </summary>
        public static bool IsRuntimeFlagEnabled(FeatureFlags flag)
        {
            if (Settings() == null)
            {
                Fail("Global.IsEnabled called without prior Global.InitCachedSettings");
                return false;
            }
            int index = (int) flag;
            if ((Settings().GsRuntimeFlags == null) || (Settings().GsRuntimeFlags.Length <= index))
            {
                return false;
            }
            return Settings().GsRuntimeFlags[index];
        }

        /// <summary>
        /// DEFAULT is always on regardless of the map; other categories must have been enabled
        /// through SetLogCategoryEnabled.
        /// </summary>
        public static bool IsLogCategoryEnabled(LogCat category)
        {
            if (category == LogCat.DEFAULT)
            {
                return true;
            }
            bool flag;
            if (!logCategories.TryGetValue(category, out flag))
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// True if either runtime flag FeatureFlags.aCj is set or SetDebugEnabled(true) was called.
        /// </summary>
        public static bool IsDebugFeatureEnabled()
        {
            if (IsRuntimeFlagEnabled(FeatureFlags.aCj))
            {
                return true;
            }
            return debugEnabled;
        }

        public static bool IsLoggingEnabled()
        {
            return loggingEnabled;
        }

        /// <summary>
        /// Null or unparsable text, overflow and unsupported bases (Convert accepts 2, 8, 10 and
        /// 16) all give defaultValue; e.g. "ff" in base 16 gives 255.
        /// </summary>
        public static int ParseIntOrDefault(string text, int defaultValue, int fromBase = 10)
        {
            if (text == null)
            {
                return defaultValue;
            }
            try
            {
                return Convert.ToInt32(text, fromBase);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static double ParseDoubleOrDefault(string text, double defaultValue)
        {
            try
            {
                return Convert.ToDouble(text, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Follows the same rules as ParseDoubleOrDefault, producing a float.
        /// </summary>
        public static float ParseFloatOrDefault(string text, float defaultValue)
        {
            try
            {
                return Convert.ToSingle(text, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file; exceptions reach the caller, and the folder
        /// must already exist.
        /// </summary>
        public static void WriteFileBytes(FileInfo file, byte[] data)
        {
            FileStream stream = null;
            try
            {
                stream = File.Open(file.FullName, FileMode.Create, FileAccess.Write);
                stream.Write(data, 0, data.Length);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Creates missing parent folders first, then writes; any failure is logged, not thrown, so
        /// the call itself does not tell whether the write happened.
        /// </summary>
        public static void WriteFile2(string path, byte[] data)
        {
            try
            {
                string directory = GetDirectoryName(path);
                if (directory.Length > 0)
                {
                    EnsureDirectory(directory);
                }
                using (FileStream stream = new FileStream(path, FileMode.Create))
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (Exception exception)
            {
                LogErrorWithException("WriteFile('" + path + "') failed", exception);
            }
        }

        /// <summary>
        /// Joins names from the root down with dots, e.g. Button under Panel under Root gives
        /// Root.Panel.Button; a null transform gives an empty string.
        /// </summary>
        public static string GetTransformPath(Transform transform)
        {
            if (transform == null)
            {
                return string.Empty;
            }
            string path = transform.name;
            Transform parent = (transform.parent != null) ? transform.parent.transform : null;
            while (parent != null)
            {
                transform = parent;
                path = transform.name + "." + path;
                parent = (transform.parent != null) ? transform.parent.transform : null;
            }
            return path;
        }

        public static void SetLogCategoryEnabled(LogCat category, bool enabled)
        {
            logCategories[category] = enabled;
        }

        public static string EncodeValue(string value)
        {
            return EncodeAsciiToBase64(value);
        }

        /// <summary>
        /// Applies EncodeUtf8ToBase64's steps in reverse order: Base64 decoding, XorCipher.Decrypt
        /// with the same key bytes, then UTF-8 decoding. Invalid Base64 makes
        /// Convert.FromBase64String throw; null or empty input returns an empty string.
        /// </summary>
        public static string DecodeBase64ToUtf8(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                byte[] buffer = Convert.FromBase64String(value);
                XorCipher cipher = new XorCipher(new byte[] { 0x00, 0x01, 0x02, 0x03 });
                byte[] bytes = cipher.Decrypt(buffer, 0);
                return Encoding.UTF8.GetString(bytes);
            }
            return string.Empty;
        }

        /// <summary>
        /// Encodes the text as ASCII bytes, passes them through XorCipher.Encrypt and returns
        /// Base64; null or empty input returns an empty string. EncodeValue uses this variant.
        /// </summary>
        public static string EncodeAsciiToBase64(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            XorCipher cipher = new XorCipher(new byte[] { 0x00, 0x01, 0x02, 0x03 });
            return Convert.ToBase64String(cipher.Encrypt(new ASCIIEncoding().GetBytes(value), 0));
        }

        /// <summary>
        /// Same steps as EncodeAsciiToBase64 but with UTF-8 bytes, matching the UTF-8 decoding in
        /// DecodeBase64ToUtf8.
        /// </summary>
        public static string EncodeUtf8ToBase64(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            XorCipher cipher = new XorCipher(new byte[] { 0x00, 0x01, 0x02, 0x03 });
            return Convert.ToBase64String(cipher.Encrypt(Encoding.UTF8.GetBytes(value), 0));
        }

        /// <summary>
        /// Creates the destination's folders with Directory.CreateDirectory, then copies; overwrite
        /// decides whether an existing destination is replaced or File.Copy throws.
        /// </summary>
        public static void CopyFileCreatingDirs(string source, string destination, bool overwrite)
        {
            int num = destination.LastIndexOfAny(new char[] { '/', '\\' });
            if (num > 0)
            {
                string path = destination.Remove(num);
                Directory.CreateDirectory(path);
            }
            File.Copy(source, destination, overwrite);
        }

        /// <summary>
        /// Creates destination folders through EnsureDirectory; File.Copy is called without
        /// overwrite, so an existing destination makes it throw.
        /// </summary>
        public static void CopyFile(string source, string destination)
        {
            string directory = GetDirectoryName(destination);
            if (directory.Length > 0)
            {
                EnsureDirectory(directory);
            }
            File.Copy(source, destination);
        }

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// GetComponentsInChildren without arguments skips inactive objects; a null root gives an
        /// empty list, not null.
        /// </summary>
        public static List<T> FindControlNodes<T>(GameObject root) where T: ControlNode
        {
            if (root != null)
            {
                return root.GetComponentsInChildren<T>().ToList<T>();
            }
            return new List<T>();
        }

        /// <summary>
        /// Walks from the type up its base chain, taking each level's declared public and
        /// non-public instance fields, so private fields of base classes are included; Union drops
        /// duplicates, and recursion ends when BaseType is null.
        /// </summary>
        public static IEnumerable<FieldInfo> GetAllInstanceFields(Type type)
        {
            if (type == null)
            {
                return Enumerable.Empty<FieldInfo>();
            }
            BindingFlags bindingAttr = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            return type.GetFields(bindingAttr).Union<FieldInfo>(GetAllInstanceFields(type.BaseType));
        }

        /// <summary>
        /// Null when the key is absent or ParseWebPlayerParams has not filled the map.
        /// </summary>
        public static string GetUrlParam(string key)
        {
            string value;
            if (!urlParams.TryGetValue(key, out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Matches arguments of the form name=value exactly and case-sensitively, e.g. "-level=3"
        /// with name "-level" gives "3"; an argument with a second '=' splits into three parts and
        /// never matches.
        /// </summary>
        public static string GetCommandLineArg(string name)
        {
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            if (commandLineArgs == null)
            {
                return null;
            }
            foreach (string argument in commandLineArgs)
            {
                string[] parts = argument.Split(new char[] { '=' });
                if ((parts.Length == 2) && parts[0].Equals(name))
                {
                    return parts[1];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns everything before the last slash or backslash, e.g. "a/b/c.txt" gives "a/b"; a
        /// separator only at position 0, or none at all, gives an empty string, which callers treat
        /// as no folder to create.
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            int num = path.LastIndexOfAny(new char[] { '/', '\\' });
            if (num > 0)
            {
                return path.Remove(num);
            }
            return string.Empty;
        }

        /// <summary>
        /// Lists files, not folders, recursively unless topLevelOnly, with backslashes turned into
        /// forward slashes; a missing folder logs an error and yields an empty list.
        /// </summary>
        public static IEnumerable<string> ListDirectoryEntries(string path, bool topLevelOnly = false)
        {
            if (!Directory.Exists(path))
            {
                LogError("GetDirectoryContent(" + path + "): Directory does not exist!");
                return new List<string>();
            }
            return CollectFiles(path, topLevelOnly).Select<string, string>(new Func<string, int, string>(NormalizeSlashes));
        }

        /// <summary>
        /// Starts at baseType and steps down whenever a candidate derives from the current pick, so
        /// with A, B : A and C : B the result is C; a candidate on an unrelated branch is passed
        /// over, so with sibling types the result depends on candidate order.
        /// </summary>
        public static Type FindMostDerivedType(Type baseType, IEnumerable<Type> candidates, bool reportAmbiguity)
        {
            Type left = baseType;
            foreach (Type candidate in candidates.Where<Type>(new Func<Type, bool>(baseType.IsAssignableFrom)))
            {
                if (left.IsAssignableFrom(candidate))
                {
                    left = candidate;
                }
                else if (reportAmbiguity && !candidate.IsAssignableFrom(left))
                {
                    string.Format("GetLeafType<{0}>: multiple possible types found: {1}, {2}", baseType.Name, left.Name, candidate.Name);
                }
            }
            return left;
        }

        public static Type FindLeafTypeInAssembly(Type baseType)
        {
            return FindMostDerivedType(baseType, baseType.Assembly.GetTypes(), true);
        }

        /// <summary>
        /// Picks the largest power of 1024 not above the value and rounds to one decimal, e.g. 1536
        /// gives log1024 of about 1.06, index 1, value 1.5, so "1.5kB"; zero and negative counts
        /// use index 0, e.g. "0B".
        /// </summary>
        public static string FormatByteSize(int bytes)
        {
            int num = (bytes > 0) ? Convert.ToInt32(Math.Floor(Math.Log((double) bytes, 1024.0))) : 0;
            double num2 = Math.Round((double) (((double) bytes) / Math.Pow(1024.0, (double) num)), 1);
            return (num2 + ByteSizeUnits[num]);
        }

        public static void SetLoggingEnabled(bool enabled)
        {
            loggingEnabled = enabled;
        }

        /// <summary>
        /// Compares exactly and case-sensitively against every command-line argument, including the
        /// executable path Environment supplies first; always false in a web player.
        /// </summary>
        public static bool HasCommandLineArg(string argument)
        {
            ExactArgMatcher matcher;
            matcher = new ExactArgMatcher {
                Target = argument
            };
            if (Application.isWebPlayer)
            {
                return false;
            }
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            if (commandLineArgs == null)
            {
                return false;
            }
            return commandLineArgs.Any<string>(new Func<string, bool>(matcher.EqualsTarget));
        }

        public static void SetDebugEnabled(bool enabled)
        {
            debugEnabled = enabled;
        }

        /// <summary>
        /// Parses the pair of hex digits starting at each even position, e.g. "0AFF" gives { 0x0A,
        /// 0xFF }; an odd length makes the last Substring call throw ArgumentOutOfRangeException.
        /// </summary>
        public static byte[] HexToBytes(string hex)
        {
            HexByteReader reader;
            reader = new HexByteReader {
                HexText = hex
            };
            return Enumerable.ToArray<byte>(Enumerable.Select<int, byte>(Enumerable.Where<int>(Enumerable.Range(0, reader.HexText.Length), new Func<int, bool>(IsEven)), new Func<int, byte>(reader.ReadByteAt)));
        }

        private static bool IsBatchModeArg(string argument)
        {
            return argument.Equals("-batchmode");
        }

        /// <summary>
        /// Splits the part of Application.srcValue after the first '?' into key=value pairs on
        /// '&amp;' and '=', without URL decoding; e.g. "game.unity3d?a=1&amp;b=2" gives a to 1 and
        /// b to 2. The map is cleared first, and only web players fill it.
        /// </summary>
        public static void ParseWebPlayerParams()
        {
            if (Application.isWebPlayer)
            {
                urlParams.Clear();
                int index = Application.srcValue.IndexOf('?');
                if (index >= 0)
                {
                    string query = Application.srcValue.Substring(index + 1);
                    string[] tuples = query.Split(new char[] { '&' });
                    foreach (string tuple in tuples)
                    {
                        index = tuple.IndexOf('=');
                        if (index < 0)
                        {
                            Fail("could not parse Application.srcValue, tuple '" + tuple + "'");
                        }
                        else
                        {
                            string key = tuple.Substring(0, index);
                            string value = tuple.Substring(index + 1);
                            // A key repeated in the query makes Dictionary.Add throw. Keys end at
                            // the first '=', so a value may contain further '=' characters.
                            urlParams.Add(key, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets group settings override single flags: flag i belongs to group RuntimeFlagsGroup[i],
        /// and that group's state in GsRuntimeGroups sets it true (yL), false (yl) or leaves it as
        /// stored. E.g. RuntimeFlagsGroup { 0, 0, 1 } with group 0 in state yL sets flags 0 and 1
        /// to true.
        /// </summary>
        private static void SyncRuntimeFlags()
        {
            // Missing group data, or a flag array whose length differs from RuntimeFlagsGroup,
            // leaves the flags untouched and only logs; a missing flag array is created with one
            // entry per RuntimeFlagsGroup entry.
            if (((Settings().GsRuntimeGroups == null) || (Settings().RuntimeFlagsGroup == null)) || ((Settings().GsRuntimeFlags != null) && (Settings().GsRuntimeFlags.Length != Settings().RuntimeFlagsGroup.Length)))
            {
                LogError(string.Format("cached settings out of date, open/focus the build dialog for automatic synchronization ({0}, {1}, {2})", (Settings().GsRuntimeGroups != null) ? Settings().GsRuntimeGroups.ToString() : "null", (Settings().RuntimeFlagsGroup != null) ? Settings().RuntimeFlagsGroup.ToString() : "null", (Settings().GsRuntimeFlags != null) ? Settings().GsRuntimeFlags.ToString() : "null"));
            }
            else
            {
                if (Settings().GsRuntimeFlags == null)
                {
                    Settings().GsRuntimeFlags = new bool[Settings().RuntimeFlagsGroup.Length];
                }
                // A group index beyond GsRuntimeGroups leaves that flag as stored and logs one
                // error per such flag.
                for (int i = 0; i < Settings().GsRuntimeFlags.Length; i++)
                {
                    int groupIndex = Settings().RuntimeFlagsGroup[i];
                    if (Settings().GsRuntimeGroups.Length > groupIndex)
                    {
                        switch ((RuntimeGroupState) Settings().GsRuntimeGroups[groupIndex])
                        {
                            case RuntimeGroupState.yL:
                                Settings().GsRuntimeFlags[i] = true;
                                break;

                            case RuntimeGroupState.yl:
                                Settings().GsRuntimeFlags[i] = false;
                                break;
                        }
                    }
                    else
                    {
                        LogError("cached settings out of date, open/focus the build dialog for automatic synchronization (groupIdx > RuntimeGroups.Length)");
                    }
                }
            }
        }

        /// <summary>
        /// Drops files whose full path contains ".svn" anywhere, which also excludes every file
        /// below a .svn folder; such subfolders are still descended into.
        /// </summary>
        private static IEnumerable<string> CollectFiles(string path, bool topLevelOnly)
        {
            List<string> list = Directory.GetFiles(path).Where<string>(new Func<string, bool>(IsNotSvnPath)).ToList<string>();
            if (topLevelOnly)
            {
                return list;
            }
            string[] directories = Directory.GetDirectories(path);
            foreach (string directory in directories)
            {
                list.AddRange(CollectFiles(directory, topLevelOnly));
            }
            return list;
        }

        /// <summary>
        /// Creates missing ancestors first, from the root down, so each Create call has an existing
        /// parent.
        /// </summary>
        private static void CreateDirectoryRecursive(DirectoryInfo directory)
        {
            if (!directory.Exists)
            {
                if (directory.Parent != null)
                {
                    CreateDirectoryRecursive(directory.Parent);
                }
                directory.Create();
            }
        }

        /// <summary>
        /// Produces "time|category|text" and a line break, e.g. "012.345|NETWORK|opening ExitUrl";
        /// the time part appears only when AssetLoader.a() is true, and DEFAULT leaves the category
        /// empty, giving "|text". Exception message, stack trace and ExtraLogAppender output follow
        /// on their own lines.
        /// </summary>
        private static string FormatLogMessage(LogCat category, string text, Exception exception)
        {
            StringBuilder builder = new StringBuilder();
            if (AssetLoader.a())
            {
                builder.Append(RealtimeSeconds().ToString("000.000"));
                builder.Append("|");
            }
            if (category != LogCat.DEFAULT)
            {
                builder.Append(category.ToString());
            }
            builder.Append("|");
            builder.Append(text);
            builder.AppendLine();
            if (exception != null)
            {
                builder.AppendLine(exception.Message);
                builder.AppendLine(exception.StackTrace);
            }
            if (ExtraLogAppender != null)
            {
                builder.AppendLine(ExtraLogAppender());
            }
            return builder.ToString();
        }

        private static string PersistentDataPath()
        {
            return Application.persistentDataPath;
        }

        /// <summary>
        /// Build targets with no platform group, such as DashboardWidget, log an error and count as
        /// standalone.
        /// </summary>
        private static MagicPlatform ToMagicPlatform(MagicBuildTarget target)
        {
            switch (target)
            {
                case MagicBuildTarget.WebPlayer:
                case MagicBuildTarget.WebPlayerStreamed:
                    return MagicPlatform.WEBPLAYER;

                case MagicBuildTarget.StandaloneOSXIntel:
                case MagicBuildTarget.StandaloneWindows:
                case MagicBuildTarget.StandaloneLinux:
                    return MagicPlatform.STANDALONE;

                case MagicBuildTarget.iPhone:
                case MagicBuildTarget.Android:
                    return MagicPlatform.MOBILE;
            }
            LogError("unexpected MagicBuildTarget " + target);
            return MagicPlatform.STANDALONE;
        }

        /// <summary>
        /// Renders arrays as ElementType[n]{...}, other collections with their full type name,
        /// enums by name, types outside System namespaces as {field=value, ...} over public fields,
        /// and everything else with ToString; at maxDepth it returns "...", which also stops cyclic
        /// references.
        /// </summary>
        private static string DumpObject(object value, int depth, int maxDepth)
        {
            if (depth == maxDepth)
            {
                return "...";
            }
            if (value == null)
            {
                return "null";
            }
            Type type = value.GetType();
            StringBuilder builder = new StringBuilder();
            if (value is Array)
            {
                Array array = value as Array;
                Type elementType = type.GetElementType();
                Assert(elementType != null);
                builder.Append(elementType.Name);
                builder.Append("[" + array.Length + "]");
                builder.Append("{");
                for (int i = 0; i < array.Length; i++)
                {
                    if (i != 0)
                    {
                        builder.Append(", ");
                    }
                    object element = array.GetValue(i);
                    builder.Append(DumpObject(element, depth + 1, maxDepth));
                }
                builder.Append("}");
                return builder.ToString();
            }
            // Dictionaries land here; their KeyValuePair entries sit in a System namespace and so
            // print through ToString as [key, value].
            if (value is ICollection)
            {
                ICollection collection = (ICollection) value;
                builder.Append(type.ToString());
                builder.Append("[" + collection.Count + "]");
                builder.Append("{");
                bool first = true;
                foreach (object item in collection)
                {
                    if (!first)
                    {
                        builder.Append(", ");
                    }
                    first = false;
                    builder.Append(DumpObject(item, depth + 1, maxDepth));
                }
                builder.Append("}");
                return builder.ToString();
            }
            if (value is Enum)
            {
                return value.ToString();
            }
            // Strings and primitives live in System and fall through to ToString; only other types
            // are expanded field by field.
            if ((type.Namespace == null) || !type.Namespace.StartsWith("System"))
            {
                builder.Append(type.ToString());
                builder.Append("{");
                bool firstField = true;
                foreach (FieldInfo info in type.GetFields().Where<FieldInfo>(new Func<FieldInfo, bool>(IsPublicField)))
                {
                    if (!firstField)
                    {
                        builder.Append(", ");
                    }
                    firstField = false;
                    builder.Append(info.Name + "=" + DumpObject(info.GetValue(value), depth + 1, maxDepth));
                }
                builder.Append("}");
                return builder.ToString();
            }
            return value.ToString();
        }

        /// <summary>
        /// Any platform not listed, including the editors, logs an error and maps to
        /// StandaloneWindows.
        /// </summary>
        private static MagicBuildTarget ToBuildTarget(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.OSXPlayer:
                    return MagicBuildTarget.StandaloneOSXIntel;

                case RuntimePlatform.WindowsPlayer:
                    return MagicBuildTarget.StandaloneWindows;

                case RuntimePlatform.LinuxPlayer:
                    return MagicBuildTarget.StandaloneLinux;

                case RuntimePlatform.OSXDashboardPlayer:
                    return MagicBuildTarget.DashboardWidget;

                case RuntimePlatform.OSXWebPlayer:
                case RuntimePlatform.WindowsWebPlayer:
                    return MagicBuildTarget.WebPlayer;

                case RuntimePlatform.IPhonePlayer:
                    return MagicBuildTarget.iPhone;

                case RuntimePlatform.XBOX360:
                    return MagicBuildTarget.XBOX360;

                case RuntimePlatform.PS3:
                    return MagicBuildTarget.PS3;

                case RuntimePlatform.Android:
                    return MagicBuildTarget.Android;

                case RuntimePlatform.NaCl:
                    return MagicBuildTarget.NaCl;
            }
            LogError("Global.BuildTarget invalid, platform=" + Application.platform);
            return MagicBuildTarget.StandaloneWindows;
        }

        /// <summary>
        /// Takes an index so it fits the Select overload that passes each element's position.
        /// </summary>
        private static string NormalizeSlashes(string path, int index)
        {
            return path.Replace('\\', '/');
        }

        private static bool IsEven(int value)
        {
            return ((value % 2) == 0);
        }

        private static bool IsNotSvnPath(string path)
        {
            return !path.Contains(".svn");
        }

        private static bool IsPublicField(FieldInfo field)
        {
            return field.IsPublic;
        }

        /// <summary>
        /// Signature for ExtraLogAppender: returns the text appended to each formatted log message.
        /// </summary>
        public delegate string ExtraLogAppender2();

        /// <summary>
        /// Holds the argument HasCommandLineArg compares against, so a method group can be passed
        /// to Any.
        /// </summary>
        private sealed class ExactArgMatcher
        {
            internal string Target;

            internal bool EqualsTarget(string argument)
            {
                return argument.Equals(this.Target);
            }
        }

        /// <summary>
        /// Holds the hex text so ReadByteAt can parse the two digits starting at a given index in
        /// base 16.
        /// </summary>
        private sealed class HexByteReader
        {
            internal string HexText;

            internal byte ReadByteAt(int index)
            {
                return Convert.ToByte(this.HexText.Substring(index, 2), 0x10);
            }
        }

        /// <summary>
        /// Holds the dialog's per-subtarget flags; IsSubtargetEnabled reads the flag at a name's
        /// position, so the name list and flag array must have the same length, as DataPath checks
        /// before using it.
        /// </summary>
        private sealed class AndroidSubtargetFilter
        {
            internal bool[] EnabledSubtargets;

            internal bool IsSubtargetEnabled(string subtarget, int index)
            {
                return this.EnabledSubtargets[index];
            }
        }
    }
}
