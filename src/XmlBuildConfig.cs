/*
 * A named build configuration. Settings is non-null on a new instance, because it starts as an
 * empty settings object.
 */
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("BuildConfig")]
[ProtoContract]
public class XmlBuildConfig
{
	[ProtoMember(1)]
	public string Name;

	[ProtoMember(2)]
	public XmlBuildConfigSettings Settings = new XmlBuildConfigSettings();
}
