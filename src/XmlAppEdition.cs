/*
 * Describes one edition read from XML or protobuf, with its country, culture, languages, locations
 * and track configuration. GetTracks builds the edition's track list once through LoadTracks,
 * which filters the tracks section for the current edition and attaches per-track settings, and
 * then caches it. GetTrack searches that list by name. The ProtoMember tags are not in declaration
 * order; the tags, not the order, define the wire format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using App.Configuration;
using App.Core;
using Magic.Game.Common.User;
using ProtoBuf;

[XmlType("Edition"), ProtoContract]
public class XmlAppEdition
{
    [ProtoMember(1), XmlAttribute]
    public int Country;

    [ProtoMember(2), XmlAttribute]
    public string Culture;

    [ProtoMember(3), XmlAttribute]
    public string Flag = string.Empty;

    [ProtoMember(4), XmlAttribute]
    public string Id;

    [ProtoMember(5), XmlArrayItem("Language"), XmlArray]
    public string[] Languages;

    [ProtoMember(6)]
    public XmlAppLocation[] Locations = new XmlAppLocation[0];

    [ProtoMember(10), XmlArray]
    public XmlAppAdOverride[] AdOverrides;

    [ProtoMember(8), XmlAttribute]
    public string Tracks;

    [ProtoMember(9), XmlAttribute]
    public bool Facebook;

    [ProtoMember(11), XmlAttribute]
    public bool FacebookGame;

    [ProtoMember(12)]
    public XmlTrackSpecifics TrackSpecifics;

    [ProtoMember(7)]
    public XmlTrackActivatorContainer TrackActivation;

    protected List<XmlAppTrack> TracksCache;


    /// <summary>
    /// Returns the flag of the first location with the given id, or an empty string when no
    /// location matches.
    /// </summary>
    public string GetLocationFlag(int id)
    {
        var q = Locations.Where(j => id == j.Id);
        foreach (var j in q)
        {
            return j.Flag;
        }
        return string.Empty;
    }

    public virtual XmlAppTrack GetTrack(string trackName)
    {
        return GetTracks().FirstOrDefault(j => j.Name.Equals(trackName));
    }

    /// <summary>
    /// Returns a list of all tracks found in Editions.xml file.
    /// Adds additional settings data, if found in track list entries.
    /// </summary>
    /// <returns>The all tracks from Editions.xml</returns>
    public virtual List<XmlAppTrack> GetTracks()
    {
        // LoadTracks creates the cache list before it can fail, so a failed load caches an empty
        // list that later calls return without retrying.
        if (TracksCache != null)
        {
            return TracksCache;
        }

        if (!LoadTracks(Tracks, ref TracksCache))
        {
            Global.LogError("No tracks configured in Editions.xml", null);
        }

        return TracksCache;
    }

    public bool IsFacebookEnabled()
    {
        if (Global.CurrentMagicPlatform() == MagicPlatform.STANDALONE)
        {
            return Facebook && Global.IsDebugFeatureEnabled();
        }
        else
        {
            return Facebook;
        }
    }

    protected virtual bool LoadTracks(string trackNames, ref List<XmlAppTrack> toInsertTracks)
    {
        if (toInsertTracks == null)
        {
            toInsertTracks = new List<XmlAppTrack>();
        }

        var tracksSection = AppConfig2.GetSection<XmlAppSectionTracks>();
        // The edition id comes from the running game arguments, not from this object's Id. The
        // first entry with no edition or with that id wins, so an untagged entry listed earlier
        // overrides a specific one.
        var editionId = State.Get<GameArgumentsBase>().Edition.Id;
        var editionTracks = tracksSection.EditionTracks.Where(j => string.IsNullOrEmpty(j.Edition) || j.Edition == editionId).FirstOrDefault();

        if (editionTracks == null)
        {
            Global.LogError("XmlAppSectionEditions:ReadTracks no editionTracks found with id = " + editionId, null);
            return false;
        }

        foreach (var t in editionTracks.Tracks)
        {
            // With a name list, a track is added once per matching comma-separated, trimmed name,
            // so "A, B, A" adds A twice, and the order follows the section rather than the list.
            // Without a name list, only tracks that have a setting are added, and none are added
            // when TrackSpecifics is null.
            if (!string.IsNullOrEmpty(trackNames))
            {
                foreach (var tn in trackNames.Split(','))
                {
                    var trackName = tn.Trim();
                    if (trackName == t.Name)
                    {
                        if (TrackSpecifics != null)
                        {
                            var trackSetting = TrackSpecifics.TrackSettings.Find(j => j.Name.Equals(t.Name));
                            if (trackSetting != null)
                            {
                                // Assigning the setting changes the track object taken from the
                                // section itself.
                                t.Setting = trackSetting;
                            }
                        }
                        toInsertTracks.Add(t);
                    }
                }
            }
            else if (TrackSpecifics != null)
            {
                var trackSetting = TrackSpecifics.TrackSettings.Find(j => j.Name.Equals(t.Name));
                if (trackSetting != null)
                {
                    t.Setting = trackSetting;
                    toInsertTracks.Add(t);
                }
            }
        }

        return true;
    }
}
