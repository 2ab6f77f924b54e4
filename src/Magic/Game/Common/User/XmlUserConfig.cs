using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.User
{
	/// <summary>The user's settings: its defaults are a section of the app config, the user's own copy is kept
	/// by the UserConfigManager.</summary>
	[ProtoContract]
	[ProtoInclude(100, typeof(XmlGameUserConfig))]
	[XmlType("UserConfig")]
	public class XmlUserConfig : XmlSection
	{
		/// <summary>
		/// Member numbers share one range with XmlGameUserConfig's ProtoInclude tag 100, so 100
		/// must not be reused.
		/// </summary>
		[ProtoMember(1)]
		[XmlAttribute]
		public string Language;

		[ProtoMember(2)]
		[XmlArray]
		public List<SoundGroupPair> SoundVolumes = new List<SoundGroupPair>();

		[ProtoMember(3)]
		[XmlAttribute]
		public GameMode GameMode;

		/// <summary>
		/// Holds a RaceType value as an int.
		/// </summary>
		[ProtoMember(4)]
		[XmlAttribute]
		public int RaceType;

		[ProtoMember(5)]
		[XmlAttribute]
		public string TrackName;

		/// <summary>
		/// Holds a Weather value as an int.
		/// </summary>
		[ProtoMember(6)]
		[XmlAttribute]
		public int Weather;

		/// <summary>The tracking events already reported for this player (TrackEventOnce).</summary>
		[ProtoMember(7)]
		[XmlElement("TrackedEvent")]
		public List<string> TrackedEvents = new List<string>();

		/// <summary>The IGA ad statistics of each profile, encoded (ProfileStats.ToLocationCommand), kept until they are sent.</summary>
		[ProtoMember(8)]
		[XmlElement("ProfileStats")]
		public List<string> ProfileStats = new List<string>();

		/// <summary>True when Facebook asks the player to log in (after a logout); cleared when the user info is asked for.</summary>
		[ProtoMember(20)]
		[XmlAttribute]
		public bool ShowSocialLogin;

		/// <summary>The push-message token of the device (StateInitPushMessage) and whether the plug-in registered it; sent to the shop server.</summary>
		[ProtoMember(21)]
		[XmlAttribute]
		public string PushMessageToken = string.Empty;

		[ProtoMember(22)]
		[XmlAttribute]
		public bool PushMessageTokenValid;

		/// <summary>True the first time the event is asked for (it is then remembered), false after.</summary>
		public bool TrackEventOnce(string eventName)
		{
			// Names compare exactly, with case. The list only grows here.
			if (TrackedEvents.Contains(eventName))
			{
				return false;
			}
			TrackedEvents.Add(eventName);
			return true;
		}

		/// <summary>True once the inventory was registered on the shop server (StateInitEconomy); cleared when the economy is reset.</summary>
		[ProtoMember(23)]
		[XmlAttribute]
		public bool ShopServerRegistered;

		/// <summary>The local push messages scheduled with the plug-in (PushMessageAndroidManager).</summary>
		[ProtoMember(24)]
		[XmlElement("ScheduledNotification")]
		public List<ScheduledNotification> ScheduledNotifications = new List<ScheduledNotification>();
		/// <summary>The server's competition calendar (the track activation), as last received.</summary>
		[ProtoMember(25)]
		[XmlElement]
		public XmlTrackActivatorContainer TrackActivation = new XmlTrackActivatorContainer();

		/// <summary>The tournament that the player entered last (sent with the analytics of a track activation).</summary>
		[ProtoMember(26)]
		[XmlAttribute]
		public int TournamentId;

		/// <summary>The settings of the edition's tracks (access, race calendar, championship stage).</summary>
		[XmlIgnore]
		public List<XmlTrackSetting> TrackSettings
		{
			get
			{
				XmlAppEdition edition = global::State.Get<GameArgumentsBase>().Edition;
				// Without an edition or track specifics, a new empty list is returned and
				// additions to it are lost.
				return (edition != null && edition.TrackSpecifics != null) ? edition.TrackSpecifics.TrackSettings : new List<XmlTrackSetting>();
			}
		}

		/// <summary>The settings of the named track (null for a track the edition has no settings of).</summary>
		public XmlTrackSetting GetTrackSetting(string trackName)
		{
			// Matched case-insensitively in the current culture, and the first match wins. A
			// setting with a null Name throws.
			return TrackSettings.Find(ts => ts.Name.Equals(trackName, System.StringComparison.CurrentCultureIgnoreCase));
		}
	}
}
