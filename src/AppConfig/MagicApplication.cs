using App.Core;
using UnityEngine;

/// <summary>The application: the state at the top of the control tree that the game's application classes derive from.
/// RootNode adds it to the root; it runs the start-up states one after another: StateInitApplication (arguments,
/// edition, language), StateInitLoad (the config bundle, the managers) and StateLoading (the package's bundles).</summary>
public class MagicApplication : State
{
	private GUISkin guiSkin;

	/// <summary>The running application: the application state of the control tree.</summary>
	public static MagicApplication ae()
	{
		return Get<MagicApplication>();
	}

	/// <summary>What the application was started with (its arguments, platform and launcher parameters).</summary>
	public ApplicationArguments Application
	{
		get { return Get<ApplicationArguments>(); }
	}

	/// <summary>The server that the developers' profiles are exchanged with (DevProfileUpload); null: the
	/// application has none, and the upload says so.</summary>
	public virtual string ProfileExchangeServer
	{
		get { return null; }
	}

	/// <summary>Saves what the application keeps of the player: the user config and the profiles.</summary>
	public virtual void SaveAllData()
	{
		State.Get<UserConfigManager>().Save();
		State.Get<ProfileManager>().SaveConfig();
		State.Get<OfflineProfileManager>().SaveConfig();
	}

	/// <summary>The skin that the application's GUI draws with (the engine's skin unless one is set).</summary>
	public GUISkin GuiSkin
	{
		get { return guiSkin ?? GUI.skin; }
		set { guiSkin = value; }
	}

	/// <summary>A fatal error: it is logged and the application stops.</summary>
	public static void F(string message)
	{
		Global.LogError("FATAL: " + message, null);
		UnityEngine.Application.Quit();
	}

	/// <summary>False while the application is quitting; user input then goes nowhere.</summary>
	public static bool IsUserInputAllowed()
	{
		return !UnityEngine.Application.isQuitting;
	}

	/// <summary>Restarts the application: ScriptRestart takes the control tree apart and loads the start scene.</summary>
	public static void Restart()
	{
		new GameObject("ScriptRestart").AddComponent<ScriptRestart>();
	}

	public override void Initialize()
	{
		base.Initialize();
		// the string table comes first: the application's own Initialize already sets its runtime values
		StringTable.Create();
		// the screen manager follows the screen's size for the whole run
		ControlNode.GetRoot().AddChild(State.GetSystem<ScreenManager>());
		Global.LogCategoryInfo(LogCat.STATE, GetType().Name + ": starting, state StateInitApplication", null);
		AddChild(State.Get<StateInitApplication>());
	}

	public override void OnChildChanged(ControlNode child)
	{
		base.OnChildChanged(child);
		if (child is StateInitApplication)
		{
			Global.LogCategoryInfo(LogCat.STATE, GetType().Name + ": application initialised, state StateInitLoad", null);
			AddChild(State.Get<StateInitLoad>());
		}
		else if (child is StateInitLoad)
		{
			Global.LogCategoryInfo(LogCat.STATE, GetType().Name + ": init load done, state StateLoading", null);
			AddChild(State.Get<StateLoading>());
		}
	}
}
