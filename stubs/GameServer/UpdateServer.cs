// Stand-in for the game's update server (not rebuilt): the version history of the package that the client asks for
// (/versions/GAME/TARGET/PACKAGE/_PACKAGE.txt.bin), as the build steps write it (Achievements.VersionHistory: a first
// version with the package's bundles of the assets' AppSectionPackages.xml, then one version per later build), encrypted
// as the client reads it (EncryptedFile); and the bundles that the history names (.../_vN/NAME.unity3d): the archive of
// the bundle's index and the files it names in the assets' precached bundles.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Achievements;

namespace GameServer
{
    public sealed class UpdateServer
    {
        /// <summary>The later builds, one version each: "main" (the main bundle changed, mandatory) or a bundle's name (a
        /// newer revision of that bundle, optional).</summary>
        public readonly List<string> NewVersions = new List<string>();

        private static string Bundles { get { return UnityEngine.Application.dataPath + "/Resources/__PRECACHED_BUNDLES__"; } }

        /// <summary>The encrypted history of the package that the build steps write, its bundles under baseUrl; null for a
        /// package that the assets do not hold.</summary>
        public byte[] History(string package, string baseUrl)
        {
            XElement packageNode = XDocument.Load(Bundles + "/AppConfig/AppSectionPackages.xml").Descendants("Package")
                .FirstOrDefault(p => (string)p.Element("GameSettings").Attribute("PackageId") == package);
            if (packageNode == null) return null;
            var history = new VersionHistory();
            int version = history.AddVersion(true, true, null);
            foreach (XElement bundle in packageNode.Element("Bundles").Elements("Bundle"))
                AddBundle(history, version, bundle.Value, baseUrl);
            foreach (string build in NewVersions)
            {
                version = history.AddVersion(build == "main", build == "main", null);
                if (build != "main") AddBundle(history, version, build, baseUrl);
            }
            string folder = Path.Combine(Path.GetTempPath(), "updateserver-" + Guid.NewGuid().ToString("N"));
            history.SetDocumentPath(Path.Combine(folder, UpdateManager.VERSION_HISTORY_PREFIX + package + UpdateManager.VERSION_HISTORY_FILE_ENDING));
            history.SaveDocument();
            byte[] written = File.ReadAllBytes(Directory.GetFiles(folder).Single());
            Directory.Delete(folder, true);
            return EncryptedFile.EncryptBytes(written);
        }

        private static void AddBundle(VersionHistory history, int version, string name, string baseUrl)
        {
            byte[] data = Bundle(name);
            string md5 = data == null ? "" : BitConverter.ToString(MD5.HashData(data)).Replace("-", "").ToLowerInvariant();
            string url = baseUrl + "/" + UpdateManager.VERSION_PREFIX + version + "/" + name + ".unity3d";
            history.AddBundleToVersion(version, name, url, url, md5, data == null ? 0 : data.Length);
        }

        /// <summary>The bundle's archive: its index and its files as the bundle holds them; null when there is no such bundle.</summary>
        public static byte[] Bundle(string name)
        {
            string index = Path.Combine(Bundles, name + "__INDEX__.xml");
            if (!File.Exists(index)) return null;
            var archive = new MemoryStream();
            using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, true))
            {
                Add(zip, index, "__INDEX__.xml");
                foreach (string file in XDocument.Load(index).Descendants("Name").Select(n => n.Value))  // as AssetBundleManager.GetBundleContents reads it
                    Add(zip, Path.Combine(Bundles, file), AssetBundleManager.BUNDLED_ASSET_PREFIX + "/" + file);
            }
            return archive.ToArray();
        }

        private static void Add(ZipArchive zip, string file, string entryName)
        {
            ZipArchiveEntry entry = zip.CreateEntry(entryName);
            entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero); // the same bytes (and MD5) on every build
            byte[] bytes = File.ReadAllBytes(file);
            using (Stream to = entry.Open()) to.Write(bytes, 0, bytes.Length);
        }
    }
}
