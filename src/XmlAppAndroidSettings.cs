/*
 * Android keystore settings for a package, serialized both as XML and as protobuf with field tags
 * 1 to 3.
 */
using System.Xml.Serialization;
using ProtoBuf;
using S = System;

[ProtoContract]
[XmlType("AndroidSettings")]
public class XmlAppAndroidSettings
{
	[ProtoMember(1)]
	public string Keystore;

	[ProtoMember(2)]
	public string KeystoreAlias;

	[ProtoMember(3)]
	public string KeystorePassword;
}
