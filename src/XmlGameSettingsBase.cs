/*
 * Game settings of a package: its list of editions and a package id.
 */
using System.Xml.Serialization;
using ProtoBuf;
using S = System;

[ProtoContract]
public class XmlGameSettingsBase
{
	[ProtoMember(1)]
	[XmlArray]
	[XmlArrayItem("Edition")]
	public string[] Editions;

	[XmlAttribute]
	[ProtoMember(2)]
	public string PackageId;

	/// <summary>
	/// Returns the single edition when exactly one is listed. Returns null for a null array, an
	/// empty one or one with several entries.
	/// </summary>
	public string GetDefaultEdition()
	{
		if (Editions == null || Editions.Length != 1)
		{
			return null;
		}
		return Editions[0];
	}
}
