/*
 * Keeps a version history in two synchronized forms: a SortedDictionary of XmlVersion objects
 * keyed by Id, and the XmlDocument that is saved. It is loaded from the decrypted master file or
 * from raw XML bytes, or built empty, and each method that changes versions or bundles updates
 * both the object and its XML node. Queries over the sorted versions report which bundles exist up
 * to a version, where a bundle last appeared, and whether an update is mandatory. Version 1 is
 * always treated as mandatory with a changed main bundle.
 */
namespace Achievements
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using App.Core;

    /// <summary>
    /// wrapper for XmlDocument
    /// </summary>
    public class VersionHistory
    {
        /// <summary>
        /// Null when built from bytes or built empty, until SetDocumentPath is called;
        /// GetDocumentPath, SaveDocument and _PlainTextMasterFileName assert it is set.
        /// </summary>
        private string _MasterFilePath;
        /// <summary>
        /// Live Version element for each Id, so AddBundleToVersion can append without searching;
        /// UpdateVersion replaces the entry when it swaps the element.
        /// </summary>
        private Dictionary<int, XmlNode> _VersionDocumentNodes = new Dictionary<int, XmlNode>();
        
        /// <summary>
        /// Sorted by Id, so enumeration runs from lowest to highest Id; GetLatestVersion and
        /// FindLatestBundle depend on that order.
        /// </summary>
        private SortedDictionary<int, XmlVersion> _VersionHistory = new SortedDictionary<int, XmlVersion>();
        private XmlDocument _VersionHistoryDocument;
        /// <summary>
        /// New version nodes are appended here; it is null if a loaded document has no Versions
        /// element, and AddVersion then fails at AppendChild.
        /// </summary>
        private XmlNode _VersionRoot;

        public VersionHistory(string masterFilePath)
        {
            this._MasterFilePath = masterFilePath;
            Stream fileStream = EncryptedFile.OpenDecryptedStream(masterFilePath);
            this._OpenDocument(fileStream);
        }

        /// <summary>
        /// Expects XML bytes that are already decrypted; no path is stored, so SetDocumentPath must
        /// be called before saving.
        /// </summary>
        public VersionHistory(byte[] masterFileContent)
        {
            Stream fileStream = new MemoryStream(masterFileContent);
            this._OpenDocument(fileStream);
        }

        public VersionHistory()
        {
            Global.LogCategoryInfo(LogCat.STREAMING, "VersionHistory: creating initial version document", null);
            this._VersionHistoryDocument = new XmlDocument();

            XmlElement volatileRoot = this._VersionHistoryDocument.CreateElement("VersionHistory");
            this._VersionRoot = this._VersionHistoryDocument.CreateElement("Versions");
            volatileRoot.AppendChild(this._VersionRoot);

            XmlNode declarationNode = this._VersionHistoryDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
            // DocumentElement is still null because the root is not yet appended, so InsertBefore
            // adds the declaration at the end of the empty document and the root appended
            // afterwards follows it.
            XmlNode rootNode = this._VersionHistoryDocument.DocumentElement;
            this._VersionHistoryDocument.InsertBefore(declarationNode, rootNode);

            this._VersionHistoryDocument.AppendChild(volatileRoot);
        }

        /// <summary>
        /// The version must already exist, or the dictionary lookups throw KeyNotFoundException. A
        /// bundle Id that is already present is added again, not replaced.
        /// </summary>
        public void AddBundleToVersion(int versionId, string bundleId, string urlLive, string urlTest, string md5, long size)
        {
            Global.LogCategoryInfo(LogCat.BUILD, "creating new Bundle - id: " + versionId + ", bundleId: " + bundleId + ", urlLive: " + urlLive + ", urlTest: " + urlTest, null);
            XmlBundle nextBundle = new XmlBundle(bundleId, urlLive, urlTest, md5, size);

            XmlNode bundleNode = nextBundle.CreateNode(this._VersionHistoryDocument);

            XmlVersion version = this._VersionHistory[versionId];
            XmlNode versionNode = this._VersionDocumentNodes[versionId];

            version.AddBundle(nextBundle);
            XmlNodeList bundleList = versionNode.SelectNodes("Bundles");
            XmlNode bundlesNode;
            // The first Bundles child is reused, and one is created only when the version node has
            // none.
            if (null == bundleList || bundleList.Count == 0)
            {
                bundlesNode = this._VersionHistoryDocument.CreateElement("Bundles");
                versionNode.AppendChild(bundlesNode);
            }
            else
            {
                bundlesNode = bundleList [0];
            }

            bundlesNode.AppendChild(bundleNode);
        }

        /// <summary>
        /// Assigns the Id after the latest one, e.g. latest 3 gives 4, or 1 on an empty history;
        /// version 1 is forced mandatory with a changed main bundle.
        /// </summary>
        public int AddVersion(bool mainChanged, bool mandatory, XmlAppServer[] servers)
        {
            int versionId = 1;
            XmlVersion previousVersion = this.GetLatestVersion();
            if(null != previousVersion) versionId = previousVersion.Id + 1;
            if(versionId == 1)
            {
                mainChanged = true;
                mandatory = true;
            }

            Global.LogCategoryInfo(LogCat.BUILD, "creating new version - id: " + versionId + ", mainBundleChanged: " + mainChanged + ", mandatory: " + mandatory, null);
            XmlVersion theNewVersion = new XmlVersion(versionId, mainChanged, mandatory, servers);
            this._VersionHistory.Add(theNewVersion.Id, theNewVersion);

            XmlNode theNewNode = theNewVersion.CreateNode(this._VersionHistoryDocument);
            this._VersionDocumentNodes.Add(theNewVersion.Id, theNewNode);
            this._VersionRoot.AppendChild(theNewNode);
            return versionId;
        }

        /// <summary>
        /// Gathers distinct Ids from every version at or below versionId, skipping null bundle
        /// lists; e.g. version 1 with {a,b} and version 2 with {b,c} give {a,b,c} for versionId 2.
        /// </summary>
        public HashSet<string> GetBundleIdsUpTo(int versionId)
        {
            HashSet<string> result = new HashSet<string>();

            List<XmlBundle> bundles = new List<XmlBundle>();

            IEnumerable<XmlVersion> query = from version in this._VersionHistory.Values where version.Id <= versionId select version;

            foreach (XmlVersion allBundle in from version in query where null != version.BundleList select version)
            {
                bundles.AddRange(allBundle.BundleList);
            }

            bundles.ForEach(b => result.Add(b.Id));

            return result;
        }

        /// <summary>
        ///   the biggest version number that has a bundle with the ID
        ///   if bundle is not found - does not check for max mainversion number - continues until versionId == 1
        /// </summary>
        public XmlBundle FindBundleAtOrBefore(string bundleIdString, int versionId, out int foundInVersion)
        {
            XmlBundle foundBundle = null;
            foundInVersion = versionId;
            // Walks down from versionId, so the first hit is the nearest version at or before it;
            // e.g. a bundle in versions 2 and 5 searched from 4 returns version 2's entry. Gaps
            // are logged and skipped; when nothing is found the result is null and foundInVersion
            // stays versionId.
            for (int runningVersion = versionId; runningVersion > 0; runningVersion--)
            {
                XmlVersion version;
                if (!this._VersionHistory.TryGetValue(runningVersion, out version))
                {
                    Global.LogWarning("version " + runningVersion + " not found in history", null);
                    continue;
                }

                XmlBundle bundle = version.FindBundle(bundleIdString);
                if (null != bundle)
                {
                    foundBundle = bundle;
                    foundInVersion = version.Id;
                    break;
                }
            }

            return foundBundle;
        }

        /// <summary>
        ///   returns the latest version of the bundle
        /// </summary>
        public XmlBundle FindBundle(string bundleIdString)
        {
            int unused;
            return this.FindLatestBundle(bundleIdString, out unused);
        }

        /// <summary>
        /// Each later match overwrites the earlier one, so the highest Id wins. foundInVersion is 1
        /// both when nothing is found and when the hit is in version 1, so check the returned
        /// bundle for null.
        /// </summary>
        public XmlBundle FindLatestBundle(string bundleIdString, out int foundInVersion)
        {
            XmlBundle foundBundle = null;
            foundInVersion = 1;

            foreach (KeyValuePair<int, XmlVersion> version in this._VersionHistory)
            {
                XmlBundle lastBundle = version.Value.FindBundle(bundleIdString);
                if (null != lastBundle)
                {
                    foundBundle = lastBundle;
                    foundInVersion = version.Key;
                }
            }

            return foundBundle;
        }

        public XmlVersion GetLatestVersion()
        {
            XmlVersion currentVersion = null;

            // Because the dictionary is sorted, the last element holds the highest Id; the result
            // is null on an empty history.
            if (this._VersionHistory.Count > 0) currentVersion = this._VersionHistory.ElementAt(this._VersionHistory.Count - 1).Value;

            return currentVersion;
        }

        public int GetLastMainBundleChangeId()
        {
            // Max throws InvalidOperationException when no version has the flag set, e.g. on an
            // empty history; the same holds for GetLastMandatoryVersionId.
            int currentVersionId = (from version in this._VersionHistory.Values where version.MainBundleChanged select version.Id).Max();
            return currentVersionId;
        }

        public int GetLastMandatoryVersionId()
        {
            int currentVersionId = (from version in this._VersionHistory.Values where version.Mandatory select version.Id).Max();
            return currentVersionId;
        }

        /// <summary>
        /// Returns the requested version unless a mandatory version has a higher Id; e.g. with
        /// mandatory versions 1 and 6, a request for 4 yields 6 and a request for 7 yields 7.
        /// </summary>
        public XmlVersion GetRequiredVersion(int versionId)
        {
            XmlVersion mainBundleVersion = this._VersionHistory[versionId];

            Global.Assert(mainBundleVersion != null);

            int highestMainId = (from version in this._VersionHistory.Values where version.Mandatory select version.Id).Max();

            if (highestMainId > versionId)
            {
                mainBundleVersion = this._VersionHistory[highestMainId];
            }

            Global.Assert(mainBundleVersion != null);
            return mainBundleVersion;
        }

        public string GetDocumentPath()
        {
            Global.Assert(this._MasterFilePath != null);
            return this._MasterFilePath;
        }

        /// <summary>
        /// Keeps Ids found in versions after id1 up to id2 that also existed at or before id1; e.g.
        /// {a,b} up to version 3 and {b,c} in versions 4 to 5 give {b}.
        /// </summary>
        public HashSet<string> GetBundleIdsBetween(int id1, int id2)
        {
            HashSet<string> result = new HashSet<string>();
            HashSet<string> valueBundleHash = this.GetBundleIdsUpTo(id1);

            HashSet<string> id1Bundles = new HashSet<string>();

            (from v in this._VersionHistory.Values where v.Id > id1 && v.Id <= id2 select v).ToList().ForEach(v2 => { if (null != v2.BundleList) foreach (XmlBundle b in v2.BundleList) id1Bundles.Add(b.Id); });

            foreach(string s in id1Bundles.Where<string>((valueBundleHash.Contains)))
			{
                result.Add(s);
			}
            return result;
        }

        /// <summary>
        /// True when any version after indexVersion up to waitingWithVersion has MainBundleChanged
        /// set; bundle lists are not examined.
        /// </summary>
        public bool HasBundlesInRange(int indexVersion, int waitingWithVersion)
        {
            var result = from v in this._VersionHistory.Values where v.Id > indexVersion && v.Id <= waitingWithVersion && v.MainBundleChanged select v.Id;

            return result.Count() > 0;
        }

        /// <summary>
        /// Returns false only when the newest main-bundle change is at or below the newest
        /// mandatory version and above nextMainVersion. E.g. with mandatory max 5 and main max 4,
        /// nextMainVersion 3 gives false and 4 gives true; with main max 6 the result is always
        /// true.
        /// </summary>
        public bool IsUpdateOptional(int nextMainVersion)
        {
            bool isNotMandatory = true;

            IEnumerable<int> result = from v in this._VersionHistory.Values where v.Mandatory select v.Id;
            Global.Assert(result != null && result.Count() > 0);
            int maxMandatoryVersion = (from v in result select v).Max();

            IEnumerable<int> vers2 = from v in this._VersionHistory.Values where v.MainBundleChanged select v.Id;

            Global.Assert(vers2 != null && vers2.Count() > 0);
            int maxMainVersion = (from v in vers2 select v).Max();

            if(maxMainVersion <= maxMandatoryVersion)
            {
                if (maxMainVersion > nextMainVersion)
                {
                    isNotMandatory = false;
                }
            }

            return isNotMandatory;
        }

        /// <summary>
        /// RemoveAll also strips the Bundles element's attributes, but the element stays, so a
        /// later AddBundleToVersion reuses it.
        /// </summary>
        public void RemoveBundlesFromVersion(int versionId)
        {
            Global.LogCategoryInfo(LogCat.BUILD, "removing all bundles in version: " + versionId, null);
            XmlVersion version = this._VersionHistory[versionId];
            version.RemoveAllBundles();

            XmlNodeList XmlNodeListNodes = this._VersionHistoryDocument.SelectNodes("//Version[@Id='" + versionId + "']/Bundles");
            if (null != XmlNodeListNodes && XmlNodeListNodes.Count > 0)
            {
                XmlNodeListNodes [0].RemoveAll();
            }
        }

        public void SetDocumentPath(string fileName)
        {
            this._MasterFilePath = fileName;
        }

        public void SaveDocument()
        {
            Global.Assert(this._MasterFilePath != null);

            this.SetDocumentPath(this._MasterFilePath);
            this.WriteEncryptedDocument();
        }

        /// <summary>
        /// Saves the current document to memory and writes those bytes to the path from
        /// _PlainTextMasterFileName.
        /// </summary>
        public void WriteEncryptedDocument()
        {
            string plainTextPath = this._PlainTextMasterFileName();
            MemoryStream stream = new MemoryStream();
            this._VersionHistoryDocument.Save(stream);
            byte[] data = stream.ToArray();
            Global.WriteFile2(plainTextPath, data);
        }

        /// <summary>
        /// The version must exist. If the XPath finds no MD5 attribute, only a warning is logged,
        /// though the object's bundle may already have been updated.
        /// </summary>
        public void UpdateBundleMd5(int versionId, string bundleId, string md5)
        {
            XmlVersion version = this._VersionHistory[versionId];
            version.UpdateMd5(bundleId, md5);
            XmlNodeList md5Attributes = this._VersionHistoryDocument.SelectNodes("//Version[@Id='" + versionId + "']/Bundles/Bundle[@Id='" + bundleId + "']/@MD5");
            if (null != md5Attributes && md5Attributes.Count > 0)
            {
                md5Attributes [0].Value = md5;
            }
            else
            {
                Global.LogWarning("UpdateBundleMD5 - bundle not found, versionId: " + versionId + ", bundleId: " + bundleId, null);
            }
        }

        /// <summary>
        /// Same pattern as UpdateBundleMd5, applied to the Size attribute.
        /// </summary>
        public void UpdateBundleSize(int versionId, string bundleId, long size)
        {
            XmlVersion version = this._VersionHistory[versionId];
            version.UpdateSize(bundleId, size);
            XmlNodeList sizeAttributes = this._VersionHistoryDocument.SelectNodes("//Version[@Id='" + versionId + "']/Bundles/Bundle[@Id='" + bundleId + "']/@Size");
            if (null != sizeAttributes && sizeAttributes.Count > 0)
            {
                sizeAttributes [0].Value = size.ToString();
            }
            else
            {
                Global.LogWarning("UpdateBundleSize - bundle not found, versionId: " + versionId + ", bundleId: " + bundleId, null);
            }
        }

        /// <summary>
        /// Rebuilds the whole element from the updated object and swaps it into the document. The
        /// bundles survive because CreateNode serializes BundleList. The dictionary entry must also
        /// point to the new element, or later appends would go to the detached old one.
        /// </summary>
        public void UpdateVersion(int versionId, bool mainChanged, bool mandatory, XmlAppServer[] servers)
        {
            XmlVersion version = this._VersionHistory[versionId];
            version.MainBundleChanged = mainChanged;
            version.Mandatory = mandatory;
            version.Servers = servers;

            if (versionId == 1)
            {
                version.MainBundleChanged = true;
                version.Mandatory = true;
            }

            XmlNodeList nodes = this._VersionHistoryDocument.SelectNodes("//Version[@Id='" + versionId + "']");
            if (null != nodes && nodes.Count > 0)
            {
                XmlNode parent = nodes [0].ParentNode;
                Global.Assert(parent != null);
                XmlNode newNode = version.CreateNode(this._VersionHistoryDocument);
                parent.ReplaceChild(newNode, nodes [0]);
                this._VersionDocumentNodes[versionId] = newNode;
            }
        }

        private string _PlainTextMasterFileName()
        {
            Global.Assert(this._MasterFilePath != null);
            // Drops the last four characters and appends _plaintext.xml, e.g. history.bin becomes
            // history_plaintext.xml; a path shorter than four characters makes Substring throw.
            return this._MasterFilePath.Substring(0, this._MasterFilePath.Length - 4) + "_plaintext.xml";
        }

        private void _OpenDocument(Stream fileStream)
        {
            this._VersionHistoryDocument = new XmlDocument();
            // A null resolver keeps Load from fetching external resources such as DTDs that the
            // file references.
            this._VersionHistoryDocument.XmlResolver = null;

            this._VersionHistoryDocument.Load(fileStream);

            this._VersionRoot = this._VersionHistoryDocument.GetElementsByTagName("Versions").Item(0);
            if(null != this._VersionRoot)
            {
                IEnumerator enumerator = this._VersionRoot.ChildNodes.GetEnumerator();
                if(null != enumerator)
                {
                    while(enumerator.MoveNext())
                    {
                        XmlNode versionNode = enumerator.Current as XmlNode;
                        // Children that do not produce an XmlVersion are skipped.
                        XmlVersion version = XmlTools.LoadXml(versionNode, null, true, null) as XmlVersion;
                        if(null != version)
                        {
                            // Ids at or below 1 are forced mandatory with a changed main bundle,
                            // matching AddVersion and UpdateVersion.
                            if (version.Id <= 1)
                            {
                                version.Mandatory = true;
                                version.MainBundleChanged = true;
                            }

                            // A repeated Id makes Add throw ArgumentException and stops loading.
                            this._VersionHistory.Add(version.Id, version);
                            this._VersionDocumentNodes.Add(version.Id, versionNode);
                        }
                    }
                }
            }
        }
    }
}
