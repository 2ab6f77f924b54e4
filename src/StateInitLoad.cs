using System.Collections.Generic;
using App.Configuration;
using App.Core;

/// <summary>The second start-up state: requests the optional asset bundles through the AssetBundleManager (the config
/// bundle is in since StateInitApplication) and finishes when every requested bundle is in.</summary>
public class StateInitLoad : State
{
	/// <summary>The asset bundle that holds the app config sections.</summary>
	public const string ConfigBundle = "AppConfig";

	/// <summary>Bundles that are requested but may fail (StateInitApplication.AddOptionalAsset).</summary>
	public readonly List<string> OptionalAssets = new List<string>();

	private readonly List<string> pending = new List<string>();

	public override void Enter()
	{
		base.Enter();
		// Iterates over a copy so that RemoveOptionalAsset, called from a callback, does not
		// change the list being enumerated.
		List<string> bundles = new List<string>(OptionalAssets);
		foreach (string id in bundles)
		{
			// A fresh local per iteration so each callback reports its own bundle.
			string bundle = id;
			// Added before the request so that a load reported during RequestBundle is still
			// removed from pending.
			pending.Add(bundle);
			Global.LogCategoryInfo(LogCat.STATE, "StateInitLoad: requesting bundle " + bundle, null);
			State.Get<AssetBundleManager>().RequestBundle(this, bundle, () => OnBundleLoaded(bundle), () => OnBundleError(bundle));
		}
	}

	/// <summary>A requested bundle could not be loaded: the application cannot go on.</summary>
	protected virtual void OnBundleError(string id)
	{
		MagicApplication.F("StateInitLoad: could not load bundle " + id);
	}

	/// <summary>Goes on without the optional bundle.</summary>
	protected void RemoveOptionalAsset(string id)
	{
		OptionalAssets.Remove(id);
		// Dropping the id from pending lets the state finish without that bundle.
		pending.Remove(id);
	}

	private void OnBundleLoaded(string id)
	{
		pending.Remove(id);
		Global.LogCategoryInfo(LogCat.STATE, "StateInitLoad: bundle " + id + " loaded", null);
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// With no optional bundles this finishes on the first update after the config is read.
		if (pending.Count == 0 && AppConfig2.IsLoaded())
		{
			Finish();
		}
	}
}
