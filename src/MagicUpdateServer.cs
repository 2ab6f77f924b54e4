/// <summary>The update server that the UpdateManager asks for new versions (XmlLocalSettingsApp.GsUpdateServer).</summary>
public enum MagicUpdateServer
{
	/// <summary>
	/// DEV is 0, the value an unset field of this type holds.
	/// </summary>
	DEV,
	LIVE,
	TEST
}
