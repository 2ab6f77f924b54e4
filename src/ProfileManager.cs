/*
 * Manages the list of XmlProfile entries and the index of the selected one, stored in
 * Config.CurrentProfile. Login, social-id selection, cycling and removal all move that index.
 * Login and removal broadcast a ProfileRefreshArgs, and login and renaming keep
 * OfflineProfileManager's nickname-matched profiles in step.
 */
using System;
using System.Linq;
using App.Core;
using Magic.Game.Common.Profile;
using UnityEngine;

public class ProfileManager : GameConfigManager<XmlProfiles>
{
	/// <summary>
	/// A missing or empty list resets Config to null and yields null. Otherwise an out-of-range
	/// index is clamped and written back, e.g. 5 with 3 profiles becomes 2.
	/// </summary>
	public XmlProfile CurrentProfile
	{
		get
		{
			if (Config.ProfilList == null || Config.ProfilList.Count == 0)
			{
				Config = null;
				return null;
			}
			if (Config.ProfilList != null && Config.ProfilList.Count > 0)
			{
				Config.CurrentProfile = Mathf.Clamp(Config.CurrentProfile, 0, Config.ProfilList.Count - 1);
				return Config.ProfilList[Config.CurrentProfile];
			}
			return null;
		}
	}

	/// <summary>
	/// A known nickname is selected and gets the new password. An unknown one is appended and
	/// selected, then default profiles are removed, so the entry is read again at the adjusted
	/// index.
	/// </summary>
	public virtual XmlProfile LoginProfile(string nickname, string password)
	{
		XmlProfile xmlProfile = null;
		for (int i = 0; i < Config.ProfilList.Count; i++)
		{
			if (Config.ProfilList[i].Player.Nickname == nickname)
			{
				xmlProfile = Config.ProfilList[Config.CurrentProfile = i];
				xmlProfile.Player.Password = password;
				break;
			}
		}
		bool isNewProfile = false;
		if (xmlProfile == null)
		{
			Config.ProfilList.Add(new XmlProfile(nickname, password));
			Config.CurrentProfile = Config.ProfilList.Count - 1;
			RemoveDefaultProfiles();
			xmlProfile = Config.ProfilList[Config.CurrentProfile];
			isNewProfile = true;
		}
		// Listeners run before the offline profile for this nickname is ensured.
		Broadcast(new ProfileRefreshArgs { isNewProfile = isNewProfile }, true);
		Get<OfflineProfileManager>().GetOrCreateProfile(nickname);
		return xmlProfile;
	}

	public bool SelectBySocialId(string socialId)
	{
		if (string.IsNullOrEmpty(socialId))
		{
			return false;
		}
		for (int i = 0; i < Config.ProfilList.Count; i++)
		{
			if (Config.ProfilList[i].Player.SocialId == socialId)
			{
				Config.CurrentProfile = i;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Wraps around, e.g. index 2 of 3 goes to 0; with an empty list the modulo divides by zero.
	/// </summary>
	public XmlProfile NextProfile()
	{
		Config.CurrentProfile = (Config.CurrentProfile + 1) % Config.ProfilList.Count;
		return CurrentProfile;
	}

	public XmlProfile PreviousProfile()
	{
		// Adding Count before the modulo keeps the result non-negative: index 0 of 3 gives (0 - 1
		// + 3) % 3 = 2.
		Config.CurrentProfile = (Config.CurrentProfile - 1 + Config.ProfilList.Count) % Config.ProfilList.Count;
		return CurrentProfile;
	}

	private static bool IsNotDefaultProfile(XmlProfile profile)
	{
		return !profile.IsDefaultProfile;
	}

	public bool HasNonDefaultProfile()
	{
		// Returns false rather than throwing when the config or its list is missing or empty.
		return config != null && config.ProfilList != null && config.ProfilList.Count > 0 && config.ProfilList.Find(IsNotDefaultProfile) != null;
	}

	public void RemoveCurrentProfile()
	{
		RemoveProfile(CurrentProfile);
	}

	public void RemoveProfile(XmlProfile profile)
	{
		if (profile != null)
		{
			Config.ProfilList.Remove(profile);
			if (Config.ProfilList.Count > 0)
			{
				// Keeps the index in range after the list shrinks, e.g. index 2 in a list now of 2
				// becomes 0.
				Config.CurrentProfile %= Config.ProfilList.Count;
			}
			Broadcast(new ProfileRefreshArgs(), true);
		}
	}

	/// <summary>
	/// The offline profile is renamed first because OfflineProfileManager finds it by the current
	/// player's nickname; renaming the player first would make that lookup miss.
	/// </summary>
	public virtual XmlProfile UpdateCurrentPlayer(string nickname, string password)
	{
		Get<OfflineProfileManager>().RenameCurrentProfile(nickname);
		XmlProfile xmlProfile = Config.ProfilList[Config.CurrentProfile];
		xmlProfile.Player.Nickname = nickname;
		xmlProfile.Player.Password = password;
		return xmlProfile;
	}

	/// <summary>
	/// Decrementing i after RemoveAt revisits the slot the next entry moved into. Lowering
	/// CurrentProfile for removals before it keeps the same profile selected: with [default, A,
	/// new] and index 2, removing slot 0 leaves index 1 on new.
	/// </summary>
	private void RemoveDefaultProfiles()
	{
		for (int i = 0; i < Config.ProfilList.Count; i++)
		{
			if (!Config.ProfilList[i].IsDefaultProfile)
			{
				continue;
			}
			Config.ProfilList.RemoveAt(i);
			if (i < Config.CurrentProfile)
			{
				Config.CurrentProfile--;
			}
			i--;
		}
	}

	public class ProfileRefreshArgs
	{
		public bool isNewProfile;
	}
}
