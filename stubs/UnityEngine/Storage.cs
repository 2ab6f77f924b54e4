// Stand-in for the Unity engine (UnityEngine.dll): the player's files. PlayerPrefs is a file in
// Application.persistentDataPath; Resources reads the files under Assets/Resources/ of the project
// (Application.dataPath is the project's Assets folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static partial class Application
    {
        private static string dataPathField;
        private static string persistentDataPathField;

        /// <summary>The project's Assets folder: GAME_ASSETS, or the Assets folder beside Game.sln above the program.</summary>
        public static string dataPath
        {
            get
            {
                if (dataPathField != null) return dataPathField;
                string env = Environment.GetEnvironmentVariable("GAME_ASSETS");
                if (!string.IsNullOrEmpty(env)) return dataPathField = Path.GetFullPath(env);
                for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
                {
                    if (File.Exists(Path.Combine(dir, "Game.sln"))) return dataPathField = Path.Combine(dir, "Assets");
                }
                return dataPathField = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
            }
            set { dataPathField = value; }
        }

        /// <summary>Where the player keeps its files between runs: GAME_PERSISTENT, or the user's local data folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (persistentDataPathField == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_PERSISTENT");
                    persistentDataPathField = !string.IsNullOrEmpty(env) ? env
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SkiGame");
                }
                Directory.CreateDirectory(persistentDataPathField);
                return persistentDataPathField;
            }
            set
            {
                persistentDataPathField = value;
                PlayerPrefs.Reload();
            }
        }
    }

    /// <summary>Unity's key-value settings, kept in the file PlayerPrefs.txt (one "key\ttype\tvalue" a line).</summary>
    public static partial class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        internal static void Reload() { values = null; }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                }
                return values;
            }
        }

        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        private static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            string v;
            int i;
            return Values.TryGetValue(key, out v) && int.TryParse(v, out i) ? i : defaultValue;
        }

        /// <summary>Writes the settings to their file (Unity also saves on quit).</summary>
        public static void Save()
        {
            var lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in Values) lines.Add(Escape(kv.Key) + "\t" + Escape(kv.Value));
            File.WriteAllLines(FilePath, lines, Encoding.UTF8);
        }
    }

    public partial class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(string name, byte[] data)
        {
            this.name = name;
            this.data = data;
        }

        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
    }

    public static partial class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".xml", ".bytes", ".mxml", ".json", ".csv", ".html" };
        internal static readonly string[] ImageExtensions = { ".png", ".jpg", ".tga", ".psd" };
        private static readonly string[] FontExtensions = { ".ttf", ".otf" };
        private static readonly string[] AudioExtensions = { ".mp3", ".ogg", ".wav" };

        /// <summary>Loads Assets/Resources/PATH.* (path without its extension): text files as TextAsset, images as Texture2D, fonts as Font, sounds as AudioClip; null when absent.</summary>
        public static Object Load(string path)
        {
            string root = Path.Combine(Application.dataPath, "Resources");
            string dir = Path.GetDirectoryName(Path.Combine(root, path));
            string name = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir, name + ".*"))
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (Path.GetFileNameWithoutExtension(file) != name) continue;
                if (Array.IndexOf(TextExtensions, ext) >= 0) return new TextAsset(name, File.ReadAllBytes(file));
                // An image comes back as an empty 0-by-0 texture carrying only the file's name,
                // with its pixels never read, unlike Unity, which loads the image into the
                // texture.
                if (Array.IndexOf(ImageExtensions, ext) >= 0) return new Texture2D(0, 0) { name = name };
                // A font likewise comes back as a new Font with only the file's name set and its
                // file never read, unlike Unity, which loads the font's data.
                if (Array.IndexOf(FontExtensions, ext) >= 0) return new Font { name = name };
                if (Array.IndexOf(AudioExtensions, ext) >= 0) return new AudioClip(name, 1f); // the blank placeholder sounds play for a second
            }
            return null;
        }

        /// <summary>
        /// The body is empty in this stub, so nothing is released, unlike Unity, which unloads the
        /// given asset from memory.
        /// </summary>
        public static void UnloadAsset(Object asset) { }
    }
}
