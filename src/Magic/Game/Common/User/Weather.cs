namespace Magic.Game.Common.User
{
	/// <summary>The weather of a track, in the order of the weather buttons (index 0, 1, 2).</summary>
	public enum Weather
	{
		/// <summary>
		/// XmlUserConfig.Weather holds this as an int, so keep the order.
		/// </summary>
		SUN,
		SNOW,
		ICE
	}
}
