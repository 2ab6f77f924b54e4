/*
 * Requests the friend list, either for a track, weather and race class or for one tournament id,
 * and parses the reply into two lists of ranking entries. Value "0" holds friends and value "1"
 * pending friends; each is split into tokens by ValueReader, and each token is parsed by
 * RankingEntry.Parse.
 */
using System.Collections.Generic;
using App.Configuration;
using Networking;
using Magic.Game.Common.User;

namespace Achievements2
{
	public class GetFriends : ClientCommand
	{
		public List<GetRankingCommand.RankingEntry> pendingFriends;

		public List<GetRankingCommand.RankingEntry> friends;

		public GetFriends(State owner, int track, Weather weather, GameMode raceClass)
			: base(owner, "getfriends")
		{
			AddParameter("track", track);
			AddParameter("weather", (int)weather);
			AddParameter("raceclass", (int)raceClass);
		}

		public GetFriends(State owner, int tournamentId)
			: base(owner, "getfriends")
		{
			AddParameter("tournamentid", tournamentId);
		}

		public override bool ParseResponse()
		{
			friends = new List<GetRankingCommand.RankingEntry>();
			pendingFriends = new List<GetRankingCommand.RankingEntry>();
			if (!HasError())
			{
				int num = GetResponseCount();
				// Friends are read only when at least two values arrive and pending friends only
				// with at least three, so a two-value reply leaves pendingFriends empty.
				if (num > 1)
				{
					string contents;
					TryGetResponse("0", out contents);
					var reader = new ValueReader(ref contents);
					while (reader.HasMore())
					{
						var token = reader.NextToken();
						var entry = new GetRankingCommand.RankingEntry();
						var flag = entry.Parse(token);
						if (!flag)
						{
							// A token that fails to parse ends the call with false, keeping
							// whatever entries were already added.
							return false;
						}
						friends.Add(entry);
					}
				}
				if (num > 2)
				{
					string contents2;
					TryGetResponse("1", out contents2);
					var reader = new ValueReader(ref contents2);
					while (reader.HasMore())
					{
						var token = reader.NextToken();
						var entry = new GetRankingCommand.RankingEntry();
						var flag = entry.Parse(token);
						if (!flag)
						{
							return false;
						}
						pendingFriends.Add(entry);
					}
				}
				return true;
			}
			return false;
		}
	}
}
