/*
 * Models one version, with its Id, MainBundleChanged and Mandatory flags, servers and bundles.
 * XmlSerializer writes it as a Version element holding Bundles/Bundle and Servers/Server arrays.
 * CreateNode turns it into a node of a given document through that serializer, and VersionHistory
 * uses this both to add and to rebuild version elements. The bundle list stays null until a bundle
 * is added or deserialized, so the methods here check for null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

[XmlType("Version")]
public class XmlVersion
{
    private List<XmlBundle> _BundleList;

    /// <summary>
    /// Parameterless form for XmlSerializer; defaults are Id 0, both flags true and no servers.
    /// </summary>
    public XmlVersion()
        :
                this(0, true, true, new XmlAppServer[0])
    {
    }

    public XmlVersion(int id, bool mainBundleChanged, bool mandatory, XmlAppServer[] servers)
    {
        this.Id = id;
        this.MainBundleChanged = mainBundleChanged;
        this.Mandatory = mandatory;
        this.Servers = servers;
    }

    [XmlArray("Bundles")]
    [XmlArrayItem("Bundle")]
    public List<XmlBundle> BundleList
    {
        get
        {
            return this._BundleList;
        }

        set
        {
            this._BundleList = value;
        }
    }

    [XmlAttribute]
    public int Id { get; set; }

    [XmlAttribute]
    public bool MainBundleChanged { get; set; }

    [XmlAttribute]
    public bool Mandatory { get; set; }

    [XmlArray("Servers")]
    [XmlArrayItem("Server")]
    public XmlAppServer[] Servers;

    public void AddBundle(XmlBundle bundle)
    {
        if (null == this.BundleList)
        {
            this.BundleList = new List<XmlBundle>();
        }

        this.BundleList.Add(bundle);
    }

    /// <summary>
    /// Serializes into memory, rewinds, and reads the result back through the target document's
    /// ReadNode, so the node belongs to that document and is returned unattached. MoveToContent
    /// skips the XML declaration.
    /// </summary>
    public XmlNode CreateNode(XmlDocument document)
    {
        using (MemoryStream memStm = new MemoryStream())
        {
            using (XmlWriter xmlWriter = XmlWriter.Create(memStm))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(this.GetType());
                xmlSerializer.Serialize(xmlWriter, this);
            }

            memStm.Seek(0, SeekOrigin.Begin);
            using (XmlReader xmlReader = XmlReader.Create(memStm))
            {
                xmlReader.MoveToContent();
                return document.ReadNode(xmlReader);
            }
        }
    }

    public void RemoveAllBundles()
    {
        if (null != this.BundleList)
        {
            this.BundleList.Clear();
        }
    }

    public void UpdateMd5(string bundle, string md5)
    {
        XmlBundle bundleObject = this.FindBundle(bundle);
        if (null != bundleObject)
        {
            bundleObject.Md5 = md5;
        }
    }

    public void UpdateSize(string bundle, long size)
    {
        XmlBundle bundleObject = this.FindBundle(bundle);
        if (null != bundleObject)
        {
            bundleObject.Size = size;
        }
    }

    /// <summary>
    /// Returns the first bundle whose Id matches by case-sensitive ordinal comparison, or null;
    /// with duplicate Ids, UpdateMd5 and UpdateSize change only the first.
    /// </summary>
    internal XmlBundle FindBundle(string bundle)
    {
        XmlBundle found = null;
        if (null != this.BundleList)
        {
            found = this.BundleList.FirstOrDefault(c => c.Id.Equals(bundle));
        }

        return found;
    }
}
