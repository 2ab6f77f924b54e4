// Stand-in for the store's licence service behind the game's LicenseForwarder plug-in: the licence server ALWAYS
// refuses. It answers Init with the app's version code and each CheckLicense with NOT_LICENSED, signed with its own
// RSA key (PublicKey, in the store's base64 X.509 form) over "code|nonce|package|version|user|timestamp".
using System;
using System.Security.Cryptography;
using System.Text;

namespace Plugins
{
    public class LicenseForwarder : JavaPlugin
    {
        public const int NOT_LICENSED = 1;

        public string VersionCode = "1";

        private readonly RSA key = RSA.Create(2048);

        private string package;

        protected override string Receiver { get { return "LicensePluginManager"; } }

        /// <summary>The server's public key as the store hands it to the developer (base64 SubjectPublicKeyInfo).</summary>
        public string PublicKey { get { return Convert.ToBase64String(key.ExportSubjectPublicKeyInfo()); } }

        protected override void Answer(string methodName, string[] args)
        {
            switch (methodName)
            {
                case "Init":
                    package = args[0];
                    Send("init", VersionCode);
                    break;
                case "CheckLicense":
                    string data = NOT_LICENSED + "|" + args[0] + "|" + package + "|" + VersionCode + "|device-user|" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    byte[] signature = key.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                    Send("data", NOT_LICENSED.ToString(), data, Convert.ToBase64String(signature));
                    break;
            }
        }
    }
}
