/*
 * Client commands for qualifying, tournament and video modes, friend rankings, duels, inventory,
 * offers and device registration. Each constructor picks a command name and adds parameters, and
 * ParseResponse reads positional reply values into public fields. Several replies carry
 * comma-separated records, often inside parentheses. AcceptFriendDuelRequest.SetMessage and
 * DuelRecordParser turn these into RankingEntry objects, but each expects a different field order,
 * and FriendDuelInfo.Resolve reuses SetMessage. GetFriendDuelRequest fills both halves of a
 * FriendDuelPair before Normalize parses them. The protobuf and XML attributes on the pair store
 * only the raw text fields; the parsed values are rebuilt by Resolve.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerCalls
{
	public class StartQualifyingModeRequest : Networking.ClientCommand
	{
		public string SecondValue;

		public string FirstValue;

		public StartQualifyingModeRequest(State state)
			: base(state, "startqualifyingmode")
		{
		}

		/// <summary>
		/// Reads the first two reply values as strings whenever the base reports no error.
		/// </summary>
		public override bool ParseResponse()
		{
			if (!base.HasError())
			{
				base.TryGetResponse("0", out this.FirstValue);
				base.TryGetResponse("1", out this.SecondValue);
				return true;
			}
			return false;
		}
	}

	public class StartTournamentModeRequest : Networking.ClientCommand
	{
		public enum TournamentState
		{
			ISRUNNING = 0,
			NOTSTARTED = 1,
			ISOVER = 2,
		}

		public StartTournamentModeRequest.TournamentData Tournament;

		public StartTournamentModeRequest(State state, int trackId, Magic.Game.Common.User.GameMode raceClass = Magic.Game.Common.User.GameMode.DEFAULT)
			: base(state, "starttournamentmode")
		{
			base.AddParameter("trackid", trackId);
			base.AddParameter("raceclass", (int)raceClass);
		}

		/// <summary>
		/// Selects a tournament by its id instead of by track and race class.
		/// </summary>
		public StartTournamentModeRequest(State state, int privateTournamentId, int mode)
			: base(state, "starttournamentmode")
		{
			base.AddParameter("tournamentid", privateTournamentId);
		}

		/// <summary>
		/// Reads eleven positional values, 0 to 10, into a new TournamentData and assigns it only
		/// when parsing succeeds. The open flag and both times are converted after they are read.
		/// </summary>
		public override bool ParseResponse()
		{
			if (!base.HasError())
			{
				StartTournamentModeRequest.TournamentData tournament = new StartTournamentModeRequest.TournamentData();
				int isOpen;
				long startMillis;
				long endMillis;
				base.TryGetResponse("0", out tournament.Code);
				base.TryGetResponse("1", out tournament.Id);
				base.TryGetResponse("2", out tournament.Title);
				base.TryGetResponse("3", out isOpen);
				base.TryGetResponse("4", out tournament.Capacity);
				base.TryGetResponse("5", out tournament.Location);
				base.TryGetResponse("6", out tournament.Mode);
				base.TryGetResponse("7", out tournament.Players);
				base.TryGetResponse("8", out tournament.Entries);
				base.TryGetResponse("9", out startMillis);
				base.TryGetResponse("10", out endMillis);
				// Only the value 1 counts as open.
				tournament.IsOpen = (isOpen == 1);
				// Times arrive as milliseconds since the Unix epoch. For example, 86,400,000 gives
				// 2 January 1970 00:00. The date has an unspecified kind, so ToLocalTime treats it
				// as UTC before converting it.
				DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
				tournament.StartTime = dateTime.AddMilliseconds((double)startMillis).ToLocalTime();
				tournament.EndTime = dateTime.AddMilliseconds((double)endMillis).ToLocalTime();
				this.Tournament = tournament;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Note is not filled by ParseResponse.
		/// </summary>
		public class TournamentData
		{
			public string Note;

			public System.DateTime EndTime;

			public int Entries;

			public bool IsOpen;

			public string Location;

			public string Title;

			public int Id;

			public string Code;

			public System.DateTime StartTime;

			public int Capacity;

			public int Mode;

			public int Players;
		}
	}

	public class StartVideoModeRequest : Networking.ClientCommand
	{
		public System.Collections.Generic.List<VideoMode> VideoModes;

		public StartVideoModeRequest(State state)
			: base(state, "startvideomode")
		{
		}

		/// <summary>
		/// Value 0 holds the mode count, and each mode then takes five values: name, width, height,
		/// bits and rate. With a count of 2, the first mode reads keys 1 to 5 and the second reads
		/// keys 6 to 10. A new list is built on every call.
		/// </summary>
		public override bool ParseResponse()
		{
			if (!base.HasError())
			{
				this.VideoModes = new System.Collections.Generic.List<VideoMode>();
				int count;
				base.TryGetResponse("0", out count);
				for (int i = 0; i < 5 * count; i += 5)
				{
					VideoMode mode = new VideoMode();
					base.TryGetResponse((i + 1).ToString(), out mode.Name);
					base.TryGetResponse((i + 2).ToString(), out mode.Width);
					base.TryGetResponse((i + 3).ToString(), out mode.Height);
					base.TryGetResponse((i + 4).ToString(), out mode.Bits);
					base.TryGetResponse((i + 5).ToString(), out mode.Rate);
					this.VideoModes.Add(mode);
				}
				return true;
			}
			return false;
		}
	}

	public class VideoMode
	{
		public int Width;

		public string Name;

		public int Height;

		public int Bits;

		public int Rate;

		/// <summary>
		/// Joins the fields with spaces, for example "HD 1280 720 32 60".
		/// </summary>
		public override string ToString()
		{
			return string.Concat(new object[]
			{
				this.Name,
				" ",
				this.Width,
				" ",
				this.Height,
				" ",
				this.Bits,
				" ",
				this.Rate
			});
		}
	}

	public class UpdateFriendRankingRequest : Networking.ClientCommand
	{
		public System.Collections.Generic.List<Achievements2.GetRankingCommand.RankingEntry> Friends = new System.Collections.Generic.List<Achievements2.GetRankingCommand.RankingEntry>();

		public System.Collections.Generic.List<Achievements2.GetRankingCommand.RankingEntry> Opponents = new System.Collections.Generic.List<Achievements2.GetRankingCommand.RankingEntry>();

		/// <summary>
		/// The friend nicks are sent as one parenthesised list. ["ann","bo"] aggregates to
		/// "(ann,bo,", and trimming the trailing comma and closing the bracket gives "(ann,bo)". An
		/// empty list gives "()".
		/// </summary>
		public UpdateFriendRankingRequest(int track, int weatherId, Magic.Game.Common.User.GameMode raceClass, System.Collections.Generic.IEnumerable<string> friendNicks)
			: base(null, "updatefriendranking")
		{
			base.AddParameter("trackid", track);
			base.AddParameter("weatherid", weatherId);
			base.AddParameter("raceclass", (int)raceClass);
			string name = "fbfriends";
			string seed = "(";
			base.AddParameter(name, friendNicks.Aggregate(seed, (list, nick) => list + nick + ",").TrimEnd(new char[]
			{
				','
			}) + ")");
		}

		/// <summary>
		/// Uses the same friend-list format but selects the ranking by tournament id.
		/// </summary>
		public UpdateFriendRankingRequest(int tournament, System.Collections.Generic.IEnumerable<string> friendNicks)
			: base(null, "updatefriendranking")
		{
			base.AddParameter("tournamentid", tournament);
			string name = "fbfriends";
			string seed = "(";
			base.AddParameter(name, friendNicks.Aggregate(seed, (list, nick) => list + nick + ",").TrimEnd(new char[]
			{
				','
			}) + ")");
		}

		/// <summary>
		/// Needs at least two values: friends at 0 and opponents at 1. Each token is parsed by
		/// RankingEntry.Parse. The first token that fails returns false and leaves the entries
		/// already added in the lists.
		/// </summary>
		public override bool ParseResponse()
		{
			if (!base.HasError() && base.GetResponseCount() > 1)
			{
				string friends;
				base.GetResponseAt(0, out friends);
				string opponents;
				base.GetResponseAt(1, out opponents);
				App.Configuration.ValueReader reader = new App.Configuration.ValueReader(ref friends);
				while (reader.HasMore())
				{
					Achievements2.GetRankingCommand.RankingEntry friend = new Achievements2.GetRankingCommand.RankingEntry();
					if (!friend.Parse(reader.NextToken()))
					{
						return false;
					}
					this.Friends.Add(friend);
				}
				reader = new App.Configuration.ValueReader(ref opponents);
				while (reader.HasMore())
				{
					Achievements2.GetRankingCommand.RankingEntry opponent = new Achievements2.GetRankingCommand.RankingEntry();
					if (!opponent.Parse(reader.NextToken()))
					{
						return false;
					}
					this.Opponents.Add(opponent);
				}
				return true;
			}
			return false;
		}
	}

	public class AcceptFriendDuelRequest : Networking.ClientCommand
	{
		public bool Accepted;

		public int DuelId;

		public float Seconds;

		public string PlayerName;

		public string PlayerInfo;

		public System.Collections.Generic.KeyValuePair<string, int> Score;

		public Achievements2.GetRankingCommand.RankingEntry OpponentRecord;

		public Achievements2.GetRankingCommand.RankingEntry ChallengerRecord;

		public AcceptFriendDuelRequest(State state, int duelId, bool accept)
			: base(state, "acceptfriendduel")
		{
			this.Accepted = accept;
			base.AddParameter("friendduelid", duelId);
			base.AddParameter("accept", accept ? 1 : 0);
		}

		/// <summary>
		/// The defaults are set before the error check, so a failed request leaves DuelId at -1 and
		/// both names empty.
		/// </summary>
		public override bool ParseResponse()
		{
			this.DuelId = -1;
			this.PlayerName = string.Empty;
			this.PlayerInfo = string.Empty;
			if (!base.HasError())
			{
				base.TryGetResponse("0", out this.DuelId);
				int millis;
				base.TryGetResponse("1", out millis);
				// Converts milliseconds to seconds, so 65432 becomes 65.432.
				this.Seconds = millis / 1000f;
				base.TryGetResponse("2", out this.PlayerName);
				base.TryGetResponse("3", out this.PlayerInfo);
				string score;
				base.TryGetResponse("4", out score);
				// The score is read only when it is present: first a key token, then an integer.
				if (!string.IsNullOrEmpty(score))
				{
					App.Configuration.ValueReader reader = new App.Configuration.ValueReader(ref score);
					string key = reader.NextToken();
					int value = reader.NextInt();
					this.Score = new System.Collections.Generic.KeyValuePair<string, int>(key, value);
				}
				string s;
				base.TryGetResponse("5", out s);
				// Values 5 and 6 hold the challenger's and the opponent's records, in SetMessage's
				// field order.
				this.ChallengerRecord = AcceptFriendDuelRequest.SetMessage(s);
				base.TryGetResponse("6", out s);
				this.OpponentRecord = AcceptFriendDuelRequest.SetMessage(s);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Strips the outer parentheses, splits on commas and reads five fields in order: nickname,
		/// country, flags (an integer), detail and note. For example, "(ann,de,3,x,y)" gives Flags
		/// 3. A record with fewer than five fields throws when indexed, and non-numeric flags throw
		/// FormatException.
		/// </summary>
		public static Achievements2.GetRankingCommand.RankingEntry SetMessage(string record)
		{
			Achievements2.GetRankingCommand.RankingEntry entry = new Achievements2.GetRankingCommand.RankingEntry();
			if (record[0] == '(' && record.Length >= 2)
			{
				record = record.Substring(1, record.Length - 2);
			}
			string[] array = record.Split(new char[]
			{
				','
			});
			entry.Nickname = array[0];
			entry.Country = array[1];
			entry.Flags = System.Convert.ToInt32(array[2]);
			entry.Detail = array[3];
			entry.Note = array[4];
			return entry;
		}
	}

	public class AcquireDuelRequest : Networking.ClientCommand
	{
		public AcquiredDuelData Duel;

		public AcquireDuelRequest(State state)
			: base(state, "acquireduel")
		{
		}

		/// <summary>
		/// Reply order: 0 to 3 hold id, wins, losses and draws; 4 the score; 5 and 6 the two names;
		/// 7 the level; 8 the time in milliseconds. Values 9 and 10 are the opponent's and own
		/// records in DuelRecordParser's order. Here the score is parsed whether or not it is
		/// present.
		/// </summary>
		public override bool ParseResponse()
		{
			if (!base.HasError())
			{
				this.Duel = new AcquiredDuelData();
				base.TryGetResponse("0", out this.Duel.Id);
				base.TryGetResponse("1", out this.Duel.Wins);
				base.TryGetResponse("2", out this.Duel.Losses);
				base.TryGetResponse("3", out this.Duel.Draws);
				string score;
				base.TryGetResponse("4", out score);
				global::App.Configuration.ValueReader reader = new global::App.Configuration.ValueReader(ref score);
				string key = reader.NextToken();
				int value = reader.NextInt();
				this.Duel.Score = new System.Collections.Generic.KeyValuePair<string, int>(key, value);
				base.TryGetResponse("5", out this.Duel.PlayerName);
				base.TryGetResponse("6", out this.Duel.OpponentName);
				base.TryGetResponse("7", out this.Duel.Level);
				int millis;
				base.TryGetResponse("8", out millis);
				this.Duel.Time = millis / 1000f;
				string text;
				base.TryGetResponse("9", out text);
				this.Duel.OpponentRecord = new DuelRecordParser(text).ToRecord();
				base.TryGetResponse("10", out text);
				this.Duel.OwnRecord = new DuelRecordParser(text).ToRecord();
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Inherits Won, Played and both records from DuelStats. Wins and Losses start at -1 until a
	/// reply sets them.
	/// </summary>
	public class FriendDuelData : GetFriendDuelStatsRequest.DuelStats
	{
		public int Level;

		public float Time;

		public int Draws;

		public int Id;

		public int Wins = -1;

		public int Losses = -1;

		public string PlayerName = string.Empty;

		public string OpponentName = string.Empty;

		public bool IsFinished;

		public bool IsActive;

		public bool IsHost;

		public bool IsRematch;

		/// <summary>The duel's result is in and the player won it (the finished-duel screen keeps its result in IsActive, and
		/// whether the player won in IsHost).</summary>
		public bool amS
		{
			get { return this.IsActive && this.IsHost; }
		}

		/// <summary>The duel's result is in and the player lost it.</summary>
		public bool ams
		{
			get { return this.IsActive && !this.IsHost; }
		}

		/// <summary>The opponent of the duel: the name and the race time (ms) that the player races against.</summary>
		public class OpponentInfo
		{
			public string Name;

			public int Time;
		}

		/// <summary>
		/// Builds a new object on every read. The record's nickname is preferred over OpponentName,
		/// and Time is converted back to milliseconds with a truncating cast.
		/// </summary>
		public FriendDuelData.OpponentInfo Opponent
		{
			get
			{
				return new FriendDuelData.OpponentInfo
				{
					Name = (this.OpponentRecord != null) ? this.OpponentRecord.Nickname : this.OpponentName,
					Time = (int)(this.Time * 1000f)
				};
			}
		}

		/// <summary>A won duel may be shared on Facebook (the post tells by how much the player beat the opponent).</summary>
		public bool IsFacebookShareEnabled
		{
			get { return this.amS; }
		}

		/// <summary>The opponent's online record is known (the post names the opponent).</summary>
		public bool EnableOnlineTitles
		{
			get { return this.OpponentRecord != null; }
		}
	}

	/// <summary>
	/// Adds the score key and value that AcquireDuelRequest reads.
	/// </summary>
	public class AcquiredDuelData : FriendDuelData
	{
		public System.Collections.Generic.KeyValuePair<string, int> Score;
	}

	public class FriendDuelChallengeRequest : Networking.ClientCommand
	{
		public FriendDuelData Duel;

		public string FriendNick;

		private bool isRematch;

		/// <summary>
		/// With the default lastDuelId of -1 this is a new challenge. Any id of 0 or more marks a
		/// rematch and sends lastduelid.
		/// </summary>
		public FriendDuelChallengeRequest(State state, string friendNick, int lastDuelId = -1)
			: base(state, "friendduelchallenge")
		{
			this.FriendNick = friendNick;
			base.AddParameter("friendnick", friendNick);
			if (lastDuelId > -1)
			{
				this.isRematch = true;
				base.AddParameter("lastduelid", lastDuelId);
			}
		}

		public override bool ParseResponse()
		{
			if (!base.HasError())
			{
				this.Duel = new FriendDuelData();
				base.TryGetResponse("0", out this.Duel.Id);
				base.TryGetResponse("1", out this.Duel.Wins);
				base.TryGetResponse("2", out this.Duel.Losses);
				base.TryGetResponse("3", out this.Duel.Draws);
				base.TryGetResponse("4", out this.Duel.Level);
				int millis;
				base.TryGetResponse("5", out millis);
				this.Duel.Time = millis / 1000f;
				// IsRematch comes from the constructor, not from the reply.
				this.Duel.IsRematch = this.isRematch;
				return true;
			}
			return false;
		}
	}

	public class GetDuelRankingRequest : Networking.ClientCommand
	{
		public enum RankingType
		{
			Global,
			Friends,
			Local
		}

		public System.Collections.Generic.List<Achievements2.GetRankingCommand.RankingEntry> Entries = new System.Collections.Generic.List<Achievements2.GetRankingCommand.RankingEntry>();

		public System.Collections.Generic.List<Achievements2.GetRankingCommand.RankingEntry> Leaders = new System.Collections.Generic.List<Achievements2.GetRankingCommand.RankingEntry>();

		/// <summary>
		/// The ranking type is sent as its integer: Global is 0, Friends is 1, Local is 2.
		/// </summary>
		public GetDuelRankingRequest(State state, int maxQuantity, GetDuelRankingRequest.RankingType rankingType = GetDuelRankingRequest.RankingType.Global)
			: base(state, "getduelranking")
		{
			base.AddParameter("maxquantity", maxQuantity);
			base.AddParameter("rankingtype", (int)rankingType);
		}

		/// <summary>
		/// Clears both lists, then reads the entries from value 0 and the leaders from value 1.
		/// Each string is wrapped in parentheses before ValueReader tokenizes it, and every token
		/// is parsed with DuelRecordParser.
		/// </summary>
		public override bool ParseResponse()
		{
			if (!base.HasError())
			{
				int responseCount = base.GetResponseCount();
				if (responseCount > 0)
				{
					this.Entries.Clear();
					this.Leaders.Clear();
					string entries;
					base.GetResponseAt(0, out entries);
					string leaders;
					base.GetResponseAt(1, out leaders);
					entries = "(" + entries + ")";
					leaders = "(" + leaders + ")";
					App.Configuration.ValueReader reader = new App.Configuration.ValueReader(ref entries);
					while (reader.HasMore())
					{
						string token = reader.NextToken();
						Achievements2.GetRankingCommand.RankingEntry entry = new DuelRecordParser(token).ToRecord();
						this.Entries.Add(entry);
					}
					reader = new App.Configuration.ValueReader(ref leaders);
					while (reader.HasMore())
					{
						string token = reader.NextToken();
						Achievements2.GetRankingCommand.RankingEntry leader = new DuelRecordParser(token).ToRecord();
						this.Leaders.Add(leader);
					}
					return true;
				}
			}
			return false;
		}
	}

	public class DuelRecordParser
	{
		public string Country;

		public int Rank;

		public string Nickname;

		public int Level;

		public float Score;

		public int Id;

		public string Language;

		public string Message;

		public DuelRecordParser()
		{
		}

		public DuelRecordParser(string str)
		{
			this.ParseRecord(str);
		}

		/// <summary>
		/// Field order: id, nickname, country, rank, language, Base64 UTF-8 message, score and
		/// level. An empty id, level or score gives -1, but rank must always be numeric. For
		/// example, "(12,ann,de,3,en,aGk=,1.5,7)" gives Id 12, Message "hi", Score 1.5 and Level 7.
		/// Returns true whenever it does not throw.
		/// </summary>
		public bool ParseRecord(string str)
		{
			if (str[0] == '(' && str.Length >= 2)
			{
				str = str.Substring(1, str.Length - 2);
			}
			string[] array = str.Split(new char[]
			{
				','
			});
			this.Id = -1;
			if (!string.IsNullOrEmpty(array[0]))
			{
				this.Id = System.Convert.ToInt32(array[0]);
			}
			this.Nickname = array[1];
			this.Country = array[2];
			this.Rank = System.Convert.ToInt32(array[3]);
			this.Language = array[4];
			byte[] bytes = System.Convert.FromBase64String(array[5]);
			this.Message = System.Text.Encoding.UTF8.GetString(bytes);
			this.Score = -1f;
			if (!string.IsNullOrEmpty(array[6]))
			{
				// Invariant culture means "1.5" parses the same way under any system locale.
				this.Score = (float)System.Convert.ToDouble(array[6], System.Globalization.CultureInfo.InvariantCulture);
			}
			this.Level = -1;
			if (!string.IsNullOrEmpty(array[7]))
			{
				this.Level = System.Convert.ToInt32(array[7]);
			}
			return true;
		}

		/// <summary>
		/// Maps the fields onto RankingEntry: Rank goes to Flags, Score to Ratio, Language to
		/// Detail, Message to Note and Level to Extra.
		/// </summary>
		public Achievements2.GetRankingCommand.RankingEntry ToRecord()
		{
			return new Achievements2.GetRankingCommand.RankingEntry
			{
				Nickname = this.Nickname,
				Flags = this.Rank,
				Country = this.Country,
				Id = this.Id,
				Ratio = this.Score,
				Detail = this.Language,
				Note = this.Message,
				Extra = this.Level
			};
		}
	}

	[ProtoBuf.ProtoContract]
	public class FriendDuelPair
	{
		[ProtoBuf.ProtoMember(1)]
		public FriendDuelInfo Primary;

		[ProtoBuf.ProtoMember(2)]
		public FriendDuelInfo Secondary;

		public FriendDuelPair()
		{
		}

		/// <summary>
		/// Resolves each half that is not null, so a pair with either half missing can still be
		/// normalized.
		/// </summary>
		public void Normalize()
		{
			if (this.Primary != null)
			{
				this.Primary.Resolve();
			}
			if (this.Secondary != null)
			{
				this.Secondary.Resolve();
			}
		}

		/// <summary>The player who sent the challenge (the first of the pair).</summary>
		public FriendDuelInfo Challenger
		{
			get { return this.Primary; }
		}

		/// <summary>The player who was challenged (the second of the pair).</summary>
		public FriendDuelInfo Challenged
		{
			get { return this.Secondary; }
		}

		/// <summary>A pair read back from the saved replays: its scores and records are parsed (the same as Normalize).</summary>
		public void Load()
		{
			this.Normalize();
		}

		/// <summary>The race times of both players are parsed from their score texts (the same as Normalize).</summary>
		public void SetRaceTimes()
		{
			this.Normalize();
		}
	}

	/// <summary>
	/// Stores four raw strings for serialization. The parsed score and record are excluded from XML
	/// and rebuilt by Resolve.
	/// </summary>
	[ProtoBuf.ProtoContract]
	public class FriendDuelInfo
	{
		[System.Xml.Serialization.XmlAttributeAttribute]
		[ProtoBuf.ProtoMember(1)]
		public string Name;

		[System.Xml.Serialization.XmlAttributeAttribute]
		[ProtoBuf.ProtoMember(2)]
		public string Status;

		[System.Xml.Serialization.XmlAttributeAttribute]
		[ProtoBuf.ProtoMember(3)]
		public string Entry;

		[System.Xml.Serialization.XmlAttributeAttribute]
		[ProtoBuf.ProtoMember(4)]
		public string ScoreText;

		[System.Xml.Serialization.XmlIgnoreAttribute]
		public System.Collections.Generic.KeyValuePair<string, int> ScoreParsed;

		[System.Xml.Serialization.XmlIgnoreAttribute]
		public Achievements2.GetRankingCommand.RankingEntry Record;

		[System.Xml.Serialization.XmlIgnoreAttribute]
		private bool resolved;

		/// <summary>
		/// Right after construction every string is null, so this call parses nothing and resolved
		/// stays false, which lets a later Resolve do the work.
		/// </summary>
		public FriendDuelInfo()
		{
			this.Resolve();
		}

		/// <summary>
		/// Parses ScoreText into a key and an integer, then turns Entry into a record through
		/// SetMessage. resolved is set only when a score is present. Without one, the Entry step
		/// repeats on each call and Points becomes 0, from the default pair.
		/// </summary>
		public void Resolve()
		{
			if (!this.resolved)
			{
				if (!string.IsNullOrEmpty(this.ScoreText))
				{
					App.Configuration.ValueReader reader = new App.Configuration.ValueReader(ref this.ScoreText);
					string key = reader.NextToken();
					int value = reader.NextInt();
					this.ScoreParsed = new System.Collections.Generic.KeyValuePair<string, int>(key, value);
					this.resolved = true;
				}
				if (!string.IsNullOrEmpty(this.Entry))
				{
					this.Record = AcceptFriendDuelRequest.SetMessage(this.Entry);
					this.Record.Points = this.ScoreParsed.Value;
				}
			}
		}

		/// <summary>The player's ranking record of the duel.</summary>
		public Achievements2.GetRankingCommand.RankingEntry Ranking
		{
			get { return this.Record; }
		}

		/// <summary>The player's score: its key and the points (the race time).</summary>
		public System.Collections.Generic.KeyValuePair<string, int> Score
		{
			get { return this.ScoreParsed; }
		}

		/// <summary>The player's ghost data (the second field of the answer, as a ghost's data comes after its id).</summary>
		public string GhostStream
		{
			get { return this.Status; }
		}

		/// <summary>The id of the player's ghost (the first field of the answer).</summary>
		public string GhostLapTime
		{
			get { return this.Name; }
		}

		/// <summary>The player's race, as its serialized text (the ghost data).</summary>
		public string RaceDataText
		{
			get { return this.Status; }
		}

		/// <summary>The player's ranking record of the duel (the same as Ranking).</summary>
		public Achievements2.GetRankingCommand.RankingEntry RankingInfo
		{
			get { return this.Record; }
		}
	}

	public class GetFriendDuelRequest : Networking.ClientCommand
	{
		public int DuelId;

		public FriendDuelPair Duel;

		public GetFriendDuelRequest(State state, int duelId)
			: base(state, "getfriendduel")
		{
			this.DuelId = duelId;
			base.AddParameter("friendduelid", duelId);
		}

		/// <summary>
		/// Reply order: 0 to 2 hold the primary's name, status and score text; 3 to 5 the
		/// secondary's; 6 and 7 their entries. Normalize runs last because the FriendDuelInfo
		/// constructors ran on empty fields.
		/// </summary>
		public override bool ParseResponse()
		{
			if (!base.HasError())
			{
				this.Duel = new FriendDuelPair();
				this.Duel.Primary = new FriendDuelInfo();
				this.Duel.Secondary = new FriendDuelInfo();
				base.TryGetResponse("0", out this.Duel.Primary.Name);
				base.TryGetResponse("1", out this.Duel.Primary.Status);
				base.TryGetResponse("2", out this.Duel.Primary.ScoreText);
				base.TryGetResponse("3", out this.Duel.Secondary.Name);
				base.TryGetResponse("4", out this.Duel.Secondary.Status);
				base.TryGetResponse("5", out this.Duel.Secondary.ScoreText);
				base.TryGetResponse("6", out this.Duel.Primary.Entry);
				base.TryGetResponse("7", out this.Duel.Secondary.Entry);
				this.Duel.Normalize();
				return true;
			}
			return false;
		}
	}

	public class GetFriendDuelStatsRequest : Networking.ClientCommand
	{
		public class DuelStats
		{
			public int Won;

			public int Played;

			public Achievements2.GetRankingCommand.RankingEntry OpponentRecord;

			public Achievements2.GetRankingCommand.RankingEntry OwnRecord;
		}

		public GetFriendDuelStatsRequest.DuelStats Stats;

		public string Player2;

		public GetFriendDuelStatsRequest(State state, string playerNick2)
			: base(state, "getfriendduelstats")
		{
			this.Player2 = playerNick2;
			base.AddParameter("player2", playerNick2);
		}

		/// <summary>
		/// Stats is created before the error check, so it is never null afterwards. Played comes
		/// before Won, then the own and opponent records follow in SetMessage order.
		/// </summary>
		public override bool ParseResponse()
		{
			this.Stats = new GetFriendDuelStatsRequest.DuelStats();
			if (!base.HasError())
			{
				base.TryGetResponse("0", out this.Stats.Played);
				base.TryGetResponse("1", out this.Stats.Won);
				string record;
				base.TryGetResponse("2", out record);
				this.Stats.OwnRecord = AcceptFriendDuelRequest.SetMessage(record);
				base.TryGetResponse("3", out record);
				this.Stats.OpponentRecord = AcceptFriendDuelRequest.SetMessage(record);
				return true;
			}
			return false;
		}
	}

	public class GetFriendDuelsRequest : Networking.ClientCommand
	{
		public class FriendDuelEntry : FriendDuelData
		{
			public string Opponent;

			public string Created;

			public string Message;

			public int GetPlayed()
			{
				return this.Played;
			}

			public int GetWon()
			{
				return this.Won;
			}

			/// <summary>
			/// Ten fields in order: id, opponent, created, wins, losses, draws, active flag,
			/// message, played and won. For example, "(4,bo,x,2,1,0,1,m,3,2)" sets IsActive true,
			/// Played 3 and Won 2. Numeric fields throw if they do not parse.
			/// </summary>
			public bool ParseEntry(string str)
			{
				if (str[0] == '(' && str.Length >= 2)
				{
					str = str.Substring(1, str.Length - 2);
				}
				string[] array = str.Split(new char[]
				{
					','
				});
				this.Id = System.Convert.ToInt32(array[0]);
				this.Opponent = array[1];
				this.Created = array[2];
				this.Wins = System.Convert.ToInt32(array[3]);
				this.Losses = System.Convert.ToInt32(array[4]);
				this.Draws = System.Convert.ToInt32(array[5]);
				this.IsActive = ((System.Convert.ToInt32(array[6]) == 1) ? true : false);
				this.Message = array[7];
				this.Played = System.Convert.ToInt32(array[8]);
				this.Won = System.Convert.ToInt32(array[9]);
				return true;
			}
		}

		public System.Collections.Generic.List<GetFriendDuelsRequest.FriendDuelEntry> Entries;

		public GetFriendDuelsRequest(State state)
			: base(state, "getfriendduels")
		{
		}

		/// <summary>
		/// Entries is replaced on every call. If there are no reply values, the method returns true
		/// with an empty list.
		/// </summary>
		public override bool ParseResponse()
		{
			this.Entries = new System.Collections.Generic.List<GetFriendDuelsRequest.FriendDuelEntry>();
			if (!base.HasError())
			{
				int responseCount = base.GetResponseCount();
				if (responseCount > 0)
				{
					this.Entries.Clear();
					string str;
					base.GetResponseAt(0, out str);
					global::App.Configuration.ValueReader reader = new global::App.Configuration.ValueReader(ref str);
					while (reader.HasMore())
					{
						string token = reader.NextToken();
						GetFriendDuelsRequest.FriendDuelEntry entry = new GetFriendDuelsRequest.FriendDuelEntry();
						bool parsed = entry.ParseEntry(token);
						if (!parsed)
						{
							return false;
						}
						this.Entries.Add(entry);
					}
				}
				return true;
			}
			return false;
		}
	}

	public class GetNumInvitationsRequest : Networking.ClientCommand
	{
		public int Count;

		public GetNumInvitationsRequest(State state)
			: base(state, "getnuminvitations")
		{
		}

		public override bool ParseResponse()
		{
			if (!base.HasError())
			{
				base.TryGetResponse("0", out this.Count);
				return true;
			}
			return false;
		}
	}

	public class SendDuelRequest : Networking.ClientCommand
	{
		public bool Success;

		public SendDuelRequest(State state, int poolId, int credit, string gamestream, string result)
			: base(state, "sendduel")
		{
			base.AddParameter("poolid", poolId);
			base.AddParameter("credit", credit);
			base.AddParameter("gamestream", gamestream);
			base.AddParameter("result", result);
		}

		/// <summary>
		/// Success is true only when value 0 equals 1.
		/// </summary>
		public override bool ParseResponse()
		{
			if (!base.HasError())
			{
				int success;
				base.TryGetResponse("0", out success);
				this.Success = (success == 1);
				return true;
			}
			return false;
		}
	}

	public class SendFriendDuelRequest : Networking.ClientCommand
	{
		public class FriendDuelResult
		{
			public int Code;

			public string Token;

			public int Credit;

			public bool Won;
		}

		public SendFriendDuelRequest.FriendDuelResult Result;

		public SendFriendDuelRequest(State state, int friendDuelId, int credit, string gamestream, string result, bool surrender)
			: base(state, "sendfriendduel")
		{
			base.AddParameter("friendduelid", friendDuelId);
			base.AddParameter("credit", credit);
			base.AddParameter("gamestream", gamestream);
			base.AddParameter("result", result);
			// The surrender flag is sent as the string "1" or "0".
			base.AddParameter("surrender", surrender ? "1" : "0");
		}

		/// <summary>
		/// Result is reset first and is built only when there are at least two values. It then
		/// reads code, token, credit and a won flag, which is true only for 1.
		/// </summary>
		public override bool ParseResponse()
		{
			this.Result = null;
			if (!base.HasError())
			{
				int responseCount = base.GetResponseCount();
				if (responseCount > 1)
				{
					this.Result = new SendFriendDuelRequest.FriendDuelResult();
					base.TryGetResponse("0", out this.Result.Code);
					base.TryGetResponse("1", out this.Result.Token);
					base.TryGetResponse("2", out this.Result.Credit);
					int won;
					base.TryGetResponse("3", out won);
					this.Result.Won = (won == 1);
				}
				return true;
			}
			return false;
		}
	}

	public class GetInventoryRequest : Networking.ClientCommand
	{
		public string Items;

		public string Currency;

		/// <summary>
		/// Identifies the device by its hash and its installation id, which is created if it does
		/// not exist yet.
		/// </summary>
		public GetInventoryRequest(State state, string edition)
			: base(state, "getinventory")
		{
			base.AddParameter("edition", edition);
			base.AddParameter("devicehash", global::App.Core.Global.GetServiceHub().GetDeviceHash());
			base.AddParameter("installationid", global::App.Core.Global.LoadOrCreateInstallationId());
		}

		public override bool ParseResponse()
		{
			if (base.HasError())
			{
				return false;
			}
			int responseCount = base.GetResponseCount();
			// Items and currency are both required, so fewer than two values fail.
			if (responseCount < 2)
			{
				return false;
			}
			base.GetResponseAt(0, out this.Items);
			base.GetResponseAt(1, out this.Currency);
			return true;
		}
	}

	public class GetSpecialOffersRequest : Networking.ClientCommand
	{
		public class SpecialOffer
		{
			public string Title;

			public long EndUnix;

			public int Priority;

			public long StartUnix;

			public bool Active;

			public override string ToString()
			{
				return string.Concat(new object[]
				{
					this.Title,
					" ",
					this.StartUnix,
					" ",
					this.EndUnix,
					" ",
					this.Active,
					" ",
					this.Priority
				});
			}

			/// <summary>
			/// Strips the parentheses, splits on commas and needs at least six fields. Field 0 is
			/// skipped. For example, "(9,Sale,100,200,1,3)" gives Title "Sale", start 100, end 200,
			/// Active true and Priority 3.
			/// </summary>
			public bool ParseOffer(string offer)
			{
				if (offer[0] == '(' && offer.Length >= 6)
				{
					offer = offer.Substring(1, offer.Length - 2);
				}
				string[] array = offer.Split(new char[]
				{
					','
				});
				if (array.Length >= 6)
				{
					this.Title = array[1];
					this.StartUnix = System.Convert.ToInt64(array[2]);
					this.EndUnix = System.Convert.ToInt64(array[3]);
					this.Active = (array[4].Equals("1") ? true : false);
					this.Priority = System.Convert.ToInt32(array[5]);
					return true;
				}
				return false;
			}
		}

		public System.Collections.Generic.List<GetSpecialOffersRequest.SpecialOffer> Offers = new System.Collections.Generic.List<GetSpecialOffersRequest.SpecialOffer>();

		public GetSpecialOffersRequest(State state)
			: base(state, "getspecialoffers")
		{
		}

		/// <summary>
		/// An empty token or an offer that fails to parse aborts with false. Offers is never
		/// cleared, so repeated calls append.
		/// </summary>
		public override bool ParseResponse()
		{
			if (!base.HasError())
			{
				int responseCount = base.GetResponseCount();
				if (responseCount > 0)
				{
					string str;
					base.GetResponseAt(0, out str);
					App.Configuration.ValueReader reader = new App.Configuration.ValueReader(ref str);
					while (reader.HasMore())
					{
						string text = reader.NextToken();
						if (!string.IsNullOrEmpty(text))
						{
							GetSpecialOffersRequest.SpecialOffer offer = new GetSpecialOffersRequest.SpecialOffer();
							bool parsed = offer.ParseOffer(text);
							if (!parsed)
							{
								return false;
							}
							this.Offers.Add(offer);
						}
						else
						{
							return false;
						}
					}
				}
				return true;
			}
			return false;
		}
	}

	public class RegisterInstallationDeviceRequest : Networking.ClientCommand
	{
		/// <summary>
		/// Without a token, the request sends tokenvalid 0 and type NONE. With a token, the type
		/// follows the platform: iPhone gets APNS, Android gets GCM, and any other platform gets
		/// NONE.
		/// </summary>
		public RegisterInstallationDeviceRequest(State state, string edition, string language, string token = null)
			: base(state, "registerinstallationdevice")
		{
			base.AddParameter("installationid", global::App.Core.Global.LoadOrCreateInstallationId());
			base.AddParameter("devicehash", global::App.Core.Global.GetServiceHub().GetDeviceHash());
			base.AddParameter("devicedetails", global::App.Core.Global.GetServiceHub().GetHardwareInfo());
			base.AddParameter("clientedition", edition);
			base.AddParameter("language", language);
			if (string.IsNullOrEmpty(token))
			{
				base.AddParameter("tokenvalid", "0");
				base.AddParameter("type", "NONE");
				return;
			}
			base.AddParameter("token", token);
			base.AddParameter("tokenvalid", "1");
			switch (UnityEngine.Application.platform)
			{
				case UnityEngine.RuntimePlatform.IPhonePlayer:
					base.AddParameter("type", "APNS");
					return;

				case UnityEngine.RuntimePlatform.Android:
					base.AddParameter("type", "GCM");
					return;

				default:
					base.AddParameter("type", "NONE");
					return;
			}
		}

		public override bool ParseResponse()
		{
			return !base.HasError();
		}
	}

	public class SetInventoryRequest : Networking.ClientCommand
	{
		/// <summary>
		/// Sends the inventory text for the given edition. isModification goes out as a bool.
		/// </summary>
		public SetInventoryRequest(State state, string edition, string inventory, bool isModification)
			: base(state, "setinventory")
		{
			base.AddParameter("devicehash", global::App.Core.Global.GetServiceHub().GetDeviceHash());
			base.AddParameter("installationid", global::App.Core.Global.LoadOrCreateInstallationId());
			base.AddParameter("edition", edition);
			base.AddParameter("inventory", inventory);
			base.AddParameter("ismodification", isModification);
		}

		public override bool ParseResponse()
		{
			return !base.HasError();
		}
	}

	public class VirtualPurchaseRequest : Networking.ClientCommand
	{
		/// <summary>
		/// Maps the transfer record: destId and destCount go to item and quantity, sourceId and
		/// sourceCount go to the source fields, and the timestamp is sent as given.
		/// </summary>
		public VirtualPurchaseRequest(State state, string edition, AdGeometry.InAppInventory.TransferRecord purchase)
			: base(state, "virtualpurchase")
		{
			base.AddParameter("edition", edition);
			base.AddParameter("devicehash", global::App.Core.Global.GetServiceHub().GetDeviceHash());
			base.AddParameter("installationid", global::App.Core.Global.LoadOrCreateInstallationId());
			base.AddParameter("item", purchase.destId);
			base.AddParameter("quantity", purchase.destCount);
			base.AddParameter("sourceitem", purchase.sourceId);
			base.AddParameter("sourcequantity", purchase.sourceCount);
			base.AddParameter("timestamp", purchase.timestamp);
		}

		public override bool ParseResponse()
		{
			return base.HasError();
		}
	}
}
