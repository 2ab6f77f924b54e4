/*
 * Root container holding the ad groups of one scene, in XML or protobuf.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("XmlAdScene")]
public class XmlAdScene
{
    [ProtoMember(1)]
    [XmlArray]
    public List<XmlAdGroup> Groups = new List<XmlAdGroup>();
}
