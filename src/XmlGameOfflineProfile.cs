using System.Collections.Generic;
using System.Xml.Serialization;
using App.Core;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using ProtoBuf;
using Results;

/// <summary>
/// The game's offline profile: beside the achievements it keeps the duels seen on this device, the best training
/// ghost of each track, weather and mode, and the private tournaments that the player takes part in (pending pts).
/// </summary>
[XmlDynamicType]
[XmlType("GameOfflineProfile")]
[ProtoContract, IdForParent(1100)]
public class XmlGameOfflineProfile : XmlOfflineProfile
{
	/// <summary>A private tournament of one of the player's groups: it runs Duration seconds from StartTimestamp (ms since 1970, UTC).</summary>
	[ProtoContract]
	public class PendingPt
	{
		[ProtoMember(1), XmlAttribute]
		public long StartTimestamp;

		[ProtoMember(2), XmlAttribute]
		public long Duration;

		[ProtoMember(3), XmlAttribute]
		public string GroupName;

		[ProtoMember(4), XmlAttribute]
		public bool Notified;
	}

	/// <summary>A recorded ghost (its serialized data) with the track, weather and mode it was driven in and its time.</summary>
	[ProtoContract]
	public class GhostDataPair
	{
		[ProtoMember(1)]
		public string Data;

		[ProtoMember(2), XmlAttribute]
		public string Track;

		[ProtoMember(3), XmlAttribute]
		public Weather Weather;

		[ProtoMember(4), XmlAttribute]
		public GameMode GameMode;

		[ProtoMember(5), XmlAttribute]
		public float Time;

		/// <summary>
		/// Track is compared with ==, so the match is exact and case-sensitive.
		/// </summary>
		public bool Matches(string track, Weather weather, GameMode gameMode)
		{
			return Track == track && Weather == weather && GameMode == gameMode;
		}
	}

	/// <summary>
	/// The member numbers are the protobuf layout and must stay with their fields.
	/// </summary>
	[ProtoMember(1)]
	public List<PendingPt> PendingPts = new List<PendingPt>();

	[ProtoMember(2)]
	public List<string> DuelNicks = new List<string>();

	[ProtoMember(3)]
	public List<XmlOfflineDuelProfile> DuelReplays = new List<XmlOfflineDuelProfile>();

	[ProtoMember(4)]
	public List<int> IgnoredFriendDuels = new List<int>();

	[ProtoMember(5)]
	public List<string> IgnoredOpenFriends = new List<string>();

	[ProtoMember(6)]
	public List<GhostDataPair> TrainingGhosts = new List<GhostDataPair>();

	public GhostDataPair GetTrainingGhost(string track, Weather weather, GameMode gameMode)
	{
		// Null when no ghost has this track, weather and mode.
		return TrainingGhosts.Find(ghost => ghost.Matches(track, weather, gameMode));
	}

	/// <summary>Keeps ghost as the training ghost of its track, weather and mode (in place of the one before).</summary>
	public void SetTrainingGhost(GhostDataPair ghost)
	{
		// Removing first keeps at most one ghost per track, weather and mode.
		RemoveTrainingGhost(ghost.Track, ghost.Weather, ghost.GameMode);
		TrainingGhosts.Add(ghost);
	}

	public void RemoveTrainingGhost(string track, Weather weather, GameMode gameMode)
	{
		TrainingGhosts.RemoveAll(ghost => ghost.Matches(track, weather, gameMode));
	}

	/// <summary>The ghost to race against in training: the player's own best, else the one that the default profile ships with.</summary>
	public static GhostDataPair GetTrainingGhostForRacing(string track, Weather weather, GameMode gameMode, out bool isOwnGhost)
	{
		OfflineProfileManager manager = State.Get<OfflineProfileManager>();
		XmlGameOfflineProfile own = manager.CurrentProfile as XmlGameOfflineProfile;
		GhostDataPair ghost = own != null ? own.GetTrainingGhost(track, weather, gameMode) : null;
		// Set before the fallback, so this stays false when the shipped ghost is used or when no
		// ghost exists.
		isOwnGhost = ghost != null;
		if (ghost == null)
		{
			// The default profile is only read here, never changed.
			XmlGameOfflineProfile shipped = manager.DefaultProfile as XmlGameOfflineProfile;
			ghost = shipped != null ? shipped.GetTrainingGhost(track, weather, gameMode) : null;
		}
		return ghost;
	}
}
