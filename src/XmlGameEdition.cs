/*
 * Game-specific edition settings built on XmlAppEdition, serialized as XML and protobuf. Its
 * helpers read the mode settings and the edition's tracks. The mode helpers dereference
 * GameModeSettings, so it must be set. The track helpers cast each track's setting to
 * XmlGameTrackSetting and filter by group or by kind.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;
using System;
using App.Core;
using Results;

[XmlDynamicType]
[ProtoContract]
[XmlType("GameEdition")]
public class XmlGameEdition : XmlAppEdition
{
    [ProtoMember(1)]
	public XmlGameFreeAvatarItems FreeAvatarItems;
    
	[ProtoMember(2)]
	public bool DressCustomization;
    
	[ProtoMember(4)]
	public bool InAppBilling;
    
	[ProtoMember(5)]
	public bool NewsFeed;
    
	[ProtoMember(8)]
	public XmlGameModeSettings GameModeSettings;
    
	public List<Magic.Game.Common.User.GameMode> GetGameModes()
	{
		return GameModeSettings.GameModes;
	}

	/// <summary>
	/// Converts each configured mode in order and appends PARALLEL last when it is enabled. For
	/// example, two modes with parallel enabled give three entries.
	/// </summary>
	public List<StateGameMenuModeSelection.Mode> GetModeSelectionModes()
	{
		List<StateGameMenuModeSelection.Mode> modes = new List<StateGameMenuModeSelection.Mode>();
		foreach (Magic.Game.Common.User.GameMode mode in GameModeSettings.GameModes)
		{
			modes.Add(StateGameMenuModeSelection.ToMode(mode, false));
		}

		// Check whether the PARALLEL option is available
		if (SupportsParallelMode())
			modes.Add(StateGameMenuModeSelection.Mode.PARALLEL);

		return modes;
	}

	public bool SupportsParallelMode()
	{
		return GameModeSettings.ParallelMode;	
	}

	public List<XmlAppTrack> GetTracksByGroup(TrackGroup group)
	{
		List<XmlAppTrack> tracks = GetTracks();
		if (group == TrackGroup.ALL)
		{
			// ALL returns the full track list, neither filtered nor sorted.
			return tracks;
		}

		// Keeps the tracks whose parsed groups contain the requested group, then sorts them by
		// ascending Order.
		List<XmlAppTrack> ret = tracks.Where(tr => ((XmlGameTrackSetting) tr.Setting).TrackGroups.Any(g => g == group)).ToList();
		ret.Sort((t1, t2) => (((XmlGameTrackSetting)t1.Setting).Order < ((XmlGameTrackSetting)t2.Setting).Order) ? -1 : 1);
		
		Global.LogCategoryMessage(LogCat.GAMEPLAY, "get tracks by group: " + group + " returning " + ret.Count + " tracks" );

		return ret;
    }

    public bool IsParallelTrack(string trackName)
    {
        List<XmlAppTrack> tracks = GetTracks();
        // Track names are matched exactly, including case. An unknown name returns false.
        XmlAppTrack foundTrack = tracks.Find( tr => tr.Name.Equals(trackName));
        if (foundTrack != null)
        {
            return ((XmlGameTrackSetting)foundTrack.Setting).Type == TrackKind.PARALLEL;
        }
        return false;
    }
}
