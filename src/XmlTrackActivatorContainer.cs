using System;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>The track activation of an edition (which tracks are unlocked how); the edition carries it as read.
/// The user configuration keeps the server's competition calendar in it as sent (Xml, encoded) and decodes it
/// into its Tracks on demand.</summary>
[ProtoContract]
[XmlType("TrackActivation")]
public class XmlTrackActivatorContainer
{
	/// <summary>The calendar as the server sent it: the TrackActivation document, plain or base64.</summary>
	[ProtoMember(1)]
	[XmlAttribute]
	public string Xml;

	/// <summary>The calendar's tracks.</summary>
	[ProtoMember(2)]
	[XmlElement("Track")]
	public XmlTrackActivatorEntry[] Tracks = new XmlTrackActivatorEntry[0];

	/// <summary>Keeps the calendar that the server sent (GetCompetitionCalendar's details).</summary>
	public void UpdateXml(string details)
	{
		Xml = details;
	}

	/// <summary>The calendar decoded from Xml: its tracks (none when nothing was received or it can't be read).</summary>
	public XmlTrackActivatorContainer GetDecoded()
	{
		if (string.IsNullOrEmpty(Xml))
		{
			// When nothing was received, this same object is returned with its tracks as read.
			return this;
		}
		string text = Xml.Trim();
		try
		{
			// After trimming, text that does not start with "<" is taken as base64 of UTF-8; bad
			// base64 lands in the catch.
			if (!text.StartsWith("<"))
			{
				text = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(text));
			}
			XmlSerializer serializer = new XmlSerializer(typeof(XmlTrackActivatorContainer));
			using (System.IO.StringReader reader = new System.IO.StringReader(text))
			{
				XmlTrackActivatorContainer decoded = (XmlTrackActivatorContainer)serializer.Deserialize(reader);
				if (decoded.Tracks == null)
				{
					// Never null, so callers can enumerate the tracks.
					decoded.Tracks = new XmlTrackActivatorEntry[0];
				}
				return decoded;
			}
		}
		catch (Exception e)
		{
			App.Core.Global.LogCategoryError(LogCat.STATE, "TrackActivation: calendar can't be read: " + e.Message, null);
			// Unreadable data gives an empty container, never null.
			return new XmlTrackActivatorContainer();
		}
	}

	/// <summary>The calendar's tracks (decoded from Xml) that match the predicate.</summary>
	public System.Collections.Generic.IEnumerable<XmlTrackActivatorEntry> Where(Func<XmlTrackActivatorEntry, bool> predicate)
	{
		// Decodes again on every call; nothing is cached.
		return System.Linq.Enumerable.Where(GetDecoded().Tracks, predicate);
	}
}
