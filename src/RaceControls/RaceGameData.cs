/*
 * Recorded race data and the result bookkeeping around it. RaceGameData holds a list of
 * RaceRoundData rounds plus platform, game mode and ski settings, and derives totals and maxima
 * across the rounds. It serializes through protobuf-net; the ski settings are turned into a string
 * by SkiSettings.Encrypt before writing and restored by Decrypt after reading. RaceInfo keeps the
 * skiers of a race, each parsed from a ghost. It also keeps two ghost result lists: the active
 * ones, and pending ones that SetPending arms and CommitPending swaps in.
 */
using System;
using System.Collections.Generic;
using Achievements2;
using Achievements3;
using AdGeometry;
using App.Core;
using Avatars;
using Magic.Game.Common.User;
using UnityEngine;

namespace RaceControls
{
	[ProtoBuf.ProtoContract]
	public class RaceGameData : RaceData
	{
		/// <summary>
		/// Not serialized; CurrentRound indexes rounds with it, so it must stay between 0 and
		/// rounds.Count - 1.
		/// </summary>
		public int currentRoundIndex;
		
		/// <summary>
		/// Holds the GameMode as an int, set by the main constructor and read back through
		/// GetGameMode.
		/// </summary>
		[ProtoBuf.ProtoMember(3)]
		private readonly int gameMode = 0;
		
		[ProtoBuf.ProtoMember(1)]
		public List<RaceRoundData> rounds = new List<RaceRoundData>();
		
		/// <summary>
		/// 1 for iPhone, 2 for Android, 0 otherwise, matching the order of DeviceTypes.
		/// </summary>
		[ProtoBuf.ProtoMember(2)]
		public int platform = 0;

		/// <summary>
		/// Serialized form of skiSettings: skiSettings carries no tag, so it is encrypted into this
		/// string before serialization and rebuilt from it after deserialization.
		/// </summary>
		[ProtoBuf.ProtoMember(4)]
		private string skiSettingsData = null;
		
		private SkiSettings skiSettings = null;
		
		public RaceGameData()
		{
		}
		
		public RaceGameData(RaceData.DataType dataType, int index, SystemInfo2 systemInfo, AvatarData avatar, SkiSettings settings, GameMode mode) : base(dataType, index, systemInfo, avatar)
		{
			// SetTrack stores a new SkiSettings built from the argument, not the caller's object.
			this.SetTrack(settings);
			switch (Global.BuildTarget())
			{
				case (MagicBuildTarget.iPhone):
					this.platform = 1;
					
					break;
				
				case (MagicBuildTarget.Android):
					this.platform = 2;
					
					break;
				
				default:
					this.platform = 0;
					
					break;
			}
			this.gameMode = (int)mode;
		}
		
		public RaceRoundData CurrentRound()
		{
			// An empty round list is reported through Global.Fail and yields null, which callers
			// must handle.
			if (rounds.Count == 0)
			{
				Global.Fail(string.Empty);
				
				return null;
			}
			return rounds[currentRoundIndex];
		}
		
		public GameMode GetGameMode()
		{
			return (GameMode)gameMode;
		}
		
		public SkiSettings GetTrack()
		{
			return skiSettings;
		}
		
		public void SetTrack(SkiSettings settings)
		{
			skiSettings = new SkiSettings(settings);
		}
		
		[ProtoBuf.ProtoBeforeSerialization]
		private void OnBeforeSerialization()
		{
			// Runs on every protobuf serialization, so the string reflects the settings at that
			// moment.
			skiSettingsData = SkiSettings.Encrypt(skiSettings);
		}
		
		[ProtoBuf.ProtoAfterDeserialization]
		private void OnAfterDeserialization()
		{
			// After deserialization GetTrack returns the decrypted settings.
			skiSettings = SkiSettings.Decrypt(skiSettingsData);
		}
		
		public override string CreateSerializedString()
		{
			string text = base.CreateSerializedString();
			// The size is the character count divided by 1024, e.g. 3072 characters logs 3kB.
			Global.LogCategoryInfo(LogCat.PHYSICS, "RaceGameData size=" + text.Length / 1024f + "kB", null);
			return text;
		}
		
		public override string ToString()
		{
			String text = base.ToString();
			foreach (RaceRoundData current in this.rounds)
			{
				text += current.ToString();
			}
			return text;
		}
		
		public static bool TryParse(String data, out RaceGameData result)
		{
			// A null result from CreateFromString is the only failure signal.
			result = RaceData.CreateFromString< RaceGameData >(data);
			return result != null;
		}
		
		/// <summary>
		/// Sums over all rounds and gives 0 for an empty list; TotalFinalTime and TotalDistance
		/// work the same way.
		/// </summary>
		public int TotalDuration()
		{
			int num = 0;
			foreach (RaceRoundData current in this.rounds)
			{
				num += current.duration;
			}
			return num;
		}
		
		public int TotalFinalTime()
		{
			int num = 0;
			foreach (RaceRoundData current in this.rounds)
			{
				num += current.finalTime;
			}
			return num;
		}
		
		public int MaxJumpDistance()
		{
			// Returns 0 when DataType2 is zero or negative; otherwise the largest round value,
			// starting from 0 so negative values never come out. MaxTopSpeed follows the same
			// rule.
			if (this.DataType2 <= 0)
			{
				return 0;
			}
			int num = 0;
			foreach (RaceRoundData current in this.rounds)
			{
				if (num < current.GetMaxJumpDistance())
				{
					num = current.GetMaxJumpDistance();
				}
			}
			return num;
		}
		
		public int MaxTopSpeed()
		{
			if (this.DataType2 <= 0)
			{
				return 0;
			}
			int num = 0;
			foreach (RaceRoundData current in this.rounds)
			{
				if (num < current.GetTopSpeed())
				{
					num = current.GetTopSpeed();
				}
			}
			return num;
		}
		
		public int TotalDistance()
		{
			int num = 0;
			foreach (RaceRoundData current in this.rounds)
			{
				num += current.distance;
			}
			return num;
		}
		
		public bool AllFinished()
		{
			foreach (RaceRoundData current in this.rounds)
			{
				// A round with a final time of 0 or less counts as unfinished; with no rounds the
				// result is true.
				if (current.finalTime <= 0)
				{
					return false;
				}
			}
			return true;
		}
		
		[ObfuscatorSkipType]
		public enum DeviceTypes
		{
			DEFAULT,
			IPHONE,
			ANDROID
		}

		/// <summary>The race's time (ms), the same as TotalFinalTime.</summary>
		public int GetTime()
		{
			return this.TotalFinalTime();
		}
	}
	
	[ProtoBuf.ProtoContract]
	public class RaceRoundData
	{
		/// <summary>
		/// Each field has a fixed protobuf tag from 1 to 9; the tags identify fields in stored
		/// data, so renumbering them breaks reading earlier data.
		/// </summary>
		[ProtoBuf.ProtoMember(1)]
		public List<int> checkPointTimes = new List<int>();
		[ProtoBuf.ProtoMember(2)]
		public int duration = 0;
		
		[ProtoBuf.ProtoMember(3)]
		public int distance = 0;

		[ProtoBuf.ProtoMember(4)]
		public int finalTime = 0;

		[ProtoBuf.ProtoMember(5)]
		public KeyEventStream keyEvents = new KeyEventStream();

		[ProtoBuf.ProtoMember(6)]
		public int laneIndex = 0;
		
		[ProtoBuf.ProtoMember(7)]
		public int rank = 0;

		[ProtoBuf.ProtoMember(8)]
		protected int maxJumpDistance = 0;

		[ProtoBuf.ProtoMember(9)]
		protected int topSpeed = 0;

		public RaceRoundData()
		{
		}
		
		public int GetMaxJumpDistance()
		{
			return this.maxJumpDistance;
		}
		
		public void SetMaxJumpDistance(int i)
		{
			this.maxJumpDistance = i;
		}
		
		public int GetTopSpeed()
		{
			return this.topSpeed;
		}
		
		public void SetTopSpeed(int i)
		{
			this.topSpeed = i;
		}
		
		public override string ToString()
		{
			string text = "RaceGameDataSingleRound:";
			// A null keyEvents stream prints as zero events.
			int num = (this.keyEvents != null) ? this.keyEvents.GetStates().Count : 0;
			text = text + " KeyEventsCount=" + num;
			text = text + " LaneIdx=" + this.laneIndex;
			text = text + " CheckPointTimes.Count=" + this.checkPointTimes.Count;
			text = text + " Distance=" + this.distance;
			text = text + " FinalTime=" + this.finalTime;
			text = text + " TopSpeed=" + this.GetTopSpeed();
			return text + " MaxJumpDistance=" + this.GetMaxJumpDistance();
		}
	
		/// <summary>The lane the racer ran in this round (0: the player's own side) and the round's time (ms), under the
		/// names the race screens read.</summary>
		public int PlayerIndex { get { return laneIndex; } }

		public int TimeMs { get { return finalTime; } }
	}
	
	public class RaceInfo
	{
		public class SkierRank
		{
			public GhostData.Ghost result;
			
			public RaceGameData race = null;
			
			public bool updateRank = false;
			
			public int skierId = 0;
			
			/// <summary>
			/// Parses the ghost's Data into race, leaving race null on failure. When parsing
			/// succeeds and the ghost is loaded, both the race OS name and the entry nickname are
			/// replaced with the translated "Trainer".
			/// </summary>
			public SkierRank(GhostData.Ghost ghost, int id, bool isUpdatingRank)
			{
				this.result = ghost;
				this.skierId = id;
				this.updateRank = isUpdatingRank;
				if (RaceGameData.TryParse(ghost.Data, out this.race) && this.result.IsLoaded)
				{
					this.race.Info.OsName = StringTable.Translate("Trainer");
					this.result.Entry.Nickname = StringTable.Translate("Trainer");
				}
			}
		}
		
		/// <summary>
		/// activeResults is the current list; pendingResults waits until CommitPending swaps it in,
		/// which happens only after SetPending has set hasPending.
		/// </summary>
		public List<GhostData.Ghost> activeResults = new List<GhostData.Ghost>();
		
		public bool isFinished = false;
		
		private List<RaceInfo.SkierRank> skiers = new List<RaceInfo.SkierRank>();
		
		private List<GhostData.Ghost> pendingResults = new List<GhostData.Ghost>();
		
		public GetRankingCommand.RankingEntry rankInfo = null;
		
		private bool hasPending = false;
		
		public RaceInfo()
		{
		}
		
		public int SkierCount()
		{
			return this.skiers.Count;
		}
		
		public SkierRank AddSkier(GhostData.Ghost ghost, int id, bool isUpdatingRank)
		{
			// A skier added with isUpdatingRank makes its ghost entry the rankInfo; SetRankInfo
			// later pushes a new entry to every skier added this way.
			RaceInfo.SkierRank skierRank = new SkierRank(ghost, id, isUpdatingRank);
			this.skiers.Add(skierRank);
			if (isUpdatingRank)
			{
				this.rankInfo = ghost.Entry;
			}
			return skierRank;
		}
		
		public void AddResult(GhostData.Ghost ghost)
		{
			// Ghosts with null or empty Data are dropped.
			if (!string.IsNullOrEmpty(ghost.Data))
			{
				this.activeResults.Add(ghost);
			}
		}
		
		/// <summary>
		/// Clears the skiers and both result lists but keeps rankInfo and isFinished.
		/// </summary>
		public void Clear()
		{
			this.skiers.Clear();
			this.activeResults.Clear();
			this.pendingResults.Clear();
			this.hasPending = false;
		}
		
		public SkierRank GetSkier(int i)
		{
			// No bounds check: an index outside 0 to SkierCount() - 1 throws
			// ArgumentOutOfRangeException.
			return this.skiers[i];
		}
		
		/// <summary>
		/// Returns the first index with the given id, or -1 with an error log when the id is
		/// negative or absent.
		/// </summary>
		public int FindSkierIndex(int id)
		{
			if (id >= 0)
			{
				for (int j = 0; j < this.skiers.Count; j++)
				{
					if (this.skiers[j].skierId == id)
					{
						return j;
					}
				}
			}
			Global.LogError("RaceInfo: index for skier found.", null);
			return -1;
		}
		
		/// <summary>
		/// A miss returns a new empty RankingEntry instead of null, after logging.
		/// </summary>
		public GetRankingCommand.RankingEntry GetRankForSkier(int id)
		{
			if (id >= 0)
			{
				foreach (RaceInfo.SkierRank current in this.skiers)
				{
					if (current.skierId == id)
					{
						return current.result.Entry;
					}
				}
			}
			Global.LogError("RaceInfo: no rank info found for skier.", null);
			return new GetRankingCommand.RankingEntry();
		}
		
		/// <summary>
		/// Does nothing unless SetPending armed it; then activeResults becomes exactly the pending
		/// list, without AddResult's empty Data filter, and the flag is cleared.
		/// </summary>
		public void CommitPending()
		{
			if (this.hasPending)
			{
				this.hasPending = false;
				this.activeResults.Clear();
				this.activeResults.AddRange(this.pendingResults);
				this.pendingResults.Clear();
			}
		}
		
		/// <summary>
		/// Adds without setting hasPending, so a queued ghost takes effect only if SetPending ran
		/// before it; a later SetPending clears it.
		/// </summary>
		public void QueuePending(GhostData.Ghost ghost)
		{
			this.pendingResults.Add(ghost);
		}
		
		/// <summary>
		/// Arms the swap even for a null list, so the next CommitPending empties activeResults.
		/// </summary>
		public void SetPending(List< GhostData.Ghost > L)
		{
			this.pendingResults.Clear();
			this.hasPending = true;
			if (L == null)
			{
				return;
			}
			this.pendingResults.AddRange(L);
		}
		
		public void ClearSkiers()
		{
			this.skiers.Clear();
		}
		
		/// <summary>
		/// Replaces the active results directly and cancels any pending swap; a null list leaves
		/// them empty.
		/// </summary>
		public void SetResults(List< GhostData.Ghost > L)
		{
			this.pendingResults.Clear();
			this.hasPending = false;
			this.activeResults.Clear();
			if (L == null)
			{
				return;
			}
			foreach (GhostData.Ghost current in L)
			{
				this.AddResult(current);
			}
		}
		
		/// <summary>
		/// Stores the entry and assigns it to each skier added with isUpdatingRank.
		/// </summary>
		public void SetRankInfo(GetRankingCommand.RankingEntry entry)
		{
			this.rankInfo = entry;
			foreach (RaceInfo.SkierRank current in this.skiers)
			{
				if (current.updateRank)
				{
					current.result.Entry = entry;
				}
			}
		}

		/// <summary>The ranking entry of the race (rankInfo) under the name the result screens read.</summary>
		public GetRankingCommand.RankingEntry RankInfo { get { return rankInfo; } }
	}
}
