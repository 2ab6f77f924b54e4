/*
 * Project section holding the shared build configurations, under protobuf contract name b. The
 * array starts empty.
 */
using System.Xml.Serialization;
using ProtoBuf;
using S = System;

[ProtoContract(Name="b")]
[XmlType("ProjectSectionApplicationShared")]
public class XmlLocalSettingsAppShared : XmlSection
{
	[ProtoMember(1)]
	public XmlBuildConfigArray BuildConfigShared = new XmlBuildConfigArray();
}
