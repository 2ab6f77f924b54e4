/*
 * Serializable ad slot that names a scene object and holds its AdRects floats as a flat list, a
 * debug draw switch and an id that defaults to -1.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("XmlAdSlot")]
public class XmlAdSlot
{
    [XmlAttribute]
    [ProtoMember(2)]
    public bool DebugDrawAdRects;

    [ProtoMember(4)]
    [XmlAttribute]
    public string ObjectName;

    [ProtoMember(1, IsRequired = true)]
    [XmlArray]
    public List<float> AdRects = new List<float>();

    [ProtoMember(3)]
    [XmlAttribute]
    public int Id = -1;
}
