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
	}

	/// <summary>The state became active: it shows what it shows.</summary>
	public virtual void OnShow()
	{
	}

	/// <summary>The state became inactive: it drops what it held while shown.</summary>
	public virtual void OnHide()
	{
	}

	public override void OnActivateStateNode()
	{
		base.OnActivateStateNode();
		OnShow();
	}

	public override void Deactivate()
	{
		bool wasActive = IsActive();
		base.Deactivate();
		if (wasActive)
		{
			OnHide();
		}
	}

	/// <summary>Ends the state: it leaves its parent.</summary>
	public void Close()
	{
		Finish();
	}

	/// <summary>The application is quitting.</summary>
	public virtual void OnApplicationQuit()
	{
	}
}
