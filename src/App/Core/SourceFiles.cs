/*
 * Gives one interface for reading configuration data as bytes or text from a location string. The
 * backing store can be an in-memory array, a file on disk, an asset bundle, or Unity's Resources
 * folder. Each source stores Location and LogErrors from its constructor. On failure the file,
 * bundle and resource sources return null, logging only when LogErrors is set. Callers therefore
 * check for null instead of catching exceptions, except where a library call throws on its own.
 */
namespace App.Core {
    using System;
    using System.IO;
    using UnityEngine;
    using System.Text;

    public abstract class DataSource {
        /// <summary>
        /// The default is always replaced by the constructor argument.
        /// </summary>
        public bool LogErrors = true;
        public string Location;
        public abstract byte[] GetBytes();
        public abstract string GetText();
        protected DataSource(string path, bool shallLogWarning) {
            this.Location = path;
            this.LogErrors = shallLogWarning;
        }
    }

    public class MemoryDataSource : DataSource {
        private byte[] data;
        public MemoryDataSource(string path, byte[] data, bool shallLogWarning) : base(path, shallLogWarning) {
            this.data = data;
        }

        public override byte[] GetBytes() {
            return data;
        }

        public override string GetText() {
            // Decodes as UTF-8 without trying to detect other encodings.
            return Encoding.UTF8.GetString(data);
        }
    }

    public class FileDataSource : DataSource {

        public FileDataSource(string path, bool shallLogWarning) : base(path, shallLogWarning) {
        }

        public override byte[] GetBytes() {
            byte[] data = Global.ReadFileBytes(new FileInfo(Location));
            // A null result is logged only when LogErrors is set, and it is returned either way.
            if(data == null && LogErrors) Global.LogError("failed to read file '" + Location + "'", null);
            return data;
        }

        public override string GetText() {
            try {
                // FileShare.ReadWrite lets the read go ahead while another process has the file
                // open for writing. StreamReader detects a byte-order mark and otherwise reads
                // UTF-8.
                using(FileStream stream = File.Open(Location, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    using(StreamReader reader = new StreamReader(stream)) {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch(Exception e) {
                // Logs the inner exception when there is one, then returns null instead of
                // rethrowing.
                if(LogErrors) Global.LogErrorWithException("Failed to load " + Location, e.InnerException ?? e, null);
                return null;
            }
        }
    }

    public class AssetBundleDataSource : DataSource {
        /// <summary>
        /// Passed to AssetBundleManager as the owner of the loaded asset.
        /// </summary>
        private MagicBehaviour requestor;
        public AssetBundleDataSource(string path, bool shallLogWarning, MagicBehaviour requestor) : base(path, shallLogWarning) {
            this.requestor = requestor;
        }

        public override byte[] GetBytes() {
            TextAsset ta = readTextAsset();
            if(ta == null) return null;
            return ta.bytes;
        }

        public override string GetText() {
            TextAsset ta = readTextAsset();
            if(ta == null) return null;
            return ta.text;
        }

        private TextAsset readTextAsset() {
            // The `as` cast means an asset that is not a TextAsset also yields null.
            TextAsset ta = AssetBundleManager.LoadAssetForOwner(requestor, Location) as TextAsset;
            if(ta == null) {
                if(LogErrors) {
                    Global.LogError("AssetBundleManager failed to load '" + Location + "'", null);
                    return null;
                }
                else {
                    return null;
                }
            }
            return ta;
        }
    }
    public class ResourceDataSource : DataSource {
        public ResourceDataSource(string path, bool shallLogWarning) : base(path, shallLogWarning) {
        }

        public override byte[] GetBytes() {
            TextAsset ta = readTextAsset();
            if(ta == null) return null;
            return ta.bytes;
        }

        public override string GetText() {
            TextAsset ta = readTextAsset();
            if(ta == null) return null;
            return ta.text;
        }

        private TextAsset readTextAsset() {
            // Resources.Load wants a path relative to the Resources folder and without an
            // extension. Example: "Assets/Resources/Config/items.json" becomes "Config/items".
            if(!Location.StartsWith("Assets/Resources/")) {
                if(LogErrors) {
                    Global.LogError("can not load '" + Location + "' from Resources, path does not start with 'Assets/Resources/'", null);
                }
                return null;
            }
            string p = Location.Substring("Assets/Resources/".Length);
            int iDot = p.LastIndexOf('.');
            // iDot > 0 keeps a name that begins with a dot intact.
            if(iDot > 0) {
                p = p.Remove(iDot);
            }
            // Unlike the prefix check, a failed load returns null without logging.
            TextAsset ta = Resources.Load(p) as TextAsset;
            return ta;
        }
    }
}
