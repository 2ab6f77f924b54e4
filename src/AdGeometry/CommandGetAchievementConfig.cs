/*
 * Fetches achievement configurations and builds an AchievementConfig for each five-number tuple in
 * value "0", in the order id, level, weather, fromFrame, toFrame. For example, "(7,2,1,100,400)"
 * gives id 7, level 2, weather 1 and frames 100 to 400.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Achievements2;
using Networking;
using App.Core;


namespace AdGeometry
{
	public class GetAchievementConfig : ClientCommand
	{
		public List<AchievementConfig> configs;

		public GetAchievementConfig()
			: base(null, "getachievementconfig")
		{
		}

		public override bool ParseResponse()
		{
			if (!(HasError()))
			{
				// configs is created only here, so it stays null after a failed reply; tuples with
				// another field count are skipped by the pattern.
				configs = new List<AchievementConfig>();
				string contents;
				TryGetResponse("0", out contents);
				IEnumerable<Match> matches = Regex.Matches(contents, "\\(([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*)\\)").Cast<Match>();
				foreach (GroupCollection current in from Match m in matches select m.Groups)
				{
					AchievementConfig newItem = new AchievementConfig();
					newItem.id = Global.ParseIntOrDefault(current[1].Value, -1, 10);
					newItem.level = Global.ParseIntOrDefault(current[2].Value, -1, 10);
					newItem.weather = Global.ParseIntOrDefault(current[3].Value, -1, 10);
					newItem.fromFrame = Global.ParseIntOrDefault(current[4].Value, -1, 10);
					newItem.toFrame = Global.ParseIntOrDefault(current[5].Value, -1, 10);
					configs.Add(newItem);
				}
				return true;
			}
			return false;
		}
	}
}
