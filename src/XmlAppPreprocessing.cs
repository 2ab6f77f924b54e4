/*
 * Preprocessing steps of a package, made of file mappings and scripts, kept as XML arrays and
 * protobuf tags 1 and 2.
 */
using System.Xml.Serialization;
using ProtoBuf;
using S = System;

[ProtoContract]
[XmlType("Preprocessing")]
public class XmlAppPreprocessing
{
	[ProtoMember(1)]
	[XmlArray]
	public XmlAppFileMapping[] FileMappings;

	[ProtoMember(2)]
	[XmlArray]
	[XmlArrayItem("Script")]
	public XmlAppPreprocessorScript[] Scripts;
}
