public class FbSession : State
{
	public FbSession.FbUserDetails UserInfo;

	public class FbUserDetails
	{
		public string UserId;
		public string AccessToken;
		public string UserName;
	}
}
