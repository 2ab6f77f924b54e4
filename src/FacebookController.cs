/// <summary>The game's Facebook connection as the race screens read it: the social network kind that a profile
/// logged in through Facebook stores (XmlPlayer.SocialNetworkType, set to 2 by StateMenuFbConnect).</summary>
public static class FacebookController
{
	public static class SocialNetworkType
	{
		/// <summary>
		/// The number itself is what a Facebook profile stores; the name carries no meaning.
		/// </summary>
		public const int NORMAL = 2;
	}
}
