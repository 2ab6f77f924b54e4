/// <summary>
/// On social profile deletion, turns ShowSocialLogin back on and, for Facebook editions with an
/// initialized plugin, asks the plugin to log out before the base deletion.
/// </summary>
public class StateMenuFbProfileDelete : StateMenuProfileDelete
{
	public StateMenuFbProfileDelete()
	{
	}

	protected override void OnSocialProfileDelete()
	{
		State.GetManager<StateFb>().ShowSocialLogin = true;
		if (State.GetManager<GameArgumentsBase>().Edition.Facebook && State.GetManager<FbPluginManager>().Initialized)
		{
			base.Activate<FbPluginManager>().Call("logout", new string[0]);
		}
		base.OnSocialProfileDelete();
	}
}
