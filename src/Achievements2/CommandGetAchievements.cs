/*
 * Sends a getachievements request for one nick and turns the reply into three lists. Response
 * values "0" to "3" are read by key: "0" is kept as the raw summary string, while "1", "2" and "3"
 * hold parenthesized number tuples that a regular expression picks out. Levels take two fields per
 * entry, progress five and rewards six. Text between tuples is ignored, and a tuple with a
 * different field count does not match and is skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Achievements;
using Networking;
using App.Core;


namespace Achievements2
{
	public class GetAchievements : ClientCommand
	{
		public List<LevelAchievement> rewards;

		public List<TrackAchievement> progress;

		public string summary;

		public List<TriggeredAchievement> levels;

		public GetAchievements(string nick)
			: base(null, "getachievements")
		{
			AddParameter("nick", nick);
		}

		public override bool ParseResponse()
		{
			// The lists are rebuilt before the error check, so after a failed reply they are empty
			// instead of null or left over from an earlier parse.
			levels = new List<TriggeredAchievement>();
			progress = new List<TrackAchievement>();
			rewards = new List<LevelAchievement>();
			if (!(HasError()))
			{
				TryGetResponse("0", out summary);
				string contents;
				TryGetResponse("1", out contents);
				string contents2;
				TryGetResponse("2", out contents2);
				string contents3;
				TryGetResponse("3", out contents3);
				// Each group allows only '-', '?' and digits and may be empty; for example
				// "(12,3)" gives Id 12 and Variant 3.
				IEnumerable<Match> matches = Regex.Matches(contents, "\\(([-?\\d]*),([-?\\d]*)\\)").Cast<Match>();
				foreach (GroupCollection current in from Match m in matches select m.Groups)
				{
					TriggeredAchievement item = new TriggeredAchievement();
					item.Id = Global.ParseIntOrDefault(current[1].Value, -1, 10);
					item.Variant = Global.ParseIntOrDefault(current[2].Value, -1, 10);
					levels.Add(item);
				}
				IEnumerable<Match> matches2 = Regex.Matches(contents2, "\\(([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*)\\)").Cast<Match>();
				foreach (GroupCollection current2 in from Match m in matches2 select m.Groups)
				{
					TrackAchievement item2 = new TrackAchievement();
					item2.Id = Global.ParseIntOrDefault(current2[1].Value, -1, 10);
					item2.Variant = Global.ParseIntOrDefault(current2[2].Value, -1, 10);
					item2.TournamentId = Global.ParseIntOrDefault(current2[3].Value, -1, 10);
					item2.TrackId = Global.ParseIntOrDefault(current2[4].Value, -1, 10);
					item2.WeatherId = Global.ParseIntOrDefault(current2[5].Value, -1, 10);
					progress.Add(item2);
				}
				IEnumerable<Match> matches3 = Regex.Matches(contents3, "\\(([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*)\\)").Cast<Match>();
				foreach (GroupCollection current3 in from Match m in matches3 select m.Groups)
				{
					LevelAchievement item3 = new LevelAchievement();
					item3.Id = Global.ParseIntOrDefault(current3[1].Value, -1, 10);
					item3.Variant = Global.ParseIntOrDefault(current3[2].Value, -1, 10);
					item3.Level = Global.ParseIntOrDefault(current3[3].Value, -1, 10);
					item3.WeatherId = Global.ParseIntOrDefault(current3[4].Value, -1, 10);
					item3.Amount = Global.ParseIntOrDefault(current3[5].Value, -1, 10);
					item3.Sequence = Global.ParseIntOrDefault(current3[6].Value, -1, 10);
					rewards.Add(item3);
				}
				return true;
			}
			return false;
		}
	}
}
