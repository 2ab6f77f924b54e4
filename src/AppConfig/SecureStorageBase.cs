/*
 * Turns objects and strings into stored text and back, leaving the storage itself to the three
 * abstract members that a subclass implements per key. Objects go through ProtoBuf and strings
 * through UTF-8. Both are then XOR-encrypted with XorCipher and Base64-encoded before
 * SaveObject(key, value), and the load path reverses this after ReadValue. On Android the cipher
 * key comes from the device's unique identifier, so values stored there read back correctly only
 * on that device. Load failures are logged and returned as null, except for non-format errors in
 * LoadString.
 */
using System;
using System.IO;
using System.Text;
using App.Configuration;
using App.Core;
using UnityEngine;
using ProtoBuf;

namespace AppConfig {

    public abstract class SecureStorageBase {
        public abstract void SerializeObject(string key);
        public abstract string ReadValue(string key);
        public abstract void SaveObject(string key, string value);
        
        /// <summary>
        /// The constructor replaces this initial cipher in every case.
        /// </summary>
        XorCipher mSecureFormatter = new XorCipher(Encoding.ASCII.GetBytes(SystemInfo.deviceUniqueIdentifier));

        protected SecureStorageBase()
        {
            // On Android the key bytes come from the device identifier; on every other platform a
            // fixed literal is used.
            if (Application.platform == RuntimePlatform.Android) {
                mSecureFormatter = new XorCipher(Encoding.ASCII.GetBytes(SystemInfo.deviceUniqueIdentifier));
                return;
            }
            XorCipher secureFormatter = new XorCipher(Encoding.ASCII.GetBytes("REPLACE_WITH_STORAGE_KEY"));
            mSecureFormatter = secureFormatter;
        }
        
        /// <summary>
        /// Reverses SerializeObject&lt;T&gt;: it decodes Base64, decrypts from offset 0, then
        /// deserializes with ProtoBuf. Any exception, such as one from invalid Base64, is logged
        /// together with its inner exception's message and yields null.
        /// </summary>
        public T Deserialize<T>(string value) where T : class {
            try {
                byte[] data = Convert.FromBase64String(value);
                byte[] decoded = mSecureFormatter.Decrypt(data, 0);
                MemoryStream stream = new MemoryStream(decoded);
                return Serializer.Deserialize<T>(stream);
            } catch (Exception ex) {
                Global.LogErrorWithException(string.Format("SecureStorage.Deserialize<{0}>: deserialization failed:", typeof(T).Name), ex, null);
                if (ex.InnerException != null) {
                    Global.LogError("InnerException:\n" + ex.InnerException.Message, null);
                }
                return default(T);
            }
        }

        /// <summary>The stored value of the key as it was saved (the billing managers' name for ReadValue).</summary>
        public string GetString(string key) { return this.ReadValue(key); }

        /// <summary>
        /// A missing key (ReadValue returning null) returns null without logging; anything present
        /// goes to Deserialize&lt;T&gt;.
        /// </summary>
        public T LoadObject<T>(string key) where T : class {
            string value = this.ReadValue(key);
            if (value == null) {
                return default(T);
            }
            return this.Deserialize<T>(value);
        }

        /// <summary>
        /// Null and empty values both read as null. Only the FormatException from bad Base64 is
        /// caught; other exceptions reach the caller.
        /// </summary>
        public string LoadString(string key) {
            try {
                string value = this.ReadValue(key);
                if (string.IsNullOrEmpty(value)) {
                    return null;
                }
                byte[] data = Convert.FromBase64String(value);
                byte[] decoded = mSecureFormatter.Decrypt(data, 0);
                return Encoding.UTF8.GetString(decoded);
            } catch (FormatException ex) {
                Global.LogErrorWithException("LoadString failed", ex, null);
                return null;
            }
        }

        /// <summary>
        /// A call with T inferred as string still binds to the abstract SaveObject(string, string),
        /// because C# prefers the non-generic overload, so that call stores the raw text.
        /// Save&lt;T&gt; names the type argument and so always takes this encoding path.
        /// </summary>
        public void SaveObject<T>(string key, T value) {
            string serialized = this.SerializeObject<T>(value);
            this.SaveObject(key, serialized);
        }

        /// <summary>
        /// Counterpart of LoadString: UTF-8 bytes are encrypted, Base64-encoded and handed to the
        /// subclass's SaveObject.
        /// </summary>
        public void SaveString(string key, string value) {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            byte[] encoded = mSecureFormatter.Encrypt(bytes, 0);
            this.SaveObject(key, Convert.ToBase64String(encoded));
        }

        /// <summary>
        /// Returns the Base64 text of the encrypted ProtoBuf bytes without storing it;
        /// SaveObject&lt;T&gt; is what stores the result.
        /// </summary>
        public string SerializeObject<T>(T value) {
            using (MemoryStream memoryStream = new MemoryStream()) {
                Serializer.Serialize<T>(memoryStream, value);
                byte[] data = memoryStream.ToArray();
                byte[] encoded = mSecureFormatter.Encrypt(data, 0);
                return Convert.ToBase64String(encoded);
            }
        }

        // --- the economy manager's names for LoadObject/SaveObject/SerializeObject(key) ---
        public T Load<T>(string key) where T : class { return this.LoadObject<T>(key); }

        public void Save<T>(string key, T value) { this.SaveObject<T>(key, value); }

        /// <summary>Drops what is stored under the key.</summary>
        public void Remove(string key) { this.SerializeObject(key); }
    }

}
