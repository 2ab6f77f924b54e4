using ProtoBuf;
using System.Xml.Serialization;

/// <summary>The settings of one track of an edition (XmlAppSectionTracks).</summary>
[ProtoContract]
[XmlType("TrackSetting")]
public class XmlTrackSetting
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Name;
}
