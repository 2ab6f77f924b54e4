/*
 * Describes one file mapping step of preprocessing: source, target and reference paths, the
 * platforms it applies to, a stage and a mapping type. XML stores the scalars as attributes and
 * the platforms as Platform items.
 */
using System.Xml.Serialization;
using ProtoBuf;
using S = System;

[ProtoContract]
[XmlType("FileMapping")]
public class XmlAppFileMapping
{
	public enum FileMappingType
	{
		COPY_AND_CLEAN,
		OVERWRITE_EXISTING,
		PATCH,
		RAWFILE_COPY_AND_CLEAN
	}

	[XmlArray]
	[XmlArrayItem("Platform")]
	[ProtoMember(1)]
	public MagicBuildTarget[] Platforms;

	[ProtoMember(2)]
	[XmlAttribute]
	public string Reference;

	[ProtoMember(3)]
	[XmlAttribute]
	public string Source;

	[ProtoMember(4)]
	[XmlAttribute]
	public App.Configuration.DM Stage;

	[XmlAttribute]
	[ProtoMember(5)]
	public string Target;

	[XmlAttribute]
	[ProtoMember(6)]
	public FileMappingType Type;
}
