/*
 * One preprocessing script: a file name with its arguments, the platforms it runs on and the stage
 * at which it runs.
 */
using System.Xml.Serialization;
using ProtoBuf;
using S = System;

[XmlType("PreprocessorScript")]
[ProtoContract]
public class XmlAppPreprocessorScript
{
	[XmlAttribute]
	[ProtoMember(1)]
	public string Args;

	[XmlAttribute]
	[ProtoMember(2)]
	public string FileName;

	[XmlArray]
	[XmlArrayItem("Platform")]
	[ProtoMember(3)]
	public MagicBuildTarget[] Platforms;

	/// <summary>
	/// Starts as ABSOLUTE, which stays when the XML carries no Stage attribute.
	/// </summary>
	[ProtoMember(4)]
	[XmlAttribute]
	public App.Configuration.DM Stage = App.Configuration.DM.ABSOLUTE;
}
