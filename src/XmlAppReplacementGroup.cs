/*
 * Configuration data pairing an edition with material and texture replacements, each mapping an Id
 * to a NewId; every type serializes to XML as attributes and arrays and to protobuf by member
 * number.
 */
using ProtoBuf;
using ProtoBuf.Meta;
using System.Xml;
using System.Xml.Serialization;

[ProtoContract]
[XmlTypeAttribute("Group")]
public class XmlAppReplacementGroup : XmlSection
{
    /// <summary>
    /// Protobuf member numbers identify fields in stored data, so they must stay fixed for existing
    /// data to read.
    /// </summary>
    [ProtoMember(1)]
    [XmlAttribute]
    public string Edition;

    [ProtoMember(2)]
    [XmlArray]
    public XmlAppReplacementMaterial[] Materials;

    [ProtoMember(3)]
    [XmlArray]
    public XmlAppReplacementTexture[] Textures;
}

[XmlTypeAttribute("Material")]
[ProtoContract]
public class XmlAppReplacementMaterial : XmlSection
{
    [ProtoMember(1)]
    [XmlAttribute]
    public string Id;

    [ProtoMember(2)]
    [XmlAttribute]
    public string NewId;
}

[XmlTypeAttribute("Texture")]
[ProtoContract]
public class XmlAppReplacementTexture : XmlSection
{
    [ProtoMember(1)]
    [XmlAttribute]
    public string Id;

    [ProtoMember(2)]
    [XmlAttribute]
    public string NewId;
}
