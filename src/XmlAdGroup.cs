/*
 * Serializable ad group for both XML and protobuf. The protobuf member numbers fix the binary
 * layout, so they must not be reused or renumbered.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("XmlAdGroup")]
public class XmlAdGroup
{
    [XmlAttribute]
    [ProtoMember(1)]
    public float AdrectU0;

    /// <summary>
    /// With U0 and V0 at 0 and U1 and V1 at 1, the default rectangle spans the full 0..1 range on
    /// both axes.
    /// </summary>
    [XmlAttribute]
    [ProtoMember(2)]
    public float AdrectU1 = 1f;

    [ProtoMember(3)]
    [XmlAttribute]
    public float AdrectV0;

    [XmlAttribute]
    [ProtoMember(4)]
    public float AdrectV1 = 1f;

    [XmlArray]
    [ProtoMember(5)]
    public List<string> Editions;

    [ProtoMember(6)]
    [XmlAttribute]
    public int Id = -1;

    [ProtoMember(7)]
    [XmlAttribute]
    public string Name;

    [ProtoMember(8)]
    [XmlAttribute]
    public bool Removeable;

    [ProtoMember(9)]
    [XmlArray]
    public List<XmlAdSlot> Slots = new List<XmlAdSlot>();

    [ProtoMember(10)]
    [XmlArray]
    public List<string> Textures;
}
