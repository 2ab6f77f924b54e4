/// <summary>The game server that a build talks to (XmlAppServer.Type, XmlLocalSettingsApp.GsServer).</summary>
public enum ServerType
{
	/// <summary>
	/// DEV is value 0, so an unset field of this type reads DEV.
	/// </summary>
	DEV,
	LIVE
}
