/*
 * Pairs a string id with an integer location, the two keys that GetIgaItem matches on.
 */
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("IgaItem")]
[ProtoContract]
public class XmlIgaItem
{
    [XmlAttribute]
    [ProtoMember(1)]
    public string Id;

    [ProtoMember(2)]
    [XmlAttribute]
    public int LocationId;
}
