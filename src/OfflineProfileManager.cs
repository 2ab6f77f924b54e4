/*
 * Keeps offline profiles, which carry achievements, matched by nickname to the player selected in
 * ProfileManager. A nickname without an offline profile first takes over an existing "DefaultUser"
 * entry by renaming it. Only if there is no such entry does it get a protobuf clone of the stored
 * DefaultProfile, added to the list.
 */
using System.Collections.Generic;
using App.Core;
using Magic.Game.Common.Profile;

public class OfflineProfileManager : GameConfigManager<XmlOfflineProfiles>
{
	/// <summary>
	/// Looks up by the nickname of ProfileManager's current player. Renaming that player before
	/// calling RenameCurrentProfile makes this lookup miss and claims or creates a different
	/// profile.
	/// </summary>
	public XmlOfflineProfile CurrentProfile
	{
		get
		{
			if (Config.ProfilList == null)
			{
				Config.ProfilList = new List<XmlOfflineProfile>();
			}
			string nickname = Get<ProfileManager>().CurrentProfile.Player.Nickname;
			XmlOfflineProfile xmlOfflineProfile = Config.ProfilList.Find((profile) => profile.Nickname.Equals(nickname));
			if (xmlOfflineProfile == null)
			{
				xmlOfflineProfile = GetOrCreateProfile(nickname);
			}
			return xmlOfflineProfile;
		}
	}

	public XmlOfflineProfile DefaultProfile
	{
		get
		{
			if (Config == null)
			{
				Global.Placeholder();
				return null;
			}
			return Config.DefaultProfile;
		}
	}

	public XmlOfflineProfile GetOrCreateProfile(string nickname)
	{
		XmlOfflineProfile xmlOfflineProfile = null;
		for (int i = 0; i < Config.ProfilList.Count; i++)
		{
			if (Config.ProfilList[i].Nickname == nickname)
			{
				xmlOfflineProfile = Config.ProfilList[i];
				break;
			}
		}
		if (xmlOfflineProfile == null)
		{
			// Claiming renames the entry in place, so it is already in the list and keeps its
			// achievements.
			xmlOfflineProfile = ClaimDefaultProfile(nickname);
			if (xmlOfflineProfile == null)
			{
				xmlOfflineProfile = CreateProfile(nickname);
				if (xmlOfflineProfile != null)
				{
					Config.ProfilList.Add(xmlOfflineProfile);
				}
			}
		}
		return xmlOfflineProfile;
	}

	/// <summary>
	/// Returns null when no DefaultProfile is configured; GetOrCreateProfile then adds nothing and
	/// returns null.
	/// </summary>
	public virtual XmlOfflineProfile CreateProfile(string nickname)
	{
		XmlOfflineProfile defaultProfile = DefaultProfile;
		if (defaultProfile == null)
		{
			Global.Placeholder();
			return null;
		}
		XmlOfflineProfile result = Global.ProtoClone(defaultProfile);
		result.Nickname = nickname;
		return result;
	}

	public XmlOfflineProfile RenameCurrentProfile(string nickname)
	{
		return SetNickname(CurrentProfile, nickname);
	}

	private XmlOfflineProfile SetNickname(XmlOfflineProfile profile, string nickname)
	{
		profile.Nickname = nickname;
		return profile;
	}

	private XmlOfflineProfile ClaimDefaultProfile(string nickname)
	{
		for (int i = 0; i < Config.ProfilList.Count; i++)
		{
			if (Config.ProfilList[i].IsDefaultProfile)
			{
				return SetNickname(Config.ProfilList[i], nickname);
			}
		}
		return null;
	}
}
