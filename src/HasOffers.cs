/*
 * Sends tracking events to the HasOffers plugin once StartTracking has created and attached it;
 * before that, events are only logged. One-time events, such as Install, record a "HasOffers-" key
 * in the user config and are sent only when that key is accepted.
 */
using Magic.Game.Common.User;

public class HasOffers : State, Achievements3.IPluginHost {
	private HasOffersPluginManager plugin;

	public void StartTracking(string advertiserId, string key) {
		plugin = State.Get<HasOffersPluginManager>();
		AddChild(plugin);
		plugin.StartSession(advertiserId, key);
		TrackInstall();
	}

	public void TrackInstall() {
		TrackEventOnce("Install");
	}

	public void TrackFirstDeposit(int amount = 0) {
		TrackEventOnce("FirstDeposit");
	}

	public void TrackEvent(string eventName) {
		if (plugin == null) {
			global::App.Core.Global.LogCategoryInfo(LogCat.TRACKING,
				"HasOffers Plugin has not been initialized (maybe advertiserId/key not set for this package)", null);
			return;
		}

		plugin.TrackEvent(eventName);
	}

	public void TrackPurchase() {
		TrackEvent("Purchase");
	}

	public void TrackEventOnce(string eventName) {
		var str = "HasOffers-" + eventName;
		var xmlUserConfig = State.Get<UserConfigManager>().Config;
		// When the config refuses the key, nothing is saved or sent; otherwise the config is saved
		// before the event goes out.
		if (!xmlUserConfig.TrackEventOnce(str)) return;
		State.Get<UserConfigManager>().SaveConfig();
		TrackEvent(eventName);
	}
}
