using System;
using System.Collections.Generic;
using App.Core;
using UnityEngine;

/// <summary>A node of the application's control tree. RootNode holds the root; every node lives as a component on
/// its own GameObject under its parent's. Active nodes get UpdateOrdered each frame (parents before children) and
/// the messages that are broadcast down the tree.</summary>
public class ControlNode : MagicBehaviour
{
	private static ControlNode root;

	private readonly List<ControlNode> children = new List<ControlNode>();
	private ControlNode parent;
	private bool active;
	private bool initialized;
	private bool lateEnablePending;

	/// <summary>The root of the control tree (made by RootNode on Awake, or here on first use).</summary>
	public static ControlNode GetRoot()
	{
		if (root == null)
		{
			GameObject rootObject = new GameObject("ControlRoot");
			SetRoot(rootObject.AddComponent<ControlNode>());
		}
		return root;
	}

	public static ControlNode Root() { return GetRoot(); }

	// The application classes' calls: the same moves under the names they use.
	public void AttachNode(ControlNode child) { AddChild(child); }

	public void DetachNode(ControlNode child) { RemoveChild(child); }

	/// <summary>Runs the node as a child of this one.</summary>
	public void Activate(ControlNode child) { AddChild(child); }

	/// <summary>Takes the child out of this node: it stops running.</summary>
	public void Deactivate(ControlNode child) { RemoveChild(child); }

	internal static void SetRoot(ControlNode node)
	{
		root = node;
		// A newly set root is activated unless it already is.
		if (node != null && !node.active)
		{
			node.Activate();
		}
	}

	internal static void ForgetRoot()
	{
		root = null;
	}

	/// <summary>Sends the message to every node of the tree, level by level, until a node consumes it;
	/// with includeInactive false only active nodes get it. True when a node consumed it.</summary>
	public static bool Broadcast(object message, bool includeInactive)
	{
		if (root == null)
		{
			return false;
		}
		bool consumed = false;
		root.Deliver(message, includeInactive, ref consumed);
		return consumed;
	}

	public static void Create(object message, bool includeInactive) { Broadcast(message, includeInactive); }

	public static void DispatchMessage(object message, bool includeInactive) { Broadcast(message, includeInactive); }

	public static void LoadGUI(object message, bool includeInactive) { Broadcast(message, includeInactive); }

	/// <summary>Level by level: every node of a level hears the message before the nodes below it (the ad managers
	/// beside the application hear a profile change before the application's children, and they take the empty
	/// profile list's first read, which answers null and brings back the default profile).</summary>
	private void Deliver(object message, bool includeInactive, ref bool consumed)
	{
		var level = new Queue<ControlNode>();
		level.Enqueue(this);
		// Breadth-first, stopping at the first node that sets consumed. Nodes still queued do not
		// hear the message.
		while (level.Count > 0 && !consumed)
		{
			ControlNode node = level.Dequeue();
			if (!includeInactive && !node.active)
			{
				// An inactive node's children are never queued, so its whole subtree is skipped.
				continue;
			}
			node.HandleMessage(message, ref consumed);
			// A copy, so a handler may add or remove children. Children present after the handler
			// runs are queued.
			foreach (ControlNode child in node.children.ToArray())
			{
				level.Enqueue(child);
			}
		}
	}

	/// <summary>The children as they are now (a copy: a caller may remove children while it goes over them).</summary>
	public List<ControlNode> ChildList
	{
		get { return new List<ControlNode>(children); }
	}

	public ControlNode Parent
	{
		get { return parent; }
	}

	public void AddChild(ControlNode child)
	{
		// Null, this node itself, or a child already present is ignored.
		if (child == null || child == this || children.Contains(child))
		{
			return;
		}
		if (child.parent != null)
		{
			// Moving a node away from its old parent deactivates it. It is reactivated only if the
			// new parent is active.
			child.parent.RemoveChild(child);
		}
		children.Add(child);
		child.parent = this;
		// Keeps the GameObject hierarchy in step with the tree.
		child.transform.parent = transform;
		Global.LogCategoryInfo(LogCat.STATE, GetType().Name + ": added " + child.GetType().Name, null);
		if (active)
		{
			child.Activate();
		}
	}

	/// <summary>Takes every node below this one out of the tree, each from its own parent (deactivated, its GameObject
	/// no longer under its parent's), so that each can be destroyed on its own (ScriptRestart destroys every node but the
	/// root). Unless selected: a node selected in the editor's hierarchy would keep its place; a player has no selection.</summary>
	public void DeparentUnlessSelected()
	{
		// Depth-first: each subtree is emptied from the bottom up before its top node leaves this
		// one.
		foreach (ControlNode child in children.ToArray())
		{
			child.DeparentUnlessSelected();
			RemoveChild(child);
		}
	}

	public void RemoveChild(ControlNode child)
	{
		if (child == null || !children.Remove(child))
		{
			return;
		}
		// Deactivated while still linked, so its children go down while parent is set.
		child.Deactivate();
		child.parent = null;
		child.transform.parent = null;
	}

	/// <summary>Activates the node: Initialize on its first activation, then OnActivateStateNode; its children
	/// are activated with it and OnLateEnable follows on the next update.</summary>
	public void Activate()
	{
		if (active)
		{
			return;
		}
		// Set before Initialize and OnActivateStateNode run, so a nested Activate call returns at
		// once.
		active = true;
		InitializeNow();
		OnActivateStateNode();
		if (!active)
		{
			return;  // it finished as it was entered (a check that goes on at once): its children stay inactive
		}
		lateEnablePending = true;
		foreach (ControlNode child in children.ToArray())
		{
			child.Activate();
		}
	}

	public virtual void Deactivate()
	{
		if (!active)
		{
			return;
		}
		// Children go inactive before this node does. An override that skips base leaves them
		// active.
		foreach (ControlNode child in children.ToArray())
		{
			child.Deactivate();
		}
		active = false;
		// A later activation gets a fresh OnLateEnable.
		lateEnablePending = false;
	}

	/// <summary>Whether an operation that blocks the display would have to wait for this node now (a loading still running).</summary>
	public virtual bool wouldBlockingOperationWait()
	{
		return false;
	}

	public bool IsActive()
	{
		return active;
	}

	public bool IsEnabled() { return IsActive(); }

	/// <summary>True while the node and every node above it are active.</summary>
	public bool GetEnabledWithParent()
	{
		return active && (parent == null || parent.GetEnabledWithParent());
	}

	/// <summary>True once OnLateEnable has run after the node's last activation.</summary>
	public bool IsLateEnabled
	{
		get { return active && !lateEnablePending; }
	}

	/// <summary>True once the node has been initialized.</summary>
	public bool IsReady()
	{
		return initialized;
	}

	/// <summary>The node runs Initialize again on its next activation (a state made anew in place).</summary>
	internal void InitializeAgain()
	{
		initialized = false;
	}

	/// <summary>Runs Initialize now unless it ran: a node handed work before its first activation keeps it.</summary>
	public void InitializeNow()
	{
		if (!initialized)
		{
			initialized = true;
			Initialize();
		}
	}

	/// <summary>Ends the node: it leaves its parent, which hears of it in OnChildFinished.</summary>
	public void Finish()
	{
		ControlNode oldParent = parent;
		// Deactivated first, so RemoveChild's own Deactivate is a no-op. OnChildFinished then sees
		// the child already out of the list. A node without a parent is only deactivated.
		Deactivate();
		if (oldParent != null)
		{
			oldParent.RemoveChild(this);
			oldParent.OnChildFinished(this);
		}
	}

	/// <summary>Adds the state as a child and runs it; once this node has heard it finish it is made anew (as a state
	/// opened by OpenState), so that the work that the next Get hands it reaches the instance that is opened.</summary>
	public void RunChildState(State child) { child.opened = true; AddChild(child); }

	/// <summary>The same under the name that the mobile screens call: adds the state as a child and runs it.</summary>
	public void RequireState(State child) { AddChild(child); }

	/// <summary>Runs one frame of this node and its active children (RootNode calls it on the root).</summary>
	internal void UpdateTree()
	{
		if (!active)
		{
			return;
		}
		State state = this as State;
		if (state != null)
		{
			state.Timer.Update();
		}
		// OnLateEnable runs on the first update after activation, before that frame's
		// UpdateOrdered.
		if (lateEnablePending)
		{
			lateEnablePending = false;
			OnLateEnable();
		}
		UpdateOrdered();
		// Children added during this frame are not in the snapshot and first run next frame.
		foreach (ControlNode child in children.ToArray())
		{
			// Skips children that an earlier update this frame moved to another parent or removed.
			if (child.parent == this)
			{
				child.UpdateTree();
			}
		}
	}

	/// <summary>Runs a GUI event through this node and its active children, parents first (RootNode's OnGUI calls it on the root).</summary>
	internal void GuiTree()
	{
		if (!active)
		{
			return;
		}
		OnGui();
		foreach (ControlNode child in children.ToArray())
		{
			if (child.parent == this)
			{
				child.GuiTree();
			}
		}
	}

	/// <summary>Draws the node's GUI and answers the current GUI event.</summary>
	public virtual void OnGui()
	{
	}

	public virtual void Awake()
	{
	}

	public virtual void Initialize()
	{
	}

	public virtual void UpdateOrdered()
	{
	}

	public virtual void OnActivateStateNode()
	{
	}

	protected virtual void OnLateEnable()
	{
	}

	public virtual void OnChildFinished(ControlNode child)
	{
	}

	public virtual void HandleMessage(object message, ref bool consumed)
	{
	}

	/// <summary>Drops what the node holds of the loaded bundles (on a restart of the loading).</summary>
	public virtual void ResetBundles()
	{
	}

	/// <summary>Puts the node's own fields back to their starting values (on a restart of the loading).</summary>
	public virtual void ResetState()
	{
	}

	/// <summary>The root of the node's GUI layout: a state's RootControl; other nodes have none.</summary>
	public Magic.Gui.Unity.Controls.GuiLayout RootControl
	{
		get
		{
			State state = this as State;
			return (state != null) ? state.RootControl : null;
		}
	}

	/// <summary>The same as Broadcast, under the name that the shop's purchase state calls.</summary>
	public static void Destroy(object message, bool includeInactive) { Broadcast(message, includeInactive); }
}
