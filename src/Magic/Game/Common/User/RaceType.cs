namespace Magic.Game.Common.User
{
	/// <summary>The kind of race that the user config selects.</summary>
	public enum RaceType
	{
		/// <summary>
		/// XmlUserConfig.RaceType holds this as an int, so the member order must stay.
		/// </summary>
		UNDEFINED,
		TRAINING,
		ONLINE,
		TOURNAMENT,
		TOURNAMENT_CLOSED,
		QUALIFYING,
		PRIVATETOURNAMENT,
		FRIENDMATCH,
		CASH,
		DUEL_PUBLIC,
		DUEL_FRIEND,
		VIDEO,
		ONLINE_SPLIT_SCREEN
	}
}
