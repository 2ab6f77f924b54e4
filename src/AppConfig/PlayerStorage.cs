/*
 * Keeps each string value under its key in two places: a file named after the key (skipped on the
 * web player platform) and PlayerPrefs (skipped in the editor). Saving writes both places. Reading
 * tries the file first and falls back to PlayerPrefs only outside the editor. Removal through
 * SerializeObject writes an empty byte array to the file and deletes the PlayerPrefs key.
 * Deserialize maps a key to its file path.
 */
using System.IO;
using System.Text;
using App.Core;
using UnityEngine;

namespace AppConfig {
    public class PlayerStorage : SecureStorageBase {
        public PlayerStorage() {
        }

        public override void SerializeObject(string key) {
            if (Global.CurrentPlatform() != ApplicationPlatform.WEBPLAYER) {
                Global.WriteFile2(this.Deserialize(key), new ASCIIEncoding().GetBytes(string.Empty));
            }

            if (!Application.isEditor) {
                PlayerPrefs.DeleteKey(key);
            }
        }

        public override string ReadValue(string key) {
            if (Global.CurrentPlatform() != ApplicationPlatform.WEBPLAYER) {
                FileInfo fileInfo = new FileInfo(Deserialize(key));
                byte[] content = Global.ReadFileBytes(fileInfo);
                if (content != null) {
                    // ASCII decoding matches the ASCII encoding in SaveObject; values written
                    // through the base class helpers are Base64 text, which ASCII holds without
                    // loss.
                    return new ASCIIEncoding().GetString(content);
                }
            }

            // In the editor PlayerPrefs is never written or read here, so a missing file yields
            // null.
            if (Application.isEditor) {
                return null;
            }
            if (!PlayerPrefs.HasKey(key)) {
                return null;
            }
            return PlayerPrefs.GetString(key);
        }

        public override void SaveObject(string key, string value) {
            if (Global.CurrentPlatform() != ApplicationPlatform.WEBPLAYER) {
                byte[] bytes = new ASCIIEncoding().GetBytes(value);
                Global.WriteFile2(Deserialize(key), bytes);
            }

            if (!Application.isEditor) {
                PlayerPrefs.SetString(key, value);
            }
        }

        public string Deserialize(string key) {
            // In the editor with the web player platform selected, the key itself is used as a
            // relative path instead of a path under DataPath.
            if (Application.isEditor && Global.CurrentMagicPlatform() == MagicPlatform.WEBPLAYER) {
                return key;
            }
            return Global.DataPath() + "/" + key;
        }
    }

}
