/*
 * Keeps competition ranks per player nickname and exposes those of the current profile; the getter
 * gives null when none were stored for that nickname, and the setter refuses the default profile
 * with a logged error.
 */
using System.Collections.Generic;
using App.Core;
using Magic.Game.Common.Profile;

public class GameDataManager : State
{
	public List<GameServerCalls.VideoMode> TournamentData;

	private Dictionary<string, Dictionary<int, Achievements2.RankInfo>> ranksByNickname = new Dictionary<string, Dictionary<int, Achievements2.RankInfo>>();

	public Dictionary<int, Achievements2.RankInfo> CompetitionRanks
	{
		get
		{
			Dictionary<int, Achievements2.RankInfo> result;
			this.ranksByNickname.TryGetValue(State.Get<ProfileManager>().CurrentProfile.Player.Nickname, out result);
			return result;
		}
		set
		{
			XmlProfile currentProfile = State.Get<ProfileManager>().CurrentProfile;
			if (currentProfile.IsDefaultProfile)
			{
				Global.LogError("Trying to add competition ranks for the default profile", null);
				return;
			}
			this.ranksByNickname[currentProfile.Player.Nickname] = value;
		}
	}
}
