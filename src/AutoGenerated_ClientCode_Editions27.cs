/*
 * Describes per-edition race track data read from XML or protobuf: a tracks section holds one
 * entry per edition, and each entry lists tracks with checkpoints, position-keyed friction values
 * and start values. The ProtoMember numbers identify each field on the wire, so renumbering them
 * breaks data that was already serialized.
 */
using System.Xml.Serialization;
using Magic.Game.Common.User;
using ProtoBuf;

[ProtoContract(Name = @"2"), XmlType("AppSectionTracks")]
public class XmlAppSectionTracks : XmlSection {
	[ProtoMember(1), XmlArray]
	public XmlAppTracksEdition[] EditionTracks;
}
[ProtoContract, XmlType("EditionTrack")]
public class XmlAppTracksEdition {
	[ProtoMember(1), XmlAttribute]
	public string Edition;
	[ProtoMember(2), XmlArray]
	public XmlAppTrack[] Tracks;
}
[ProtoContract, XmlType("Airfriction")]
public class XmlAppTrackAirfriction {
	[ProtoMember(1), XmlText]
	public float Friction;
	[ProtoMember(2), XmlAttribute]
	public int Position;
}
[ProtoContract, XmlType("Track")]
public class XmlAppTrack {
	[ProtoMember(1), XmlArray]
	public XmlAppTrackAirfriction[] Airfrictions;
	[ProtoMember(2), XmlArray, XmlArrayItem("Checkpoint")]
	public int[] Checkpoints;
	[ProtoMember(3), XmlAttribute]
	public string Country;
	[ProtoMember(4), XmlAttribute]
	public int Id;
	[ProtoMember(5), XmlAttribute]
	public string Name;
	[ProtoMember(6), XmlAttribute]
	public bool QuadraticRadar;
	[ProtoMember(7), XmlAttribute]
	public float SplineStartPos;
	[ProtoMember(8), XmlAttribute]
	public float StartSpeed;
	[ProtoMember(9), XmlAttribute]
	public string UnityTrack = string.Empty;
	/// <summary>
	/// This field is excluded from XML and, having no ProtoMember, from protobuf. It starts as an
	/// empty setting and is replaced when edition track loading finds a matching track setting.
	/// </summary>
	[XmlIgnore]
	public XmlTrackSetting Setting = new XmlTrackSetting();
}
