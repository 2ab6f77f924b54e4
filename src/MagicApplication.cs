using App.Core;
using UnityEngine;

/// <summary>The application: the state at the top of the control tree that the game's application classes derive from.
/// RootNode adds it to the root once its start-up states are done (StateInitApplication: arguments, config,
/// edition, language; StateInitLoad: the managers, the optional bundles); it runs StateLoading (the package's
/// bundles) and then opens the menu mode.</summary>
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
		// Each manager saves in turn; if one throws, those after it stay unsaved.
		State.Get<UserConfigManager>().Save();
		State.Get<ProfileManager>().SaveConfig();
		State.Get<OfflineProfileManager>().SaveConfig();
	}

	/// <summary>The skin that the application's GUI draws with (the engine's skin unless one is set).</summary>
	public GUISkin GuiSkin
	{
		// Setting null brings back the engine's current skin.
		get { return guiSkin ?? GUI.skin; }
		set { guiSkin = value; }
	}

	/// <summary>A fatal error: it is logged and the application stops.</summary>
	public static void F(string message)
	{
		Global.LogError("FATAL: " + message, null);
		// The log line goes out before Quit; in the editor Quit does nothing, so the run goes on
		// there.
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
		// Each call adds another restart object; nothing here looks for one already running.
		new GameObject("ScriptRestart").AddComponent<ScriptRestart>();
	}

	public override void Initialize()
	{
		base.Initialize();
		// the string table comes first: the application's own Initialize already sets its runtime values
		StringTable.Create();
		// the screen manager follows the screen's size for the whole run
		ControlNode.GetRoot().AddChild(State.GetSystem<ScreenManager>());
		// and so do the sound groups' volumes, which the application sets from the user config
		ControlNode.GetRoot().AddChild(State.GetSystem<SoundGroupManager>());
	}

	/// <summary>The loading starts once the application classes' Initialize is done (Game initializes the AdMob
	/// banner that the loading screen asks for).</summary>
	public override void Enter()
	{
		base.Enter();
		Global.LogCategoryInfo(LogCat.STATE, GetType().Name + ": started, state StateLoading", null);
		// StateLoading runs as a child; its change reaches OnChildChanged, which opens the menu.
		AddChild(State.Get<StateLoading>());
	}

	public override void OnChildChanged(ControlNode child)
	{
		base.OnChildChanged(child);
		StateLoading loading = child as StateLoading;
		// Other children are ignored, and a failed loading opens nothing, so the application is
		// left without a mode.
		if (loading != null && !loading.LoadingFailed)
		{
			// the package's bundles are in: the application opens its menu
			Global.LogCategoryInfo(LogCat.STATE, GetType().Name + ": loading done, mode ModeMenu", null);
			GotoMode<ModeMenu>(0);
		}
	}
}
