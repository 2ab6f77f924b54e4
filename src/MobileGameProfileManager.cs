/*
 * Extends profile login and player switching so that, for any non-default profile, pending online
 * gifts are claimed and announced in a notification popup. Both overrides let the base class load
 * the profile first and then call showNotificationPopup.
 */
using App.Core;
using Magic.Game.Common.Profile;

public class MobileGameProfileManager : ProfileManager
{
    public MobileGameProfileManager()
    {
    }

    public override XmlProfile LoginProfile(string profileName, string filePath)
    {
		XmlProfile xmlProfile = base.LoginProfile(profileName, filePath);
		if (!xmlProfile.IsDefaultProfile)
		{
			this.showNotificationPopup();
		}
        return xmlProfile;
    }

    public override XmlProfile UpdateCurrentPlayer(string profileName, string filePath)
    {
        XmlProfile xmlProfile = base.UpdateCurrentPlayer(profileName, filePath);
		if (!xmlProfile.IsDefaultProfile) {
			this.showNotificationPopup();
		}
        return xmlProfile;
    }


	private void showNotificationPopup ()
	{
		// ClaimGiftById returns how many gifts were claimed. A count of zero or less queues no
		// popup.
		int numOnlineGifts = State.Get<EconomyManager>().ClaimGiftById("go");

		if (numOnlineGifts > 0) {
			StateNotificationPopup.NotificationEntry notification;

			notification = new StateNotificationPopup.NotificationEntry();

            notification.title = StringTable.Translate("StateNotificationPopup.LabelTitle.GiftOnlineUser");
            // The %x% placeholder in the translated title is replaced by the claimed count; a
            // count of 3 gives "3".
            notification.title = notification.title.Replace("%x%", numOnlineGifts.ToString());
            notification.description = StringTable.Translate("StateNotificationPopup.TextDesc.GiftOnlineUser");
            notification.iconPath = StringTable.Translate("StateNotificationPopup.IconPath.GiftOnlineUser");

            State.Get<StateNotificationPopup>().EnqueueEntry(notification);
		}
	}
}
