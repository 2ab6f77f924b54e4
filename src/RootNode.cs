using App.Core;
using UnityEngine;

/// <summary>The start behaviour: the first scene's root GameObject holds it. On Awake it reads the cached
/// settings and builds the root of the control tree; each frame it runs the tree and keeps the application
/// clocks.</summary>
public class RootNode : MonoBehaviour
{
	private static float appTime;
	private static float appTimeFocused;
	private static bool focused = true;

	/// <summary>Seconds of play since the application started.</summary>
	public static float AppTime
	{
		get { return appTime; }
	}

	/// <summary>Seconds of play while the application had the focus.</summary>
	public static float AppTimeFocused
	{
		get { return appTimeFocused; }
	}

	public static float RealtimeSinceStartup
	{
		get { return Time.realtimeSinceStartup; }
	}

	/// <summary>The action a GUI control asked for in this frame's GUI pass (a click handler); it runs once after
	/// the pass, when the tree gets its next update.</summary>
	public static System.Action GuiAction;

	/// <summary>Whether the GUI can be navigated with the keys.</summary>
	public static bool GuiNavigationEnabled = true;

	/// <summary>The mouse position in pixels, origin at the bottom left.</summary>
	public static Vector2 MousePosition
	{
		get { return Input.mousePosition; }
	}

	/// <summary>The touches of this frame.</summary>
	public static Touch[] TouchInputs
	{
		get { return Input.touches; }
	}

	/// <summary>The horizontal scaling of the GUI from its layout width to the screen's pixels.</summary>
	public static float PixelScaling
	{
		get { return ScreenManager.PixelScaling; }
	}

	/// <summary>The screen width in GUI layout units (the pixels divided by the pixel scaling).</summary>
	public static int ScreenWidthScaled
	{
		get { return ScreenManager.WidthScaled; }
	}

	public void Awake()
	{
		// These clocks are static and outlive this object, so each Awake restarts them from zero.
		appTime = 0f;
		appTimeFocused = 0f;
		focused = true;
		State.ClearInstances();
		Global.LogInfo("RootNode.Awake: platform " + Application.platform + ", data path " + Application.dataPath, null);
		MagicSerializer.EnsureTypesRegistered();  // as the built game's first config section (.protobuf.bytes) did: before any serializer is made
		Global.InitCachedSettings();
		if (Global.Settings() != null)
		{
			LogCategoryLoader.ApplyCategories();
			Global.LogInfo("RootNode: settings read, update server " + Global.UpdateServer() + ", platform " + Global.CurrentMagicPlatform(), null);
		}
		ControlNode root = gameObject.AddComponent<ControlNode>();
		ControlNode.SetRoot(root);
		Global.LogInfo("RootNode: control tree root built (" + root.ChildList.Count + " children)", null);
		// the launcher's pipe (the watchdog) runs from the start: the game's settings read what it answers
		root.AddChild(State.Get<StateWatchdog>());
		// the start-up states run one after another; the application comes in once they are done, since its
		// Initialize reads the edition, the config and the user config that they load
		startup.Clear();
		// The order matters: StateInitApplication runs and finishes before StateInitLoad is added.
		startup.Enqueue(State.Get<StateInitApplication>());
		startup.Enqueue(State.Get<StateInitLoad>());
		StartNext(root);
	}

	/// <summary>
	/// The queue is static, so Awake clears it before queueing. StartNext drains it one state at a
	/// time.
	/// </summary>
	private static readonly System.Collections.Generic.Queue<ControlNode> startup = new System.Collections.Generic.Queue<ControlNode>();
	private static ControlNode starting;

	/// <summary>Runs the next start-up state, or, when they are all done, adds the application to the root.</summary>
	private static void StartNext(ControlNode root)
	{
		if (startup.Count > 0)
		{
			starting = startup.Dequeue();
			Global.LogInfo("RootNode: start-up state " + starting.GetType().Name, null);
			root.AddChild(starting);
			return;
		}
		starting = null;
		MagicApplication application = State.Get<MagicApplication>();
		Global.LogInfo("RootNode: booting " + application.GetType().Name, null);
		root.AddChild(application);
	}

	public void Update()
	{
		appTime += Time.unscaledDeltaTime;  // the application's time goes on while the game is paused (time scale 0)
		if (focused)
		{
			// This uses scaled time, unlike AppTime, so the focused clock stops while the time
			// scale is 0.
			appTimeFocused += Time.deltaTime;
		}
		if (GuiAction != null)
		{
			// GuiAction is cleared before the action runs, so an action that sets a new GuiAction
			// keeps it for the next frame.
			System.Action action = GuiAction;
			GuiAction = null;
			action();
		}
		ControlNode root = ControlNode.GetRoot();
		// This is checked before the tree update, so the next state is added before this frame's
		// UpdateTree.
		if (starting != null && starting.Parent == null)
		{
			// A start-up state signals it is done by leaving the tree (its Parent becomes null).
			// Only then is the next one added.
			StartNext(root);
		}
		// the back key is first the key binding message (a device's web view takes it over the states), then the states' back
		if (ConnectionState2.GetKeyDown(KeyCode.Escape) && !ControlNode.Broadcast(new EscapeKeyBinding(), false))
		{
			State.SendBack(root);
		}
		root.UpdateTree();
	}

	/// <summary>Each GUI event: the active states of the tree draw their GUI and answer the event.</summary>
	public void OnGUI()
	{
		ControlNode.GetRoot().GuiTree();
	}

	public void OnApplicationFocus(bool hasFocus)
	{
		focused = hasFocus;
	}

	/// <summary>The application quits: the control tree is left, each state exits (the application's OnExit).</summary>
	public void OnApplicationQuit()
	{
		ControlNode.GetRoot().Deactivate();
	}

	public void OnDestroy()
	{
		ControlNode.ForgetRoot();
		Global.LogInfo("RootNode: stopped after " + appTime.ToString("0.00") + "s", null);
	}
}
