/*
 * Configuration section of replacement groups, serialized as AppSectionReplacements in XML and
 * under protobuf contract name 9.
 */
using ProtoBuf;
using ProtoBuf.Meta;
using System.Xml;
using System.Xml.Serialization;

[System.Xml.Serialization.XmlTypeAttribute("AppSectionReplacements")]
[ProtoContract(Name = "9")]
public class XmlAppSectionReplacements : XmlSection
{
    [XmlArray]
    [ProtoMember(1)]
    public XmlAppReplacementGroup[] Groups;
}
