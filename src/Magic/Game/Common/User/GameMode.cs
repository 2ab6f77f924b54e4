namespace Magic.Game.Common.User
{
	/// <summary>The game mode of a race: the default race or one of the mini modes.</summary>
	public enum GameMode
	{
		/// <summary>
		/// Protobuf stores the numeric value, so keep this order and add new modes last.
		/// </summary>
		DEFAULT,
		MINIMODE_ARCADE,
		MINIMODE_EXTREME,
		MINIMODE_EXTREMEICE,
		MINIMODE_LASTDOWNSWING,
		MINIMODE_ROWDY,
		MINIMODE_TIMEATTACK
	}
}
