/*
 * A build constant with an Id and a string value, applied under a condition of ALWAYS or DEVBUILD.
 * All three are XML attributes and protobuf tags 1 to 3.
 */
using System.Xml.Serialization;
using ProtoBuf;
using S = System;

[ProtoContract]
public class XmlBuildConstant
{
	public enum ECondition
	{
		ALWAYS,
		DEVBUILD
	}

	[XmlAttribute]
	[ProtoMember(1)]
	public ECondition Condition;

	[XmlAttribute]
	[ProtoMember(2)]
	public string Id;

	[ProtoMember(3)]
	[XmlAttribute]
	public string Value;
}
