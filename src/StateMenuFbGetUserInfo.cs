/// <summary>
/// Login state that, once logged in, copies the user details into UserInfo and closes.
/// </summary>
public class StateMenuFbGetUserInfo : StateFb
{
	public FbSession.FbUserDetails UserInfo;
	
	public StateMenuFbGetUserInfo()
	{
	}

	protected override void OnLoggedIn()
	{
		this.UserInfo = this.currentUserInfo;
		this.Close();
	}
}
