// Stand-in for the Unity engine (UnityEngine.dll): the parts that the game's framework (RootNode, the control
// tree, configuration, storage and asset loading) calls. WWW reads file:// URLs from disk and answers other
// URLs with an error; asset bundles hold the files of a folder; levels load as named scenes, built from the
// scene's data file when there is one (SceneFile.cs); the bundles that LoadFromCacheOrDownload downloaded are kept
// in Unity's cache (Caching) under the persistent data;
// cameras and audio listeners keep what is set on them; SystemInfo values are plain settable values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static partial class Debug
    {
        /// <summary>True for a development build; the stand-in runs as a release build unless set.</summary>
        public static bool isDebugBuild { get; set; }

        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message, Object context) { LogError(message); }
    }

    public static partial class Application
    {
        private static string loadedLevel = "";

        public static bool isWebPlayer { get { return platform == RuntimePlatform.OSXWebPlayer || platform == RuntimePlatform.WindowsWebPlayer; } }
        public static bool isPlaying { get { return true; } }
        public static string srcValue { get; set; } = "";
        public static string temporaryCachePath { get { return Path.Combine(Path.GetTempPath(), "SkiGame"); } }
        public static bool isLoadingLevel { get; private set; }
        /// <summary>The URL that a web player was loaded from; empty for the other players.</summary>
        public static string absoluteURL { get; set; } = "";
        public static string loadedLevelName { get { return loadedLevel; } }

        /// <summary>Whether the engine has the Pro features (asynchronous level loading); settable, off by default.</summary>
        public static bool proLicense { get; set; }
        public static bool HasProLicense() { return proLicense; }

        /// <summary>The last URL that the game asked the system to open (each one is logged, as the system's browser would show it).</summary>
        public static string openedUrl { get; private set; }
        public static void OpenURL(string url) { openedUrl = url; Debug.Log("Application.OpenURL " + url); }

        public static void LoadLevel(string name) { loadedLevel = name; SceneFile.DestroyLoaded(); SceneFile.Build(name); }
        public static void LoadLevelAdditive(string name) { loadedLevel = name; SceneFile.Build(name); }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            loadedLevel = name;
            SceneFile.DestroyLoaded();
            SceneFile.Build(name);
            return new AsyncOperation();
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            loadedLevel = name;
            SceneFile.Build(name);
            return new AsyncOperation();
        }
    }

    public static partial class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = "standin-device-0001";
        public static string deviceModel { get; set; } = "Stand-in PC";
        public static string deviceName { get; set; } = "standin";
        public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();
        public static int systemMemorySize { get; set; } = 4096;
        public static int graphicsMemorySize { get; set; } = 512;
        public static string graphicsDeviceName { get; set; } = "Stand-in GPU";
        public static int processorCount { get; set; } = Environment.ProcessorCount;
        public static string processorType { get; set; } = "Stand-in CPU";
        public static string graphicsDeviceVendor { get; set; } = "Stand-in";
        public static int graphicsDeviceID { get; set; }
        public static int graphicsDeviceVendorID { get; set; }
        public static string graphicsDeviceVersion { get; set; } = "Stand-in 1.0";
        public static int graphicsShaderLevel { get; set; } = 30;
        public static bool supportsShadows { get; set; } = true;
        public static bool supportsRenderTextures { get; set; } = true;
        public static bool supportsImageEffects { get; set; } = true;
    }

    /// <summary>A running load; the stand-in's loads finish at once.</summary>
    public partial class AsyncOperation : YieldInstruction
    {
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public bool allowSceneActivation { get; set; } = true;
    }

    /// <summary>An asset bundle: the files of a folder, loaded by name (images as Texture2D, other files as TextAsset).</summary>
    public partial class AssetBundle : Object
    {
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public AssetBundle(IDictionary<string, byte[]> files)
        {
            foreach (KeyValuePair<string, byte[]> kv in files) this.files[kv.Key] = kv.Value;
        }

        public Object mainAsset { get { return null; } }

        public bool Contains(string name) { return files.ContainsKey(name) || Find(name) != null; }

        public Object Load(string name)
        {
            string key = Find(name);
            if (key != null && Array.IndexOf(Resources.ImageExtensions, Path.GetExtension(key).ToLowerInvariant()) >= 0) return new Texture2D(0, 0) { name = Path.GetFileNameWithoutExtension(key) };  // an image is a texture, as Resources.Load gives it
            return key == null ? null : new TextAsset(Path.GetFileNameWithoutExtension(key), files[key]);
        }

        public Object Load(string name, Type type) { return Load(name); }

        public void Unload(bool unloadAllLoadedObjects) { files.Clear(); }

        private string Find(string name)
        {
            if (files.ContainsKey(name)) return name;
            foreach (string key in files.Keys)
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(key), name, StringComparison.OrdinalIgnoreCase)) return key;
            }
            return null;
        }
    }

    /// <summary>A download. file:// URLs read the file (a folder becomes an asset bundle); other URLs fail with an error.</summary>
    public partial class WWW : IDisposable
    {
        private readonly byte[] data;
        private readonly string folder;

        public WWW(string url)
        {
            this.url = url;
            if (url != null && url.StartsWith("file://"))
            {
                string path = Uri.UnescapeDataString(url.Substring("file://".Length));
                int query = path.IndexOf('?');
                if (query >= 0) path = path.Remove(query);
                if (File.Exists(path)) data = File.ReadAllBytes(path);
                else if (Directory.Exists(path)) folder = path;
                else error = "Couldn't open file " + path;
            }
            else if (url != null && url.StartsWith("http://"))
            {
                data = Http(url);
            }
            else
            {
                error = "Could not resolve host: " + url;
            }
        }

        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public byte[] bytes { get { return data ?? new byte[0]; } }
        public string text { get { return data == null ? "" : Encoding.UTF8.GetString(data); } }

        public AssetBundle assetBundle
        {
            get
            {
                if (folder == null) return FromArchive(data);
                var files = new Dictionary<string, byte[]>();
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    files[file.Substring(folder.Length).TrimStart('/', '\\').Replace('\\', '/')] = File.ReadAllBytes(file);
                return new AssetBundle(files);
            }
        }

        public void Dispose() { }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? ""); }

        private WWW(string url, byte[] data) { this.url = url; this.data = data; }

        /// <summary>The url+version from the cache when it was downloaded before (no download), else downloaded and kept there.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            if (Caching.IsVersionCached(url, version)) return new WWW(url, File.ReadAllBytes(Caching.FileOf(url, version)));
            var www = new WWW(url);
            if (www.error == null && www.data != null) Caching.MarkCached(url, version, www.data);
            return www;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
    }

    public static partial class Screen
    {
        private static Resolution[] resolutionList = { new Resolution { width = 800, height = 600, refreshRate = 60 },
            new Resolution { width = 1024, height = 768, refreshRate = 60 }, new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 } };

        public static bool fullScreen { get; set; }

        /// <summary>The resolutions that the display offers (settable).</summary>
        public static Resolution[] resolutions { get { return (Resolution[])resolutionList.Clone(); } set { resolutionList = value ?? new Resolution[0]; } }

        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    /// <summary>Unity's cache of downloaded asset bundles, kept in the device's storage: one file per url+version under
    /// the persistent data's UnityCache folder, there on the next start.</summary>
    public static partial class Caching
    {
        private static string Folder { get { return Path.Combine(Application.persistentDataPath, "UnityCache"); } }

        internal static string FileOf(string url, int version) { return Path.Combine(Folder, Uri.EscapeDataString(url) + "#" + version); }
        public static bool IsVersionCached(string url, int version) { return File.Exists(FileOf(url, version)); }
        internal static void MarkCached(string url, int version, byte[] data) { Directory.CreateDirectory(Folder); File.WriteAllBytes(FileOf(url, version), data); }
        public static bool CleanCache() { if (Directory.Exists(Folder)) Directory.Delete(Folder, true); return true; }
    }

    public partial class Camera : Behaviour
    {
        private float? aspectOverride;

        public float aspect
        {
            get { return aspectOverride ?? (Screen.height == 0 ? 1f : (float)Screen.width / Screen.height); }
            set { aspectOverride = value; }
        }

        public void ResetAspect() { aspectOverride = null; }
    }

    public partial class AudioListener : Behaviour
    {
    }

    public partial class Component
    {
        public Camera camera { get { return GetComponent<Camera>(); } }
    }

    public partial class GameObject
    {

        public T GetComponentInChildren<T>() where T : Component
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>The components of type T on this object and its descendants, depth first.</summary>
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            var found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject o, List<T> found) where T : Component
        {
            foreach (Component c in o.components) { var t = c as T; if (t != null) found.Add(t); }
            foreach (Transform child in o.transform.children) Collect(child.gameObject, found);
        }

        /// <summary>The first active GameObject with the given name, or null.</summary>
        public static GameObject Find(string name)
        {
            foreach (MonoBehaviour b in EngineLoop.Behaviours)
                if (b.gameObject.name == name && b.gameObject.activeInHierarchy) return b.gameObject;
            return EngineLoop.FindSceneObject(name);
        }
    }

    public partial class Object
    {
        /// <summary>As in Unity, an object tests true while it is alive (not null and not destroyed; a behaviour tests false
        /// from the start of its destruction, so the lists that its OnDisable hands it to drop it).</summary>
        public static implicit operator bool(Object o)
        {
            if (ReferenceEquals(o, null) || o.dead) return false;
            var b = o as MonoBehaviour;
            return ReferenceEquals(b, null) || !b.destroyed;
        }

        /// <summary>As in Unity, a destroyed object (once its OnDisable and OnDestroy have run) compares equal to null.</summary>
        public static bool operator ==(Object x, Object y)
        {
            if (ReferenceEquals(x, null)) return ReferenceEquals(y, null) || y.dead;
            if (ReferenceEquals(y, null)) return x.dead;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public override bool Equals(object other) { return base.Equals(other); }

        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>The live behaviours of the given type (of GameObject: the active game objects, as the ad manager finds its slots).</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            if (type == typeof(GameObject)) return EngineLoop.ActiveGameObjects();
            List<Component> found = EngineLoop.AllComponents(type);
            var result = (Object[])Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return result;
        }
    }

    public static partial class EngineLoop
    {
        internal static IEnumerable<MonoBehaviour> Behaviours { get { return behaviours.ToArray(); } }
    }
}
