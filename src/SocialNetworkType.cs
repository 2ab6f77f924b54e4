/// <summary>The social network a profile is registered with (stored as int in XmlPlayer.SocialNetworkType).</summary>
public enum SocialNetworkType
{
	/// <summary>
	/// NONE is 0, the value an int field holds when no network was stored.
	/// </summary>
	NONE,
	FACEBOOK = 2  // the value that a Facebook login stores (StateMenuFbConnect, StateMenuFbGame)
}
