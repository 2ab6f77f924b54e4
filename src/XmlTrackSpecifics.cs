using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>The per-track settings of an edition.</summary>
[ProtoContract]
[XmlType("TrackSpecifics")]
public class XmlTrackSpecifics
{
	/// <summary>
	/// Starts empty, so an edition without track settings yields an empty list, not null.
	/// </summary>
	[ProtoMember(1)]
	[XmlArray]
	public List<XmlTrackSetting> TrackSettings = new List<XmlTrackSetting>();
}
