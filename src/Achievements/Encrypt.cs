/*
 * Reads an encrypted file fully into memory and decrypts it, and encrypts or decrypts byte arrays,
 * all with one shared static cipher instance. The read path runs OpenDecryptedStream to
 * ReadEncryptedFileBytes to DecryptBytes, and the returned stream wraps the decrypted buffer.
 * Calls to the two methods marked Conditional("UNITY_EDITOR") are left out of builds where that
 * symbol is not defined.
 */
namespace Achievements
{
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Xml;
    using App.Core;

    public class EncryptedFile
    {
        /// <summary>
        /// Built once from a fixed UTF-8 key and used by every method here, so encryption and
        /// decryption in this class always share one key.
        /// </summary>
        private static readonly App.Configuration.XorCipher Encryptor = new App.Configuration.XorCipher(Encoding.UTF8.GetBytes("XOR_KEY_PLACEHOLDER"));

        public static System.IO.Stream OpenDecryptedStream(string fileName)
        {
            // The whole file is read and decrypted before the stream is created, so the caller
            // gets an in-memory stream positioned at the start.
            byte[] buffer = ReadEncryptedFileBytes(new FileInfo(fileName));

            MemoryStream memoryStream = new MemoryStream(buffer);
            return memoryStream;
        }

        public static byte[] DecryptBytes(byte[] encrypted)
        {
            byte[] decryptedData = EncryptedFile.Encryptor.Decrypt(encrypted, 0);
            return decryptedData;
        }

        public static byte[] ReadEncryptedFileBytes(FileInfo fileInfo)
        {
            byte[] fileContent = Global.ReadFileBytes(fileInfo);
            Global.Assert(fileContent != null);
            return DecryptBytes(fileContent);
        }

        [Conditional("UNITY_EDITOR")]
        public static void SaveDocumentPlaintext(XmlDocument encryptedDocument, string fileName)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);

            encryptedDocument.Save(sw);
            sw.Close();

            string writeString = sb.ToString();
            UTF8Encoding localEncoding = new UTF8Encoding();
            byte[] data = localEncoding.GetBytes(writeString);
        }

        [Conditional("UNITY_EDITOR")]
        public static void WriteEncryptedFile(byte[] data, FileInfo fileInfo)
        {
            // Encrypts with the shared cipher, then writes the result to the file's full path.
            byte[] rbEncrypted = EncryptedFile.Encryptor.Encrypt(data, 0);
            Global.WriteFile2(fileInfo.FullName, rbEncrypted);
        }

        public static byte[] EncryptBytes(byte[] plainText)
        {
            byte[] encryptedData = EncryptedFile.Encryptor.Encrypt(plainText, 0);
            return encryptedData;
        }
    }
}
