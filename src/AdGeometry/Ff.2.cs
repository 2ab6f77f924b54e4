/*
 * Keeps a list of per-profile ad statistics, restored from and saved to the user config as
 * strings, and tracks which profile is current. SwitchProfile flushes the current profile's IGA
 * data, clears ad contents, and selects or creates the named profile. The two command builders and
 * SaveStats each import the current profile's IGA data before serializing every profile that holds
 * data. The command builders join the profiles with semicolons.
 */
using System.Collections.Generic;
using System.Linq;
using App.Core;

namespace AdGeometry
{
    public class ProfileManager2
	{
		public ProfileManager2()
		{
			LoadStats();
		}

		public void RefreshStats()
		{
			foreach (var stats in profileStats)
			{
				stats.ClearAll();
			}
		}

		public ProfileStats GetCurrentProfile()
		{
			return currentProfile;
		}

		public SendStats CreateIgaCommand(State state)
		{
			if (profileStats.Count == 0)
			{
				return null;
			}
			// This check runs before the current profile calls ImportIgaData in the loop below.
			bool flag = profileStats.Aggregate(false, (current, stats) => current || stats.HasAnyData());
			if (!flag)
			{
				return null;
			}
			var text = string.Empty;
			var id = State.Get<GameArgumentsBase>().Edition.Id;
			for (var i = 0; i < profileStats.Count; i++)
			{
				if (profileStats[i] == currentProfile)
				{
					profileStats[i].ImportIgaData();
				}
				if (profileStats[i].HasAnyData())
				{
					text += profileStats[i].ToSlotCommand();
				}
				// The separator follows every profile but the last, even ones with no data, so
				// three profiles with an empty middle one give "A;;C".
				if (i < profileStats.Count - 1)
				{
					text += ";";
				}
			}
			var command = new SendStats(state, text, id);
			return command;
		}

		public Achievements2.StatsIgaCommand CreateProfileCommand(State state) {
			if (profileStats.Count == 0)
			{
				Global.LogCategoryInfo(LogCat.DIGA, "no profile stats available, not creating IGA command");
				return null;
			}
			bool flag = profileStats.Aggregate(false, (current, stats) => current || stats.HasAnyData());
			if (!flag)
			{
				Global.LogCategoryInfo(LogCat.DIGA, "profile stats are empty, not creating IGA command");
				return null;
			}
			var text = string.Empty;
			var id = State.Get<GameArgumentsBase>().Edition.Id;
			for (var i = 0; i < profileStats.Count; i++)
			{
				if (profileStats[i] == currentProfile)
				{
					profileStats[i].ImportIgaData();
				}
				if (profileStats[i].HasAnyData())
				{
					// Same layout as CreateIgaCommand but using each profile's location form,
					// which is also the form SaveStats stores.
					text += profileStats[i].ToLocationCommand();
				}
				if (i < profileStats.Count - 1)
				{
					text += ";";
				}
			}
			var command = new Achievements2.StatsIgaCommand(state, text, id);
			return command;
		}

		public void LoadStats()
		{
			var state = State.Get<UserConfigManager>();
			// Entries that ProfileStats.Create turns into null are skipped.
			foreach (var text in state.Config.ProfileStats)
			{
				var stats = ProfileStats.Create(text);
				if (stats != null)
				{
					profileStats.Add(stats);
				}
			}
		}

		public void SaveStats()
		{
			var state = State.Get<UserConfigManager>();
			// The config list is rebuilt from scratch, so profiles with no data are dropped from
			// the saved config.
			state.Config.ProfileStats.Clear();
			foreach (var stats in profileStats)
			{
				if (currentProfile == stats)
				{
					stats.ImportIgaData();
				}
				if (stats.HasAnyData())
				{
					var item = stats.ToLocationCommand();
					state.Config.ProfileStats.Add(item);
				}
			}
		}

		public void SwitchProfile(string profileName, bool flag)
		{
			if (currentProfile != null)
			{
				currentProfile.ImportIgaData();
			}
			AdManagerIga state = State.Get<AdManagerIga>();
			state.ClearAdContents();
			this.currentProfile = null;
			// Only the first profile with a matching name is used; if none matches, a new one is
			// appended and becomes current.
			foreach (var stats in profileStats.Where(stats => stats.GetProfileName() == profileName))
			{
				Global.LogCategoryInfo(LogCat.DIGA, "switching to profile '" + profileName + "'");
				this.currentProfile = stats;
				break;
			}
			if (currentProfile == null)
			{
				Global.LogCategoryInfo(LogCat.DIGA, "creating new profile '" + profileName + "'");
				this.currentProfile = new ProfileStats(profileName, flag);
				profileStats.Add(currentProfile);
			}
		}

		protected ProfileStats currentProfile;
		protected List<ProfileStats> profileStats = new List<ProfileStats>();
	}
}
