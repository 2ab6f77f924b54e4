/*
 * Game-specific track settings: a comma-separated Group string, a sort Order and a track kind.
 * TrackGroups parses Group into TrackGroup values on its first read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;
using Results;

[ProtoContract]
[XmlType("GameTrackSetting")]
[XmlDynamicType]
public class XmlGameTrackSetting : XmlTrackSetting
{
	# region properties

	[XmlAttribute]
	[ProtoMember(1)]
	public string Group;

	[XmlAttribute]
	[ProtoMember(3)]
	public int Order;

	[ProtoMember(2)]
	[XmlAttribute]
	public TrackKind Type;

	[XmlIgnore]
	private List<TrackGroup> m_trackGroups;

	[XmlIgnore]
	public List<TrackGroup> TrackGroups
	{
		get
		{
			// The groups are parsed once and cached, so later changes to Group are not seen. Group
			// must be non-null at that first read.
			if (m_trackGroups == null)
			{
				m_trackGroups = new List<TrackGroup>();
				string[] trackGroups = Group.Split(',');
				if (trackGroups != null && trackGroups.Length > 0)
				{
					foreach (string group in trackGroups)
					{
						// Empty pieces are skipped, for example the one after a trailing comma.
						if (!String.IsNullOrEmpty(group))
						{
							// Enum.Parse is case-sensitive and throws on any piece that is not a
							// TrackGroup name, including one with surrounding spaces.
							TrackGroup trackGroup = (TrackGroup) Enum.Parse(typeof (TrackGroup), group);
							m_trackGroups.Add(trackGroup);
						}
					}
				}
			}
			return m_trackGroups;
		}
	}
	#endregion
}
