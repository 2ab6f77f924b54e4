/*
 * Describes one bundle by Id, live and test URLs, MD5 and size. The serializer attributes map it
 * to a Bundle element with attributes Id, UrlLive, UrlTest, MD5 and Size. CreateNode builds an
 * element with those same names by hand, so hand-built and serialized nodes answer the same XPath,
 * such as the MD5 and Size updates in VersionHistory.
 */
using System.Text;
using System.Xml;
using System.Xml.Serialization;

[XmlType("Bundle")]
public class XmlBundle
{
    /// <summary>
    ///   for serialization
    /// </summary>
    public XmlBundle()
            :
                    this(string.Empty, string.Empty, string.Empty, string.Empty, 0)
    {
    }

    /// <summary>
    /// Values are stored as given; a null Id later makes XmlVersion.FindBundle throw, since it
    /// calls Id.Equals.
    /// </summary>
    public XmlBundle(string id, string urlLive, string urlTest, string md5, long size)
    {
        this.Id = id;
        this.UrlLive = urlLive;
        this.UrlTest = urlTest;
        this.Size = size;
        this.Md5 = md5;
    }

    [XmlAttribute]
    public string Id { get; set; }

    [XmlAttribute("MD5")]
    public string Md5 { get; set; }

    [XmlAttribute]
    public long Size { get; set; }

    [XmlAttribute]
    public string UrlLive { get; set; }

    [XmlAttribute]
    public string UrlTest { get; set; }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("<Bundle Id=\"").Append(this.Id).Append("\" UrlLive=\"").Append(this.UrlLive).Append("\" UrlTest=\"").Append(this.UrlTest).Append("\" MD5=\"").Append(this.Md5).Append("\" Size=\"").Append(this.Size).Append("\" />");
        return builder.ToString();
    }

    /// <summary>
    /// The element belongs to document but is not attached; the caller appends it.
    /// </summary>
    public XmlNode CreateNode(XmlDocument document)
    {
        XmlElement xmlElement = document.CreateElement("Bundle");

        XmlAttribute idNode = document.CreateAttribute("Id");
        idNode.Value = this.Id;
        xmlElement.Attributes.Append(idNode);

        XmlAttribute urlLiveNode = document.CreateAttribute("UrlLive");
        urlLiveNode.Value = this.UrlLive;
        xmlElement.Attributes.Append(urlLiveNode);

        XmlAttribute urlTestNode = document.CreateAttribute("UrlTest");
        urlTestNode.Value = this.UrlTest;
        xmlElement.Attributes.Append(urlTestNode);

        XmlAttribute md5Node = document.CreateAttribute("MD5");
        md5Node.Value = this.Md5;
        xmlElement.Attributes.Append(md5Node);

        XmlAttribute sizeNode = document.CreateAttribute("Size");
        sizeNode.Value = this.Size.ToString();
        xmlElement.Attributes.Append(sizeNode);

        return xmlElement;
    }
}
