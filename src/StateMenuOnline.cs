/// <summary>
/// Routes the player to signup, to the AGB screen or straight out, and records the outcome in
/// public flags that the caller can read. Initialize resets the flags and opens a child when one is
/// needed. OnChildChanged copies the child's result and closes after any child change.
/// </summary>
public class StateMenuOnline:State
{
	public System.Boolean HasValidOnlineProfile;

	public System.Boolean SignupHadError;

	public System.Boolean WasRegister;

	public System.Boolean SignupCancelled;

	public StateMenuOnline()
	{

	}

	public override void OnChildChanged(ControlNode commandNode)
	{
		base.OnChildChanged(commandNode);

		// Only signup-related children update the flags, but any child change still closes this
		// state.
		if (this.IsSignupState(commandNode))
		{
			HasValidOnlineProfile = !Get<ProfileManager>().CurrentProfile.IsDefaultProfile;
			SignupHadError = this.HadSignupError(commandNode);
			SignupCancelled = commandNode is StateMenuSignup && (commandNode as StateMenuSignup).Cancelled;
			WasRegister = commandNode is StateMenuRegister;
		}

		this.Close();
	}

	/// <summary>
	/// Login and register report their own HadError, and profile delete reports a cancel as an
	/// error. Any other node, such as StateMenuSignup, counts as an error.
	/// </summary>
	private bool HadSignupError(ControlNode node)
	{
		var stateMenuLogin = node as StateMenuLogin;
		if (stateMenuLogin != null)
			return stateMenuLogin.HadError;

		var stateMenuRegister = node as StateMenuRegister;
		if (stateMenuRegister != null)
			return stateMenuRegister.HadError;

		var stateMenuProfileDelete = node as StateMenuProfileDelete;
		if (stateMenuProfileDelete != null)
			return stateMenuProfileDelete.Cancelled;

		return true;
	}

	public override void Initialize()
	{
		base.Initialize();

		HasValidOnlineProfile = false;
		SignupCancelled = false;
		WasRegister = false;
		SignupHadError = false;

		var profile = Get<ProfileManager>().CurrentProfile;
		
		if (profile.IsDefaultProfile)
		{
			this.Open<StateMenuSignup>();
		}
		else if (profile.Player.ShowAgb)
		{
			Get<StateMenuAgb>().AgbChanged = true;
			this.Open<StateMenuAgb>();
		}
		else
		{
			// A real profile with no pending AGB needs no child, so the state closes at once.
			HasValidOnlineProfile = true;
			this.Close();
		}
	}

	private bool IsSignupState(ControlNode node)
	{
		return node is StateMenuSignup	||
				node is StateMenuLogin		||
				node is StateMenuRegister	|| 
				node is StateMenuProfileDelete;
	}
}
