using System.Xml.Serialization;
using ProtoBuf;

/// <summary>A location (country/region) of an edition, with its flag.</summary>
[ProtoContract]
[XmlType("Location")]
public class XmlAppLocation
{
	[ProtoMember(1)]
	[XmlAttribute]
	public int Id;

	/// <summary>
	/// Empty by default, so a location without a flag gives an empty string.
	/// </summary>
	[ProtoMember(2)]
	[XmlAttribute]
	public string Flag = string.Empty;
}
