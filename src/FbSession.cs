public class FbSession : State
{
	/// <summary>
	/// Holds the Facebook user's details; the field is null until something assigns it.
	/// </summary>
	public FbSession.FbUserDetails UserInfo;

	public class FbUserDetails
	{
		public string UserId;
		public string AccessToken;
		public string UserName;
		/// <summary>The player's e-mail address on Facebook (sent with a registration through Facebook).</summary>
		public string aKD;
	}
}
