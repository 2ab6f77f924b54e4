using System.Collections.Generic;
using App.Configuration;
using App.Core;

/// <summary>The first start-up state: reads the application's arguments (the package's game settings) and the config
/// bundle, then runs
/// its init child states (added with AddInitChildState) one after another and finishes when the last is done.</summary>
public class StateInitApplication : State
{
	private readonly Queue<State> initStates = new Queue<State>();
	private State current;

	public override void Enter()
	{
		base.Enter();
		ApplicationArguments arguments = State.Get<ApplicationArguments>();
		arguments.LoadSettings();
		if (arguments.GameSettings == null)
		{
			// Returning here skips the config bundle request. AppConfig2 then never loads, so
			// UpdateOrdered never starts the init child states.
			MagicApplication.F("StateInitApplication: no game settings for the package");
			return;
		}
		Global.LogCategoryInfo(LogCat.STATE, "StateInitApplication: package " + arguments.PackageTemplateId + ", editions " + string.Join(",", arguments.GameSettings.Editions ?? new string[0]), null);
		// the editions are config sections: the config bundle comes in before the init child states run
		ControlNode.GetRoot().AddChild(State.Get<UpdateManager>());
		ControlNode.GetRoot().AddChild(State.Get<AssetBundleManager>());
		// the loading starts from the manager's starting values (its ResetState sets the allowed parallel loads)
		State.Get<AssetBundleManager>().ResetState();
		Global.LogCategoryInfo(LogCat.STATE, "StateInitApplication: requesting bundle " + StateInitLoad.ConfigBundle, null);
		// OnConfigLoaded reads the config. UpdateOrdered waits for that before running any child.
		State.Get<AssetBundleManager>().RequestBundle(this, StateInitLoad.ConfigBundle, OnConfigLoaded, () => MagicApplication.F("StateInitApplication: could not load bundle " + StateInitLoad.ConfigBundle));
	}

	private void OnConfigLoaded()
	{
		AppConfig2.Load(true);
		Global.LogCategoryInfo(LogCat.STATE, "StateInitApplication: app config read", null);
	}

	/// <summary>Queues a state that runs as this state's child before the application goes on.</summary>
	protected void AddInitChildState<T>() where T : State
	{
		// The state instance is fetched at enqueue time. Enqueue order is run order.
		initStates.Enqueue(State.Get<T>());
	}

	/// <summary>Names an asset bundle that the init load requests but may go without.</summary>
	protected void AddOptionalAsset(string id)
	{
		State.Get<StateInitLoad>().OptionalAssets.Add(id);
	}

	public override void OnChildChanged(ControlNode child)
	{
		base.OnChildChanged(child);
		// Clearing current lets the next queued state start on the following update.
		if (child == current)
		{
			current = null;
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// Only one init child runs at a time, and only after the config is read.
		if (current != null || !AppConfig2.IsLoaded())
		{
			return;
		}
		if (initStates.Count > 0)
		{
			current = initStates.Dequeue();
			Global.LogCategoryInfo(LogCat.STATE, "StateInitApplication: running " + current.GetType().Name, null);
			AddChild(current);
			return;
		}
		Finish();
	}
}
