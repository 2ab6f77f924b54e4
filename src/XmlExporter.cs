/*
 * Declares XmlSerializer data classes: an XmlLodScene holds XmlLod entries, each with a FullName
 * attribute, Distances and LodNames.
 */
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;

[XmlType("XmlLod")]
public class XmlLod
{
	[XmlAttribute]
	public string FullName;
	/// <summary>
	/// Unlike the other lists, Distances starts null until assigned.
	/// </summary>
	[XmlArray]
	public List<float> Distances;
	[XmlArray]
	public List<string> LodNames = new List<string>();
}

[XmlType("XmlLodScene")]
public class XmlLodScene
{
	[XmlArray]
	public List<XmlLod> Lods = new List<XmlLod>();
}
