using System;
using System.Collections.Generic;
using System.Linq;
using App.Core;
using AppConfig;
using UnityEngine;

/// <summary>A state of the application: a ControlNode with a registry of single instances. State.Get&lt;T&gt;()
/// returns the one instance of T (or of a type derived from T), made on first use as a component on its own
/// GameObject (of the most derived class of T).</summary>
public abstract class State : ControlNode
{
	/// <summary>
	/// Registry of every instance that Get made, in creation order. Entries leave it only through
	/// Forget or ClearInstances.
	/// </summary>
	private static readonly List<ControlNode> instances = new List<ControlNode>();

	private readonly Scheduler timer = new Scheduler();

	/// <summary>Callbacks of this state after frames or seconds; they run while the state is active.</summary>
	public Scheduler Timer
	{
		get { return timer; }
	}

	/// <summary>
	/// Linear search in creation order, and the first instance assignable to T wins. Asking for a
	/// base type can therefore return a derived instance made earlier for another caller. Returns
	/// null when only an abstract class is found, so callers that dereference the result need a
	/// concrete subclass to exist.
	/// </summary>
	public static T Get<T>() where T : ControlNode
	{
		// the validator's mode (ModeValidation) is an object of the validation scene, set up there with the admin's login:
		// asked for as the play mode (ModePlay, ModeRace), the game's own play mode is found or made in its place
		bool validation = typeof(ModeValidation).IsAssignableFrom(typeof(T));
		foreach (ControlNode instance in instances)
		{
			T found = instance as T;
			// A ModeValidation instance is returned only when T is ModeValidation or derives from
			// it. Any other T skips it even when it matches.
			if (found != null && (validation || !(found is ModeValidation)))
			{
				return found;
			}
		}
		// For non-validation types, ModeValidation and its subclasses are removed from the
		// candidates, so they are never created for a play-mode request.
		Type type = validation ? Global.FindLeafTypeInAssembly(typeof(T))
			: Global.FindMostDerivedType(typeof(T), typeof(T).Assembly.GetTypes().Where(t => !typeof(ModeValidation).IsAssignableFrom(t)), true);
		if (type.IsAbstract)
		{
			Global.LogCategoryError(LogCat.STATE, "State.Get<" + typeof(T).Name + ">: no class to create", null);
			return null;
		}
		GameObject holder = new GameObject(type.Name);
		// Unity runs Awake inside AddComponent, before the line below registers the instance. A
		// Get<T>() for its own type made from that Awake finds nothing and creates a second one.
		T created = (T)holder.AddComponent(type);
		instances.Add(created);
		Global.LogCategoryInfo(LogCat.STATE, "State.Get<" + typeof(T).Name + ">: created " + type.Name, null);
		return created;
	}

	public static T GetManager<T>() where T : ControlNode { return Get<T>(); }

	public static T GetInstance<T>() where T : ControlNode { return Get<T>(); }

	public static T GetState<T>() where T : ControlNode { return Get<T>(); }

	/// <summary>Deactivates the state of type T (ModePlay closes the loading screen so).</summary>
	public void DeactivateState<T>() where T : ControlNode { Get<T>().Deactivate(); }

	/// <summary>The platform plug-in manager of the type, opened as a child (the same as OpenState): an open web view hears the back key.</summary>
	public T GetPlugin<T>() where T : PluginManager { return OpenState<T>(); }

	/// <summary>True once the state's GUI layout is built and the bundles it asked for are in.</summary>
	public bool IsBuildFinished() { return rootControl != null && !IsLoadingBundles; }

	/// <summary>The analytics plug-in that hears the application's tracking (set by the plug-in's Setup).</summary>
	public static ITrackingListener TrackingListener;

	/// <summary>True while the state runs in the tree.</summary>
	public bool IsRunning() { return IsActive(); }

	/// <summary>A state that ran while waiting for an answer hands control back to its parent: it finishes.</summary>
	public void Resume() { Finish(); }

	/// <summary>Called each time the state becomes active (after Initialize on the first time).</summary>
	public virtual void Enter()
	{
		Execute();
	}

	/// <summary>The same under the name that the inventory sends override: the state starts its work.</summary>
	public virtual void Execute()
	{
	}

	/// <summary>Called when the active state is deactivated.</summary>
	public virtual void OnExit()
	{
		OnStateExit();
	}

	/// <summary>The same under the name that the mode selection overrides: the state is left.</summary>
	public virtual void OnStateExit()
	{
	}

	/// <summary>Called when a child state has finished or changed what it shows.</summary>
	public virtual void OnChildChanged(ControlNode child)
	{
		OnControlNodeChanged(child);
	}

	/// <summary>The same hook under the name that the Facebook states override: a child state finished or changed.</summary>
	public virtual void OnControlNodeChanged(ControlNode sender)
	{
		// All three aliases run, in this order, for every child change. A subclass overrides only
		// the one name it uses.
		OnControlNodeAdded(sender);
		OnChildClosed(sender);
		OnTransferCompleted(sender);
	}

	/// <summary>The same hook under the name that the menu bar screens override: a child state (a network transfer) finished.</summary>
	public virtual void OnTransferCompleted(ControlNode node)
	{
	}

	/// <summary>The same hook under the names that the economy states (OnControlNodeAdded) and the shop (OnChildClosed) override.</summary>
	public virtual void OnControlNodeAdded(ControlNode child)
	{
	}

	public virtual void OnChildClosed(ControlNode child)
	{
	}

	/// <summary>A broadcast message (ControlNode.Broadcast), under the names that the achievement manager
	/// (ProcessMessage), the economy manager (OnAssetChanged) and the race's wallet and result screens (OnNotify) override.</summary>
	public override void HandleMessage(object message, ref bool consumed)
	{
		// Every alias runs even after an earlier one sets consumed. A hook that should yield has
		// to check consumed itself.
		base.HandleMessage(message, ref consumed);
		ProcessMessage(message, ref consumed);
		OnAssetChanged(message, ref consumed);
		OnDataChanged(message, ref consumed);
		HandleLoginNotification(message, ref consumed);
		OnNotify(message, ref consumed);
	}

	/// <summary>The same under the names that the mode selection (a profile or the language changed) and the
	/// menu mode (the login's notifications) override.</summary>
	public virtual void OnDataChanged(object message, ref bool consumed)
	{
	}

	public virtual void HandleLoginNotification(object notification, ref bool consumed)
	{
	}

	public virtual void ProcessMessage(object message, ref bool consumed)
	{
	}

	public virtual void OnAssetChanged(object sender, ref bool refused)
	{
	}

	public override void OnActivateStateNode()
	{
		base.OnActivateStateNode();
		// HookExternalParameters runs once per instance. A state made anew by Forget hooks again;
		// one reset in place by SwitchToState does not.
		if (!parametersHooked)
		{
			parametersHooked = true;
			HookExternalParameters();
		}
		// Activation hook order: Enter (which calls Execute), then OnEnter, then A, then OnShow.
		Enter();
		OnEnter();
		A();
		OnShow();
	}

	public override void Deactivate()
	{
		// Read before base.Deactivate clears it, so the exit hooks run only on a real transition.
		// A second Deactivate on an inactive state runs none of them.
		bool wasActive = IsActive();
		base.Deactivate();
		if (wasActive)
		{
			// Counts exits, so SetLayout can tell a layout of an earlier entry from one set during
			// the current entry.
			leaves++;
			OnExit();
			Leave();
			OnLeave();
			Deinit();
			OnHide();
		}
	}

	public override void OnChildFinished(ControlNode child)
	{
		base.OnChildFinished(child);
		OnChildChanged(child);
		// once the parent has heard (and not run it again), a state opened by OpenState (or switched to) that does not
		// ReEnter is made anew: the next Get<T>() (that hands it work before it is opened) reaches the new instance
		State left = child as State;
		bool reenter = false;
		// Only states opened by OpenState or PushChild, or switched to, and still registered are
		// recreated. A child the parent ran again while hearing it (active again) is kept.
		if (left != null && (left.opened || left.PreviousState != null) && !left.IsActive() && instances.Contains(left))
		{
			left.ReEnter(ref reenter);
			if (!reenter)
			{
				Forget(left);
			}
		}
	}

	/// <summary>When set, every button of the GUI is drawn disabled.</summary>
	public static bool ButtonsDisabled;

	/// <summary>When set, buttons are drawn as they are but do not react to clicks.</summary>
	public static bool ButtonsDeactivated;

	/// <summary>A modal state disables the GUI of the states that were active before it while it is open.</summary>
	public bool IsModal;

	private Magic.Gui.Unity.Controls.GuiLayout rootControl;
	private bool blockInput;

	/// <summary>The root of the state's GUI layout (loaded from its .mxml), drawn each GUI pass while the state is active.</summary>
	public Magic.Gui.Unity.Controls.Control RootControl
	{
		get { return rootControl as Magic.Gui.Unity.Controls.Control; }
	}

	/// <summary>Makes the layout the state's GUI and binds its controls to the state's public fields of the same id
	/// (unless not bind: autoAssign binds them then).</summary>
	public void SetLayout(Magic.Gui.Unity.Controls.GuiLayout layout, bool bind = true)
	{
		// Unbinds only a layout from an earlier entry. For example, layout A is set with leaves 0
		// and the state is left (leaves 1). On re-entry, layout B sees 0 != 1, so the fields bound
		// to A are cleared before B binds. A second layout within one entry has equal counts and
		// leaves the bindings alone.
		if (rootControl != null && rootControl != layout && layoutLeaves != leaves)
		{
			UnbindLayout();
		}
		rootControl = layout;
		layoutLeaves = leaves;
		Magic.Gui.Unity.Controls.Control control = layout as Magic.Gui.Unity.Controls.Control;
		if (control != null && bind)
		{
			control.BindState(this);
		}
	}

	private int leaves;
	private int layoutLeaves;

	/// <summary>A state that loads its layout again on entering anew first lets go of the layout of its earlier entry:
	/// the fields bound to its controls are emptied, so that the new layout's controls bind to them. (Within one entry a
	/// second layout does not take over the bound fields.)</summary>
	private void UnbindLayout()
	{
		Magic.Gui.Unity.Controls.Control oldRoot = rootControl as Magic.Gui.Unity.Controls.Control;
		// Only public fields are scanned; a control held in a non-public field stays set.
		foreach (System.Reflection.FieldInfo field in GetType().GetFields())
		{
			Magic.Gui.Unity.Controls.Control bound = field.GetValue(this) as Magic.Gui.Unity.Controls.Control;
			if (bound != null && bound.GetRootControl() == oldRoot)
			{
				field.SetValue(this, null);
			}
		}
	}

	/// <summary>Blocks the state's GUI action keys while a transition runs (FadeTransition), or frees them.</summary>
	public void SetBlockInput(bool block)
	{
		blockInput = block;
	}

	/// <summary>Runs the state of class T as a child of this state (initialised on its first run).</summary>
	public void AddInitChildState<T>() where T : State
	{
		AddChild(Get<T>());
	}

	/// <summary>Goes over to the child state of class T: the child states running now end, T runs in their place.</summary>
	public void GotoChildState<T>() where T : State
	{
		T next = Get<T>();
		// Copied first, because Finish can change ChildList while the loop runs.
		foreach (ControlNode child in ChildList.ToArray())
		{
			if (child is State && child != next)
			{
				child.Finish();
			}
		}
		AddChild(next);
	}

	/// <summary>True while the state's GUI must not take the action keys (input blocked during a transition).</summary>
	public bool IsGuiActionKeyBlocked
	{
		get { return blockInput; }
		set { blockInput = value; }
	}

	/// <summary>True while an active modal state other than this one or a state that holds it covers it (one opened over it too).</summary>
	public bool IsDisabledByModalState
	{
		get { return ModalCovers(GetRoot()); }
	}

	private bool ModalCovers(ControlNode node)
	{
		if (node == null || !node.IsActive())
		{
			return false;
		}
		State state = node as State;
		// A modal is ignored when it is this state itself, one of this state's ancestors, or the
		// sub screen this state opened. Only an active modal elsewhere in the tree disables this
		// state.
		if (state != null && state != this && state.IsModal && !IsBelow(state) && !IsOpenedAt(state))
		{
			return true;
		}
		foreach (ControlNode child in node.ChildList)
		{
			if (ModalCovers(child))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>True for the sub screen that this screen opened in its content area (StateMenuBar.OpenAt): its bar stays enabled.</summary>
	protected virtual bool IsOpenedAt(State state)
	{
		return false;
	}

	private bool IsBelow(ControlNode ancestor)
	{
		for (ControlNode node = Parent; node != null; node = node.Parent)
		{
			if (node == ancestor)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>The GUI pass of the state: it draws its layout.</summary>
	public override void OnGui()
	{
		DrawGui();
		DrawStatus();
	}

	/// <summary>Draws the state's layout (states that draw more override it and call it first).</summary>
	public virtual void DrawGui()
	{
		Magic.Gui.Unity.Controls.Control control = rootControl as Magic.Gui.Unity.Controls.Control;
		if (control != null)
		{
			control.Draw();
		}
	}

	public static T GetSystem<T>() where T : ControlNode { return Get<T>(); }

	/// <summary>Forgets every instance (a new run of the application).</summary>
	internal static void ClearInstances()
	{
		instances.Clear();
		collectors.Clear();
		AdSlotBase.Forget();
	}

	/// <summary>What CollectChildren keeps: for each list, the hand-on of a behaviour that awakes later.</summary>
	private static readonly List<Action<MagicBehaviour>> collectors = new List<Action<MagicBehaviour>>();

	/// <summary>A scene behaviour awoke or was disabled (MagicBehaviour): each list that CollectChildren keeps of its type takes it, or drops it destroyed.</summary>
	internal static void Collect(MagicBehaviour behaviour)
	{
		// Copied first, because a collector removes itself from collectors during the call once
		// its state is destroyed.
		foreach (Action<MagicBehaviour> collector in collectors.ToArray())
		{
			collector(behaviour);
		}
	}

	/// <summary>Keeps list equal to the objects of type T in the scene: OnAdded for each new one, onRemoved for each gone.</summary>
	protected void RegisterAllObjectsOfType<T>(List<T> list, Action<T> onAdded, Action<T> onRemoved) where T : UnityEngine.Object
	{
		List<T> current = new List<T>();
		// FindObjectsOfType returns only active objects, so an inactive object counts as gone and
		// gets onRemoved.
		foreach (UnityEngine.Object found in UnityEngine.Object.FindObjectsOfType(typeof(T)))
		{
			current.Add((T)found);
		}
		SyncList(list, current, onAdded, onRemoved);
	}

	/// <summary>Makes list equal to current: onRemoved for each one gone, onAdded for each new one.</summary>
	private static void SyncList<T>(List<T> list, List<T> current, Action<T> onAdded, Action<T> onRemoved)
	{
		// FindAll returns a new list, so removing from list inside this loop is allowed. Removals
		// are reported before additions.
		foreach (T gone in list.FindAll(o => !current.Contains(o)))
		{
			list.Remove(gone);
			if (onRemoved != null)
			{
				onRemoved(gone);
			}
		}
		foreach (T added in current)
		{
			// Skips entries already kept and duplicates in current, so onAdded fires once per
			// object.
			if (list.Contains(added))
			{
				continue;
			}
			list.Add(added);
			if (onAdded != null)
			{
				onAdded(added);
			}
		}
	}

	/// <summary>Keeps list equal to the components of type T on this state's object and below it, and to the scene
	/// behaviours of type T that awake later (a loaded level's objects stand at the scene's root): onAdded for each
	/// new one, onRemoved for each gone (destroyed: one of type T is pruned as it goes).</summary>
	protected void CollectChildren<T>(List<T> list, Action<T> onAdded, Action<T> onRemoved) where T : Component
	{
		// true includes inactive children, unlike RegisterAllObjectsOfType.
		List<T> current = new List<T>(gameObject.GetComponentsInChildren<T>(true));
		SyncList(list, current, onAdded, onRemoved);
		Action<MagicBehaviour> collector = null;
		// Declared before being assigned, so the delegate can refer to itself and unregister.
		collector = delegate(MagicBehaviour behaviour)
		{
			// Unity's overloaded bool is false once the state's object is destroyed.
			if (!this)
			{
				collectors.Remove(collector);  // the state is destroyed: its list is no longer kept
				return;
			}
			T added = behaviour as T;
			if (added != null)
			{
				// Destroyed Unity objects convert to false. They are dropped here, and SyncList
				// then calls onRemoved for them.
				List<T> live = list.FindAll(o => o);  // a destroyed one is gone
				// The behaviour may already be destroyed by the time it is collected; it is not
				// added then.
				if (added) live.Add(added);
				SyncList(list, live, onAdded, onRemoved);
			}
		};
		collectors.Add(collector);
	}

	/// <summary>Hands a message (a connection's event) to OnNotify of this state and, with toChildren, of its
	/// child states in turn until one consumes it; an inactive state hears it only with evenIfInactive.</summary>
	public void A(object message, bool toChildren, bool evenIfInactive)
	{
		bool consumed = false;
		NotifyTree(message, toChildren, evenIfInactive, ref consumed);
	}

	private void NotifyTree(object message, bool toChildren, bool evenIfInactive, ref bool consumed)
	{
		if (!evenIfInactive && !IsActive())
		{
			return;
		}
		OnNotify(message, ref consumed);
		if (!toChildren)
		{
			return;
		}
		foreach (ControlNode child in ChildList.ToArray())
		{
			State childState = child as State;
			// Checked before every child, including the first one after this state's own OnNotify,
			// so the walk stops right after the first consumer.
			if (consumed)
			{
				return;
			}
			if (childState != null)
			{
				childState.NotifyTree(message, true, evenIfInactive, ref consumed);
			}
		}
	}

	/// <summary>A message for the state (a connection opened, closed or failed, a server error); set consumed to stop it.</summary>
	public virtual void OnNotify(object message, ref bool consumed)
	{
	}

	/// <summary>A command that this state sent has its answer (BatchRequest.DispatchEvents).</summary>
	public virtual void OnCommandCompleted(object command)
	{
		HandleCommandResult(command);
	}

	/// <summary>The same hook under the name that the managers override: a command that this state sent has its answer.</summary>
	public virtual void HandleCommandResult(object result)
	{
		HandleCommand(result);
		HandleResponse(result);
	}

	/// <summary>The same hook under the name that the ad manager overrides: a command that this state sent has its answer.</summary>
	public virtual void HandleCommand(object context)
	{
	}

	/// <summary>The same hook under the name that the profile upload overrides: a command that this state sent has its answer.</summary>
	public virtual void HandleResponse(object response)
	{
	}

	/// <summary>The GUI pass's hook under the name that the profile upload overrides: drawn after the layout.</summary>
	public virtual void DrawStatus()
	{
	}

	/// <summary>The first activation's hook under the name that the profile upload overrides: it starts its work (from Initialize).</summary>
	public virtual void StartUpload()
	{
	}

	/// <summary>The state's per-frame update under the name that the managers override (called from UpdateOrdered).</summary>
	public virtual void OnUpdate()
	{
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		OnUpdate();
	}

	private readonly List<string> bundlesToLoad = new List<string>();

	/// <summary>Requests a bundle for this state through the AssetBundleManager: BundleLoaded when it is in, OnBundleError if not.</summary>
	public void AddBundleToLoad(string name)
	{
		bundlesToLoad.Add(name);
		// On failure OnBundleError runs, and BundleLoaded runs as well so IsLoadingBundles does
		// not stay true. The same name requested twice is listed twice, and each request's
		// callback removes one entry.
		State.Get<AssetBundleManager>().RequestBundle(this, name, () => BundleLoaded(name), () => { OnBundleError(name); BundleLoaded(name); });
	}

	/// <summary>The bundle is in (or is given up on): the state no longer waits for it.</summary>
	public void BundleLoaded(string name)
	{
		bundlesToLoad.Remove(name);
	}

	/// <summary>True while a bundle that the state asked for is not in yet.</summary>
	public bool IsLoadingBundles
	{
		get { return bundlesToLoad.Count > 0; }
	}

	/// <summary>A bundle that the state asked for could not be loaded.</summary>
	protected virtual void OnBundleError(string name)
	{
		Global.LogCategoryError(LogCat.STATE, GetType().Name + ": could not load bundle " + name, null);
	}

	/// <summary>The state shuts down with the application (OnApplicationQuit).</summary>
	public virtual void Shutdown()
	{
	}

	/// <summary>The state became active: it shows what it shows.</summary>
	public virtual void OnShow()
	{
	}

	/// <summary>The state became inactive: it drops what it held while shown.</summary>
	public virtual void OnHide()
	{
	}

	/// <summary>Ends the state: it leaves its parent.</summary>
	public void Close()
	{
		Finish();
	}

	private bool parametersHooked;

	/// <summary>Called when the state first becomes active: a state that takes parameters from outside the game (the web
	/// page that embeds the player) asks for them here.</summary>
	public virtual void HookExternalParameters()
	{
	}

	/// <summary>The application is quitting.</summary>
	public virtual void OnApplicationQuit()
	{
		Shutdown();
		ReleaseMaterials();
	}

	/// <summary>The application is quitting: the state takes the textures it put on shared materials off them again.</summary>
	public virtual void ReleaseMaterials()
	{
	}

	/// <summary>Unity's Start under the State's lifecycle: runs once, on the state's first activation (from Initialize).</summary>
	public virtual void Start()
	{
	}

	public override void Initialize()
	{
		base.Initialize();
		// Start runs before StartUpload, and both run only from Initialize.
		Start();
		StartUpload();
	}

	// The menu screens' state calls: the same hooks and moves under the names the screens use.

	/// <summary>Called each time the state becomes active, after Enter.</summary>
	public virtual void OnEnter()
	{
	}

	/// <summary>Called each time the state becomes active, after OnEnter.</summary>
	public virtual void A()
	{
	}

	/// <summary>Called when the active state is left, after OnExit.</summary>
	public virtual void Leave()
	{
	}

	/// <summary>Called when the active state is left, after Leave, before it is removed.</summary>
	public virtual void OnLeave()
	{
	}

	/// <summary>Called when the active state is left, after Leave: it drops what it registered on entering.</summary>
	public virtual void Deinit()
	{
	}

	/// <summary>Asked when a state that was left is opened again: true reenters the same instance, false (the
	/// default) makes a new one, with its fields unbound.</summary>
	public virtual void ReEnter(ref bool result)
	{
	}

	public static T Store<T>() where T : ControlNode { return Get<T>(); }

	public static T GetAspect<T>() where T : ControlNode { return Get<T>(); }

	/// <summary>The ad slots enter the list as they are enabled and leave it as they are disabled (AdSlotBase.Track).</summary>
	public static void AdSlotsEnter(List<AdSlotBase> slots, Action<AdSlotBase> add, Action<AdSlotBase> remove) { AdSlotBase.Track(slots, add, remove); }

	/// <summary>Forgets the instance, so that the next Get makes a new one.</summary>
	protected static void Forget(ControlNode instance)
	{
		// Removed from the registry first, so the next Get makes a new instance right away.
		// Unity's Destroy takes effect only at the end of the frame, so the old object still
		// exists until then.
		instances.Remove(instance);
		UnityEngine.Object.Destroy(instance.gameObject);
	}

	/// <summary>Opens the state of type T as a child of this one and returns it (a new instance when it was left
	/// before and does not ReEnter). A state opened before is made anew once its parent has heard it finish
	/// (OnChildFinished): while the parent still hears it, the work that Get&lt;T&gt;() hands it is for this opening.</summary>
	public T OpenState<T>() where T : State
	{
		T state = Get<T>();
		// An instance already opened, still active, or never initialised is reused as it is.
		// Otherwise it is asked to ReEnter, and a fresh one replaces it if it does not.
		if (state.IsReady() && !state.IsActive() && !state.opened)
		{
			bool reenter = false;
			state.ReEnter(ref reenter);
			if (!reenter)
			{
				Forget(state);
				state = Get<T>();
			}
		}
		// Set after any replacement, so the instance actually added is the one marked opened.
		state.opened = true;
		AddChild(state);
		return state;
	}

	internal bool opened;

	/// <summary>Runs the one state of type T (a manager keeps what it holds) as a child of this one and returns it.</summary>
	public T Activate<T>() where T : State { T state = Get<T>(); AddChild(state); return state; }

	/// <summary>The state that this one was switched from (none for a state opened over its parent).</summary>
	public State PreviousState { get; set; }

	/// <summary>Goes over to next in this state's place in its parent; next remembers this one as the state to go
	/// back to, unless next is where this one came from. Without next (or a parent) the state just leaves.</summary>
	public void SwitchToState(State next)
	{
		ControlNode parent = Parent;
		if (next == null || parent == null)
		{
			LeaveState();
			return;
		}
		// Dialogs pushed over this state close with it. The list is cleared so a later switch does
		// not remove them again.
		foreach (State dialog in dialogs)
		{
			RemoveChild(dialog);
		}
		dialogs.Clear();
		parent.RemoveChild(this);
		// a state switched to is made anew on leaving (as OnChildFinished makes it), but in place, so that a state
		// that goes back to it reaches it: it resets its fields and runs Initialize on its next entry
		bool reenter = false;
		if (PreviousState != null || opened)
		{
			// Without ReEnter the same object is reset in place rather than forgotten, so a state
			// whose PreviousState refers to it can still come back to it.
			ReEnter(ref reenter);
			if (!reenter)
			{
				ResetState();
				InitializeAgain();
			}
		}
		// Prevents a loop. For example, A switches to B (B.PreviousState = A) and B goes back to
		// A: A keeps its own PreviousState instead of pointing to B.
		if (next != PreviousState)
		{
			next.PreviousState = this;
		}
		parent.AddChild(next);
	}

	/// <summary>Goes back to the previous state; a state opened over its parent goes back by leaving it.</summary>
	public void GotoPreviousState() { SwitchToState(PreviousState); }

	/// <summary>The back key (Escape; a device's back button): a state that goes back itself sets back.</summary>
	public virtual void HandleBackRequest(ref bool back)
	{
		OnBackPressed(ref back);
	}

	/// <summary>The same hook under the name that some states override: the back key; a state that takes it sets back.</summary>
	public virtual void OnBackPressed(ref bool back)
	{
	}

	/// <summary>Hands the back key to the innermost active states first, then outwards, until one takes it; among
	/// siblings the one opened last (drawn on top) first.</summary>
	public static bool SendBack(ControlNode node)
	{
		if (node == null || !node.IsActive())
		{
			return false;
		}
		List<ControlNode> children = node.ChildList;
		// Reversed so the child added last, the one drawn on top, is asked first.
		children.Reverse();
		foreach (ControlNode child in children)
		{
			if (SendBack(child))
			{
				return true;
			}
		}
		bool back = false;
		State state = node as State;
		if (state != null)
		{
			state.HandleBackRequest(ref back);
		}
		// False when no state in the subtree took the key, so the caller may handle it itself.
		return back;
	}

	/// <summary>Ends the state: it leaves its parent, which hears of it in OnChildChanged.</summary>
	public void LeaveState() { Finish(); }

	/// <summary>Ends a child state that this state runs (a message box it opened).</summary>
	public void LeaveState(State child) { child.Finish(); }

	public void OnBack() { Finish(); }

	/// <summary>Makes the layout the state's GUI (the same as SetLayout).</summary>
	public void Enter(Magic.Gui.Unity.Controls.GuiLayout layout) { SetLayout(layout); }

	public void PopulateContentAndComps(Magic.Gui.Unity.Controls.GuiLayout layout) { SetLayout(layout); }

	public void Initialize(Magic.Gui.Unity.Controls.GuiLayout layout) { SetLayout(layout); }

	// The network states' calls: the same moves under the names those states use.

	/// <summary>True while the state runs in the tree (entered and not left).</summary>
	public bool IsEntered
	{
		get { return IsActive(); }
	}

	public T AddState<T>() where T : State { return OpenState<T>(); }

	/// <summary>Goes on to the given state in this one's place (the country check hands over to the state that follows it).</summary>
	public void AddState(State state) { SwitchToState(state); }

	public T OpenChild<T>() where T : State { return OpenState<T>(); }

	/// <summary>The state of class T opened as a child of this one, to show or ask something (an error, a check).</summary>
	public T Find<T>() where T : State { return OpenState<T>(); }

	/// <summary>Opens the child node (a transfer that was handed its work), as PushChild: a state is made anew once this one has heard it finish.</summary>
	public void AddChildNode(ControlNode node) { if (node is State) ((State)node).opened = true; AddChild(node); }

	/// <summary>The running child of class T, or null; asked of its own class without such a child, the state runs again
	/// (a check's Retry: StateCheckCountry, StateCheckVersion).</summary>
	public T GetChild<T>() where T : ControlNode
	{
		foreach (ControlNode child in ChildList)
		{
			T found = child as T;
			if (found != null)
			{
				return found;
			}
		}
		// Side effect: with no child of type T, a state that is itself a T runs Enter again.
		if (this is T)
		{
			Enter();
			return this as T;
		}
		return null;
	}

	/// <summary>True when an instance of T is made (State.Get would not make a new one).</summary>
	public static bool Exists<T>() where T : ControlNode
	{
		foreach (ControlNode instance in instances)
		{
			if (instance is T)
			{
				return true;
			}
		}
		return false;
	}

	public void Show(Magic.Gui.Unity.Controls.GuiLayout layout) { SetLayout(layout); }

	public void BlockInput(bool block) { SetBlockInput(block); }

	/// <summary>Keeps the device's screen awake while the state works (a transfer runs), or lets it sleep again.</summary>
	public void KeepAlive(bool keep)
	{
		// NeverSleep stays in effect until KeepAlive(false). Every call to KeepAlive(true) needs a
		// matching false.
		Screen.sleepTimeout = keep ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
	}

	/// <summary>While the state waits (a check runs), its layout's input is blocked and it keeps the screen awake.</summary>
	public void ShowWaitScreen(bool wait)
	{
		SetBlockInput(wait);
		KeepAlive(wait);
	}

	public T Open<T>() where T : State { return OpenState<T>(); }

	/// <summary>Opens the state of class T as a child (a transfer, a choice); OnChildChanged hears it finish.</summary>
	public T gotoState<T>() where T : State { return OpenState<T>(); }

	public void ReturnTo(State previous) { SwitchToState(previous); }

	public void SwitchTo<T>() where T : State { SwitchToState(Get<T>()); }

	public void switchToState<T>() where T : State { SwitchToState(Get<T>()); }

	public void GotoState<T>() where T : State { SwitchToState(Get<T>()); }

	public void Run(State state) { AddChild(state); }

	/// <summary>The same under the name that the economy states call: adds the state as a child and runs it (as OpenState
	/// opens it: made anew once this state has heard it finish).</summary>
	public void PushChild(State state) { state.opened = true; AddChild(state); }

	/// <summary>The shop's transfer is busy (or no longer): the same as ShowWaitScreen.</summary>
	public void SetBusy(bool busy) { ShowWaitScreen(busy); }

	public void SetRootControl(Magic.Gui.Unity.Controls.GuiLayout layout) { SetLayout(layout); }

	public void deactivate() { LeaveState(); }

	/// <summary>An event of the application for the analytics plug-in (none listening: nothing is tracked).</summary>
	public static void TrackEvent(string eventName, Dictionary<string, string> arguments)
	{
		if (TrackingListener != null)
		{
			TrackingListener.LogEvent(eventName, arguments);
		}
	}

	/// <summary>True while the state's menu bar stays shown over the others (the last bar).</summary>
	public bool LastMenuBar;

	public void dispatchEvent(object message, bool toChildren, bool evenIfInactive) { A(message, toChildren, evenIfInactive); }

	// The application's modes (ModeMenu, ModePlay): the stack of modes that run as children of this state.
	private readonly List<State> modes = new List<State>();

	/// <summary>Goes over to the mode T at the given level of this state's mode stack (0: the bottom one): the modes
	/// at that level and above are cleaned up and leave, those below stay; T runs as this state's child and every
	/// mode of the stack hears which mode runs now.</summary>
	public T GotoMode<T>(int level) where T : State
	{
		T next = Get<T>();
		// Checked before anything is popped, so a failed Get leaves the running modes untouched.
		if (next == null)
		{
			return null;  // no class to make (Get logged it): the running modes stay
		}
		// Pops every mode at index level or above. For example, with [Menu, Play],
		// GotoMode<Race>(1) cleans up and removes Play, giving [Menu, Race]. Level 0 pops all; a
		// level past the count pops none. If next is among the popped modes, it is neither cleaned
		// up nor removed.
		while (modes.Count > level)
		{
			State left = modes[modes.Count - 1];
			modes.RemoveAt(modes.Count - 1);
			if (left != next)
			{
				left.Cleanup();
				RemoveChild(left);
			}
		}
		// Remove then Add moves next to the top even when it sat below level. With [Menu, Play],
		// GotoMode<Menu>(2) gives [Play, Menu].
		modes.Remove(next);
		modes.Add(next);
		Global.LogCategoryInfo(LogCat.STATE, GetType().Name + ": mode " + next.GetType().Name, null);
		AddChild(next);
		// Copied first, because a mode's handler may itself call GotoMode and change the stack.
		foreach (State mode in modes.ToArray())
		{
			mode.OnModeChanged(next.GetType().Name);
			mode.Hide();
		}
		return next;
	}

	/// <summary>The mode is in the stack that GotoMode leaves (the mode that it runs now, or one under it).</summary>
	public virtual void Hide()
	{
	}

	/// <summary>The mode is left (GotoMode): it drops what it made for its run.</summary>
	public virtual void Cleanup()
	{
	}

	/// <summary>GotoMode went over to the named mode (this one or one above it in the stack).</summary>
	protected virtual void OnModeChanged(string mode)
	{
	}

	/// <summary>Runs the one instance of T as a child of this state; one that ran and was left before is made anew (as
	/// OpenState makes it), unless it ReEnters.</summary>
	public T Add<T>() where T : State
	{
		T state = Get<T>();
		bool reenter = false;
		// Unlike OpenState, this ignores opened, so any inactive, initialised instance is asked to
		// ReEnter.
		if (state.IsReady() && !state.IsActive())
		{
			state.ReEnter(ref reenter);
			if (!reenter)
			{
				Forget(state);
				state = Get<T>();
			}
		}
		AddChild(state);
		return state;
	}

	/// <summary>True once Get has made the instance of T (a manager that was never asked for is not made just to be told).</summary>
	public static bool hasReturned<T>() where T : ControlNode
	{
		return Exists<T>();
	}

	public static T GetProperty<T>() where T : ControlNode { return Get<T>(); }

	/// <summary>Goes over to the state of class T in this state's place (SwitchTo).</summary>
	public void SetDesiredState<T>() where T : State { SwitchTo<T>(); }

	public void changeState<T>() where T : State { SetDesiredState<T>(); }

	/// <summary>Runs the one state of class T as a dialog over this one (a child) and returns it.</summary>
	public T PushDialogState<T>() where T : State { T dialog = Activate<T>(); dialogs.Add(dialog); return dialog; }

	/// <summary>The dialogs pushed over this state: they close when it is switched away from.</summary>
	private readonly List<State> dialogs = new List<State>();

	public T getChild<T>() where T : State { return PushDialogState<T>(); }

	/// <summary>The dialog state closes: it leaves its parent, which is on top again.</summary>
	public void PopDialogState() { LeaveState(); }

	public void SetGui(Magic.Gui.Unity.Controls.GuiLayout layout) { SetLayout(layout); }

	/// <summary>Makes the layout the state's GUI; its caller binds the controls with autoAssign.</summary>
	public void layout(Magic.Gui.Unity.Controls.GuiLayout layout) { SetLayout(layout, false); }

	/// <summary>Binds the controls of the state's layout to its public fields of the same id again.</summary>
	public void autoAssign()
	{
		Magic.Gui.Unity.Controls.Control control = RootControl;
		if (control != null)
		{
			control.BindState(this);
		}
	}

	/// <summary>The running child state that is on top (the last one opened), or null.</summary>
	public State GetCurrentState()
	{
		// Searches from the end, so among active child states the last one added wins.
		for (int i = ChildList.Count - 1; i >= 0; i--)
		{
			State child = ChildList[i] as State;
			if (child != null && child.IsActive())
			{
				return child;
			}
		}
		return null;
	}

	/// <summary>The running child state on top that shows a screen (a layout) over this one, or null: the race's HUD,
	/// a child that draws itself over the race states without a layout, is no screen over them.</summary>
	public State getTopChild()
	{
		for (int i = ChildList.Count - 1; i >= 0; i--)
		{
			State child = ChildList[i] as State;
			if (child != null && child.IsActive() && child.RootControl != null)
			{
				return child;
			}
		}
		return null;
	}

	/// <summary>The first running child that matches, or null.</summary>
	public ControlNode findChild(Predicate<ControlNode> match)
	{
		foreach (ControlNode child in ChildList)
		{
			if (match(child))
			{
				return child;
			}
		}
		return null;
	}

	/// <summary>Locks the mouse cursor to the game view (racing) or frees it.</summary>
	public void LockCursor(bool locked) { Screen.lockCursor = locked; }

	/// <summary>True while an action key (or button) is still held: the menu's action keys stay blocked until it is let go.</summary>
	public bool IsThereAnActionButtonInMenu() { return ConnectionState2.CheckButtonAny(); }

	public bool isGuiActionKeyPressed() { return IsThereAnActionButtonInMenu(); }

	/// <summary>The state hears broadcast messages even while a dialog covers it.</summary>
	public bool AlwaysReceiveEvents;

	/// <summary>A timed event for the analytics plug-in (ended by EndTimedEvent).</summary>
	public static void StartTimedEvent(string eventName, Dictionary<string, string> parameters)
	{
		if (TrackingListener != null)
		{
			TrackingListener.LogTimedEvent(eventName, parameters);
		}
	}

	public static void EndTimedEvent(string eventName)
	{
		if (TrackingListener != null)
		{
			TrackingListener.EndTimedEvent(eventName);
		}
	}

	/// <summary>Goes over to next in this state's place (SwitchToState).</summary>
	public void SwitchTo(State next) { SwitchToState(next); }

	/// <summary>Goes back to the state that this one was switched from.</summary>
	public void SwitchBack() { GotoPreviousState(); }

	/// <summary>Makes the layout the state's GUI (the state's layout is laid into its parent's place).</summary>
	public void MapLayoutRootToParent(Magic.Gui.Unity.Controls.GuiLayout layout) { SetLayout(layout); }

	/// <summary>Runs the state as a child of this one (the race mode runs the race's states so).</summary>
	public void Add(State state) { AddChild(state); }

	public static void PostEvent(string eventName, Dictionary<string, string> parameters) { TrackEvent(eventName, parameters); }
	/// <summary>Loads the scene (a track, the skier, the arcade set) through the AssetBundleManager, in place of the loaded one or added to it.</summary>
	public void B(string sceneName, bool additive)
	{
		// Both callbacks are empty, so neither success nor failure of the load reaches this state.
		State.Get<AssetBundleManager>().LoadScene(this, sceneName, delegate { }, delegate { }, additive);
	}

	/// <summary>Runs the state as a child of this one (a transfer, a sub screen); OnChildChanged hears it finish (then it
	/// is made anew, as a state opened by OpenState).</summary>
	public void ActivateState(State state) { PushChild(state); }

	public static T Current<T>() where T : ControlNode { return Get<T>(); }

	/// <summary>The state of type T (the same as Get), under the name that the duel result screen calls.</summary>
	public static T GetRoot<T>() where T : ControlNode { return Get<T>(); }

	/// <summary>The sub screen (a state) open over this one, or null; the dialogs pushed over it (its HUD) are no screens.</summary>
	public State GetTopScreenState()
	{
		List<ControlNode> children = ChildList;
		for (int i = children.Count - 1; i >= 0; i--)
		{
			State state = children[i] as State;
			if (state != null && state.IsActive() && !dialogs.Contains(state))
			{
				return state;
			}
		}
		return null;
	}

	/// <summary>Opens the state of type T over this one and returns it (the same as OpenState), under the names the duel screens call.</summary>
	public T RemoveSelfState<T>() where T : State { return OpenState<T>(); }

	/// <summary>Pushes the state of type T over this one as a dialog (the same as PushDialogState; the duel result
	/// screen shows the race's HUD, a message, so).</summary>
	public T PushState<T>() where T : State { return PushDialogState<T>(); }

	public T QueueForActivation<T>() where T : State { return OpenState<T>(); }

	/// <summary>Goes over to the state of type T in this one's place (the same as GotoState).</summary>
	public void SetNextScreen<T>() where T : State { GotoState<T>(); }

	/// <summary>Goes over to the state of type T in this one's place, or back to it when it holds this one.</summary>
	public void Set<T>() where T : State { if (Parent == Get<T>()) Finish(); else GotoState<T>(); }

	/// <summary>Goes over to next in this state's place (the same as SwitchToState).</summary>
	public void ChangeState(State next) { SwitchToState(next); }

	/// <summary>Makes the loaded layout the state's GUI (the same as SetLayout), under the names the duel screens call.</summary>
	public void Add(Magic.Gui.Unity.Controls.Control layout) { SetLayout(layout); }

	public void SetupGui(Magic.Gui.Unity.Controls.Control layout) { SetLayout(layout); }

	public void ApplyLayout(Magic.Gui.Unity.Controls.GuiLayout layout) { SetLayout(layout); }

	public void Resize(Magic.Gui.Unity.Controls.GuiLayout layout) { SetLayout(layout); }

	/// <summary>The state goes back to where it came from (the same as GotoPreviousState).</summary>
	public void Back() { GotoPreviousState(); }

	/// <summary>True while this mode (state) is the one running.</summary>
	public bool IsActiveMode
	{
		get { return IsActive(); }
	}

	/// <summary>True when a running child matches the predicate (a popup open over the state).</summary>
	public bool GetChild(Predicate<ControlNode> match)
	{
		return ChildList.Exists(match);
	}

	public T ShowChild<T>() where T : State { return OpenState<T>(); }

	public bool IsOpen() { return IsActive(); }

	public static void TrackEvent(string eventName) { TrackEvent(eventName, null); }

	public static void TrackForgetOld(string eventName, Dictionary<string, string> arguments) { TrackEvent(eventName, arguments); }

	/// <summary>The state's work is done: it closes.</summary>
	protected virtual void OnSuccess() { Close(); }

	/// <summary>Opens the one state of type T (as handed its work before) as a child of this one and returns it.</summary>
	public T RequireState<T>() where T : State { T state = Get<T>(); RequireState(state); return state; }

	/// <summary>The one instance of T (the same as Get).</summary>
	public static T Value<T>() where T : ControlNode { return Get<T>(); }

	/// <summary>Shows child as this state's running child (attached again if it was taken off).</summary>
	public void ShowChild(ControlNode child)
	{
		// Skipped when already a child of this state, so it is not added twice.
		if (child != null && child.Parent != this)
		{
			AddChild(child);
		}
	}

	/// <summary>Shows or hides the scene's root object of that name (a mode's scene that it loaded).</summary>
	public void SetSceneVisible(string sceneName, bool visible)
	{
		UnityEngine.GameObject root = UnityEngine.GameObject.Find(sceneName);
		if (root != null)
		{
			root.SetActive(visible);
		}
	}
}
