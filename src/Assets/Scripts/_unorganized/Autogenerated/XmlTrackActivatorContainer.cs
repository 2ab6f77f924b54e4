using System.Xml.Serialization;
using ProtoBuf;

/// <summary>The track activation of an edition (which tracks are unlocked how); the edition carries it as read.</summary>
[ProtoContract]
[XmlType("TrackActivation")]
public class XmlTrackActivatorContainer
{
}
