/*
 * Stores one offline duel record as both XML attributes and protobuf fields: the slot, the track,
 * the two players, the position, the rank and the mode. It also decides from the two players'
 * scores whether the first player won.
 */
using System.Xml.Serialization;
using ProtoBuf;
using Magic.Game.Common.User;
using GameServerCalls;
using RaceControls;
using App.Core;

namespace Results
{
	[ProtoContract]
    public class XmlOfflineDuelProfile
    {
		[ProtoMember(1)]
    	[XmlAttribute]
		public int Slot;

		[XmlAttribute]
		[ProtoMember(3)]
		public string TrackName;

		[ProtoMember(2)]
		public FriendDuelPair Players;

		[XmlAttribute]
		[ProtoMember(4)]
		public int Position;

		[XmlAttribute]
		[ProtoMember(5)]
		public int Rank;

		[ProtoMember(6)]
		[XmlAttribute]
		public int GameMode;
		
		public bool IsPlayer1Winner()
		{
			// Both players must be present. Otherwise the method logs a warning and reports no
			// win.
			if (Players != null && Players.Primary != null && Players.Secondary != null)
			{
				int player1Score = Players.Primary.Score.Value;
				int player2Score = Players.Secondary.Score.Value;
				MiniModeBase miniMode = MiniModeBase.Create((Magic.Game.Common.User.GameMode) GameMode, string.Empty, null);
				// The mode's result kind sets which direction wins. For Pending a lower score
				// wins, and for any other kind a higher score wins. In both cases a positive first
				// score against a zero second score counts as a win. For example, with Pending and
				// scores 5 and 0 the first clause returns true, and scores 0 and 0 return false.
				if (miniMode.GetResultKind() == MiniModeBase.ResultKind.Pending)
				{
					return (player1Score > 0 && player2Score == 0) || player1Score < player2Score;
				}
				return (player1Score > 0 && player2Score == 0) || player1Score > player2Score;
			}
			else
			{
				Global.LogCategoryWarning(LogCat.GAMEPLAY, "XmlGameOfflineProfile: DuelReplay.HasPlayer1Won data is null", null);
				return false;
			}
		}
    }
}
