/*
 * Achievement records that are serialized with protobuf-net and turned into display text and icon
 * paths. AchievementBase builds string-table keys as prefix + suffix for the title and prefix +
 * "Desc" + suffix for the description. Each subclass supplies its own prefix and suffix and fills
 * placeholders in the translated text. Triggered, level and track achievements are told apart by
 * their IdForParent values. Their icon names and trigger values come from the
 * XmlAppSectionAchievements config section, looked up by Id, or by Id and WeatherId for level
 * achievements.
 */
namespace Achievements
{
	using App.Configuration;
	using App.Core;
	using ProtoBuf;
	using UnityEngine;

	[ProtoContract]
	public class AchievementBase
	{
		/// <summary>
		/// The ProtoMember tag numbers, not field order, define the serialized layout, so changing
		/// a tag makes previously saved data read into the wrong field.
		/// </summary>
		[ProtoMember(1)]
		public int Id;
		[ProtoMember(2)]
		public int Variant;

		public AchievementBase ()
		{
			Id = 0;
			Variant = 0;
		}

		/// <summary>
		/// The second argument is stored in Variant whatever its parameter name;
		/// TriggeredAchievement passes its level through here.
		/// </summary>
		public AchievementBase (int id, int episode)
		{
			Id = id;
			Variant = episode;
		}

		/// <summary>
		/// On mobile a platform-specific text is tried first under the key with ".Mobile" appended.
		/// With the base prefix and suffix and Id 5 the keys are "Desc5.Mobile" and then "Desc5".
		/// An empty result (the fallback value) means no mobile text exists, so the ordinary key is
		/// used.
		/// </summary>
		public virtual string GetDescription ()
		{
			if (Global.CurrentMagicPlatform () == MagicPlatform.MOBILE) {
				string mtext = StringTable.TranslateWithFallback (GetKeyPrefix () + "Desc" + GetKeySuffix () + ".Mobile", string.Empty);
				if (!string.IsNullOrEmpty (mtext)) {
					return mtext;
				}
			}

			return StringTable.Translate (GetKeyPrefix () + "Desc" + GetKeySuffix ());
		}

		public virtual string GetIconPath ()
		{
			return string.Empty;
		}

		public virtual string GetTitle ()
		{
			return StringTable.Translate (GetKeyPrefix () + GetKeySuffix ());
		}

		protected virtual string GetKeyPrefix ()
		{
			return string.Empty;
		}

		/// <summary>
		/// The default suffix is the Id as text, so the base title key for Id 5 is just "5".
		/// </summary>
		protected virtual string GetKeySuffix ()
		{
			return string.Empty + Id;
		}
	}

	[ProtoContract, IdForParent(1000)]
	public class TriggeredAchievement : AchievementBase
	{
		/// <summary>
		/// Config entry cached by EnsureLoaded on first use. It has no ProtoMember, so it is not
		/// serialized and is looked up again after deserialization.
		/// </summary>
		protected XmlAppTriggeredAchievement triggeredData;

		public TriggeredAchievement ()
		{
		}
		
		public TriggeredAchievement (int id, int level) : base (id, level)
		{
		}

		/// <summary>
		/// The icon file name comes from the config entry: Icon "cup" gives "Gui/Textures/cup.png".
		/// </summary>
		public override string GetIconPath ()
		{
			EnsureLoaded ();
			return "Gui/Textures/" + triggeredData.Icon + ".png";
		}

		protected override string GetKeyPrefix ()
		{
			return "AchievementTri";
		}

		/// <summary>
		/// The base call builds its key through GetKeySuffix, which already loads the entry; %tv%
		/// is then replaced by the configured TriggerAtValue.
		/// </summary>
		public override string GetDescription ()
		{
			string desc = base.GetDescription ();
			EnsureLoaded ();

			desc = desc.Replace ("%tv%", triggeredData.TriggerAtValue.ToString ());

			return desc;
		}

		/// <summary>
		/// The configured Name wins over the numeric Id. The title key is "AchievementTri" + Name,
		/// or "AchievementTri" + Id when the entry has no name.
		/// </summary>
		protected override string GetKeySuffix ()
		{
			EnsureLoaded ();
			string name = triggeredData.Name;
			if (string.IsNullOrEmpty (name)) {
				name = string.Empty + Id;
			}

			return name;
		}

		/// <summary>
		/// Loads the entry once per instance when it is found. When the lookup fails it logs an
		/// error and leaves the field null, so the next call tries again.
		/// </summary>
		protected void EnsureLoaded ()
		{
			if (triggeredData == null) {
				triggeredData = AppConfig2.GetSection<XmlAppSectionAchievements> ().GetTriggered (Id);
				if (triggeredData == null) {
					Global.LogError ("Achievement: can not find xml entry for id " + Id);
				}
			}
		}
	}

	[ProtoContract, IdForParent(1002)]
	public class LevelAchievement : AchievementBase, System.IEquatable<LevelAchievement>
	{
		/// <summary>
		/// Tags 1 to 4 are assigned out of declaration order; the wire format follows the tags.
		/// </summary>
		[ProtoMember(1)]
		public int Level;
		[ProtoMember(3)]
		public int Sequence;
		[ProtoMember(4)]
		public int WeatherId;
		[ProtoMember(2)]
		public int Amount;

		public LevelAchievement ()
		{
		}

		/// <summary>
		/// Parameters map onto fields by position, not by name: episode goes to Variant, value to
		/// Amount and time to Sequence.
		/// </summary>
		public LevelAchievement (int id, int episode, int level, int weatherId, int value, int time)
		{
			Id = id;
			Variant = episode;
			Level = level;
			WeatherId = weatherId;
			Amount = value;
			Sequence = time;
		}

		/// <summary>
		/// Only Id and WeatherId are compared, so two entries that differ only in Level, Amount or
		/// Sequence count as equal.
		/// </summary>
		public bool Equals (LevelAchievement other)
		{
			return (Id == other.Id) && (WeatherId == other.WeatherId);
		}

		public override string GetDescription ()
		{
			string desc = base.GetDescription ();
			ReplacePlaceholders (ref desc);

			return desc;
		}

		/// <summary>
		/// Levels 40 to 43 append a one-letter suffix to the configured icon name; Icon "coin" at
		/// Level 41 gives "Gui/Textures/coinS.png". Any other level uses the name unchanged. The
		/// entry is looked up by Id and WeatherId.
		/// </summary>
		public override string GetIconPath ()
		{
			string icon = GetXmlEntry ().Icon;
			icon += Level == 40 ? "B" : string.Empty;
			icon += Level == 41 ? "S" : string.Empty;
			icon += Level == 42 ? "G" : string.Empty;
			icon += Level == 43 ? "D" : string.Empty;

			return "Gui/Textures/" + icon + ".png";
		}

		/// <summary>
		/// The title is the base title followed by a space and the translation of
		/// "AchievementLevel" + Level, for example the keys "AchievementColl7_2" and
		/// "AchievementLevel41".
		/// </summary>
		public override string GetTitle ()
		{
			string name = base.GetTitle ();
			name += " " + StringTable.Translate ("AchievementLevel" + Level);
			
			return name;
		}

		protected override string GetKeyPrefix ()
		{
			return "AchievementColl";
		}

		/// <summary>
		/// Appends the weather so each weather gets its own text. Id 7 with WeatherId 2 gives
		/// suffix "7_2", title key "AchievementColl7_2" and description key
		/// "AchievementCollDesc7_2".
		/// </summary>
		protected override string GetKeySuffix ()
		{
			string name = base.GetKeySuffix ();
			name += "_" + WeatherId;
			
			return name;
		}

		public override string ToString ()
		{
			return "" + Id + " " + Variant + " Level: " + Level + " WeatherId: " + WeatherId + "";
		}

		/// <summary>
		/// Amount is the single source for every placeholder. %c% shows it raw, %m% and %km% show
		/// it divided by 1000 with two decimals in the current culture (1500 gives "1.50"), and %t%
		/// treats it as milliseconds.
		/// </summary>
		public void ReplacePlaceholders (ref string text)
		{
			int challVal = Amount;
			text = text.Replace ("%c%", challVal.ToString ());
			text = text.Replace ("%m%", (challVal * 0.001f).ToString ("0.00"));
			text = text.Replace ("%km%", (challVal * 0.001f).ToString ("0.00"));
			text = text.Replace ("%t%", FormatTime (challVal));
		}

		private string FormatTime (int time)
		{
			// Milliseconds are truncated to whole seconds and then split. For 3725500: 3725 s, 62
			// min, 1 hour, leaving 2 min and 5 s, formatted as "1:02:05". Hours are not padded.
			int form = (int)(time * 0.001f);
			int min = form / 60;
			int hours = min / 60;
			min -= hours * 60;
			form -= hours * 3600 + (min * 60);

			return hours + ":" + min.ToString ("00") + ":" + form.ToString ("00");
		}

		private XmlAppCollectibleAchievement GetXmlEntry ()
		{
			// Null when no entry exists for this Id and WeatherId; the error is logged and the
			// null is still returned.
			XmlAppCollectibleAchievement achiv = AppConfig2.GetSection<XmlAppSectionAchievements> ().GetCollectible (Id, WeatherId);
			if (achiv == null) {
				Global.LogError ("Achievement: can not find xml entry for id " + Id);
			}
			
			return achiv;
		}
	}

	[ProtoContract, IdForParent(1001)]
	public class TrackAchievement : AchievementBase, System.IEquatable<TrackAchievement>
	{
		/// <summary>
		/// Achievement Id that always shows the attended text instead of a tournament rank.
		/// </summary>
		public const int AttendedTrackId = 39;
		[ProtoMember(2)]
		public int TrackId;
		[ProtoMember(3)]
		public int WeatherId;
		[ProtoMember(1)]
		public int TournamentId;

		public TrackAchievement ()
		{
		}

		/// <summary>
		/// value is stored in WeatherId and tourId in TournamentId.
		/// </summary>
		public TrackAchievement (int id, int episode, int tourId, int track, int value)
		{
			Id = id;
			Variant = episode;
			TournamentId = tourId;
			TrackId = track;
			WeatherId = value;
		}

		public bool Equals (TrackAchievement other)
		{
			return (Id == other.Id) && (TournamentId == other.TournamentId) && (TrackId == other.TrackId) && (WeatherId == other.WeatherId);
		}

		public override string GetDescription ()
		{
			// The track name key is found by TrackId through GameArgumentsBase and translated. It
			// then fills %t% of the shared "AchievementTrackDesc" text, so the base key scheme is
			// not used here.
			string trackD = State.Get<GameArgumentsBase> ().FindTrackNameById (System.Convert.ToInt32 (TrackId));
			string trackName = StringTable.Translate (trackD);
			string desc = StringTable.Translate ("AchievementTrackDesc");
			desc = desc.Replace ("%t%", trackName);

			return desc;
		}

		public override string GetIconPath ()
		{
			return "Gui/Textures/" + GetXmlEntry ().Icon + ".png";
		}

		/// <summary>
		/// The title is the translated track name, then ": ", then the progress text.
		/// </summary>
		public override string GetTitle ()
		{
			string trackD = State.Get<GameArgumentsBase> ().FindTrackNameById (System.Convert.ToInt32 (TrackId));
			string trackName = StringTable.Translate (trackD);
			string name = trackName + ": ";
			name += GetProgressText ();
		
			return name;
		}

		public override string ToString ()
		{
			return "" + Id + " Track: " + TrackId + " Tournament: " + TournamentId + " WeatherId: " + WeatherId + "";
		}

		/// <summary>
		/// The rank text, with %r% replaced by the stored score, is used only when Id is not 39 and
		/// CompetitionRanks exists and holds TournamentId. Every other case falls back to the
		/// attended text.
		/// </summary>
		public string GetProgressText ()
		{
			string res = string.Empty;
			if (Id == AttendedTrackId) {
				res = StringTable.Translate ("AchievementTrackAttended");
			} else {
				Achievements2.RankInfo cr;
				if (State.Get<GameDataManager> ().CompetitionRanks != null &&
				    State.Get<GameDataManager> ().CompetitionRanks.TryGetValue (TournamentId, out cr)) {
					res = StringTable.Translate ("AchievementTrackValue");
					res = res.Replace ("%r%", cr.Score.ToString ());
				} else {
					res = StringTable.Translate ("AchievementTrackAttended");
				}
			}
			
			return res;
		}

		private XmlAppTournamentAchievement GetXmlEntry ()
		{
			// Looked up by Id alone; a missing entry is logged and returned as null.
			XmlAppTournamentAchievement achiv = AppConfig2.GetSection<XmlAppSectionAchievements> ().GetTournament (Id);
			if (achiv == null) {
				Global.LogError ("Achievement: can not find xml entry for id " + Id);
			}

			return achiv;
		}
	}

}
