using System;
using System.Collections.Generic;
using App.Core;
using AppConfig;
using UnityEngine;

/// <summary>A state of the application: a ControlNode with a registry of single instances. State.Get&lt;T&gt;()
/// returns the one instance of T (or of a type derived from T), made on first use as a component on its own
/// GameObject (of the most derived class of T).</summary>
public abstract class State : ControlNode
{
	private static readonly List<ControlNode> instances = new List<ControlNode>();

	private readonly Scheduler timer = new Scheduler();

	/// <summary>Callbacks of this state after frames or seconds; they run while the state is active.</summary>
	public Scheduler Timer
	{
		get { return timer; }
	}

	public static T Get<T>() where T : ControlNode
	{
		foreach (ControlNode instance in instances)
		{
			T found = instance as T;
			if (found != null)
			{
				return found;
			}
		}
		Type type = Global.FindLeafTypeInAssembly(typeof(T));
		if (type.IsAbstract)
		{
			Global.LogCategoryError(LogCat.STATE, "State.Get<" + typeof(T).Name + ">: no class to create", null);
			return null;
		}
		GameObject holder = new GameObject(type.Name);
		T created = (T)holder.AddComponent(type);
		instances.Add(created);
		Global.LogCategoryInfo(LogCat.STATE, "State.Get<" + typeof(T).Name + ">: created " + type.Name, null);
		return created;
	}

	public static T GetManager<T>() where T : ControlNode { return Get<T>(); }

	public static T GetInstance<T>() where T : ControlNode { return Get<T>(); }

	/// <summary>The analytics plug-in that hears the application's tracking (set by the plug-in's Setup).</summary>
	public static ITrackingListener TrackingListener;

	/// <summary>True while the state runs in the tree.</summary>
	public bool IsRunning() { return IsActive(); }

	/// <summary>A state that ran while waiting for an answer hands control back to its parent: it finishes.</summary>
	public void Resume() { Finish(); }

	/// <summary>Called each time the state becomes active (after Initialize on the first time).</summary>
	public virtual void Enter()
	{
	}

	/// <summary>Called when the active state is deactivated.</summary>
	public virtual void OnExit()
	{
	}

	/// <summary>Called when a child state has finished or changed what it shows.</summary>
	public virtual void OnChildChanged(ControlNode child)
	{
	}

	public override void OnActivateStateNode()
	{
		base.OnActivateStateNode();
		Enter();
		OnShow();
	}

	public override void Deactivate()
	{
		bool wasActive = IsActive();
		base.Deactivate();
		if (wasActive)
		{
			OnExit();
			OnHide();
		}
	}

	public override void OnChildFinished(ControlNode child)
	{
		base.OnChildFinished(child);
		OnChildChanged(child);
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

	/// <summary>Makes the layout the state's GUI and binds its controls to the state's public fields of the same id.</summary>
	public void SetLayout(Magic.Gui.Unity.Controls.GuiLayout layout)
	{
		rootControl = layout;
		Magic.Gui.Unity.Controls.Control control = layout as Magic.Gui.Unity.Controls.Control;
		if (control != null)
		{
			control.BindState(this);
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
	}

	/// <summary>True while an active modal state, opened outside this state's own subtree, covers it.</summary>
	public bool IsDisabledByModalState
	{
		get { return ModalCovers(GetRoot()); }
	}

	private bool ModalCovers(ControlNode node)
	{
		if (node == null || !node.IsActive() || node == this)
		{
			return false;
		}
		State state = node as State;
		if (state != null && state.IsModal && !IsBelow(state))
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
	}


	/// <summary>Keeps list equal to the objects of type T in the scene: OnAdded for each new one, onRemoved for each gone.</summary>
	protected void RegisterAllObjectsOfType<T>(List<T> list, Action<T> onAdded, Action<T> onRemoved) where T : UnityEngine.Object
	{
		List<T> current = new List<T>();
		foreach (UnityEngine.Object found in UnityEngine.Object.FindObjectsOfType(typeof(T)))
		{
			current.Add((T)found);
		}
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

	/// <summary>Keeps list equal to the components of type T on this state's object and below it: onAdded for each new one, onRemoved for each gone.</summary>
	protected void CollectChildren<T>(List<T> list, Action<T> onAdded, Action<T> onRemoved) where T : Component
	{
		List<T> current = new List<T>(gameObject.GetComponentsInChildren<T>(true));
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
		State.Get<AssetBundleManager>().RequestBundle(this, name, () => BundleLoaded(name), () => OnBundleError(name));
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

	/// <summary>The application is quitting.</summary>
	public virtual void OnApplicationQuit()
	{
		Shutdown();
	}
}
