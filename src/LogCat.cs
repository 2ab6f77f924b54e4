/// <summary>Log categories of Global's logging; each can be switched on or off (Global.SetLogCategoryEnabled,
/// LogCategoryLoader). DEFAULT is always on; All stands for every category in a category list.</summary>
public enum LogCat
{
	/// <summary>
	/// Members take their numbers from this order, so new categories belong at the end.
	/// </summary>
	DEFAULT,
	All,
	ASSET_REFCOUNTING,
	BUILD,
	ECONOMY,
	NETWORK,
	PERFORMANCE,
	STATE,
	STREAMING,
	ACHIEVEMENTS,
	DIGA,
	FACEBOOK,
	GAMEPLAY,
	GUI,
	HUD,
	IN_APP_PURCHASE,
	NETWORK_RAW,
	PHYSICS,
	PLUGINS,
	TRACK_ACTIVATION,
	TRACKING,
	WEB
}
