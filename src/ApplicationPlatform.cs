/// <summary>The platform that the application runs on, the editor apart (Global.CurrentPlatform).</summary>
public enum ApplicationPlatform
{
	/// <summary>
	/// PlayerStorage checks for WEBPLAYER to use PlayerPrefs only instead of files.
	/// </summary>
	EDITOR,
	STANDALONE,
	WEBPLAYER,
	MOBILE
}
