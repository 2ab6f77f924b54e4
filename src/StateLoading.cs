using System.Collections.Generic;
using App.Core;

/// <summary>The loading state: requests the package's asset bundles that are not loaded yet through the
/// AssetBundleManager and waits for them; IsLoaded() once all are in, LoadingFailed if one could not be loaded.</summary>
public class StateLoading : State
{
	/// <summary>Set by a mode that goes on as soon as the bundles are in.</summary>
	public bool NoDelay;

	/// <summary>Once the bundles are in, the loading leaves its parent, which hears of it in OnChildChanged (a mode
	/// that closes the loading screen itself clears it).</summary>
	public bool RemoveParent = true;

	/// <summary>The layout's cancel option (a loading screen with a layout binds it).</summary>
	public Magic.Gui.Unity.Controls.Canvas CanvasCancelLoading;

	private readonly List<string> pending = new List<string>();
	private bool loadingFailed;
	private bool loaded;

	public bool LoadingFailed
	{
		get { return loadingFailed; }
	}

	public bool IsLoaded()
	{
		return loaded;
	}

	/// <summary>While active and bundles are still coming in, a blocking operation (ModePlay's return to the menu) waits.</summary>
	public override bool wouldBlockingOperationWait()
	{
		return IsActive() && !loaded;
	}

	public override void Enter()
	{
		base.Enter();
		loaded = false;
		loadingFailed = false;
		pending.Clear();
		OnEnterLoading();
		XmlAppPackage package = State.Get<ApplicationArguments>().Package;
		if (package != null && package.Bundles != null)
		{
			foreach (XmlAppBundleImport import in package.Bundles)
			{
				pending.Add(import.Id);
			}
		}
		OnLoadingStarted();
		foreach (string id in pending.ToArray())
		{
			string bundle = id;
			Global.LogCategoryInfo(LogCat.STATE, "StateLoading: requesting bundle " + bundle, null);
			State.Get<AssetBundleManager>().RequestBundle(this, bundle, () => OnBundleDone(bundle, true), () => OnBundleDone(bundle, false));
		}
	}

	protected virtual void OnEnterLoading()
	{
		Global.LogCategoryInfo(LogCat.STATE, "StateLoading: entered", null);
	}

	protected virtual void OnLoadingStarted()
	{
		Global.LogCategoryInfo(LogCat.STATE, "StateLoading: loading " + pending.Count + " bundles", null);
	}

	/// <summary>The loading screen's images follow whether the cancel option shows (loading screens with a layout).</summary>
	protected virtual void RefreshDisciplineImage()
	{
	}

	private void OnBundleDone(string id, bool ok)
	{
		pending.Remove(id);
		if (!ok)
		{
			loadingFailed = true;
			Global.LogCategoryError(LogCat.STATE, "StateLoading: bundle " + id + " could not be loaded", null);
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (!loaded && pending.Count == 0)
		{
			loaded = true;
			if (RootControl != null)
			{
				RefreshDisciplineImage();
			}
			Global.LogCategoryInfo(LogCat.STATE, "StateLoading: loading " + (loadingFailed ? "failed" : "finished"), null);
			if (RemoveParent && Parent != null)
			{
				Finish();
			}
		}
	}

	/// <summary>The menu screen that started the loading (the track selection): where the player comes back to.</summary>
	public State FallbackState;

	/// <summary>Whether the player may cancel the loading (the duel menus turn it off).</summary>
	public bool CanCancelDownload = true;

	/// <summary>True while the loading is still running (the same as wouldBlockingOperationWait).</summary>
	public bool IsBusy()
	{
		return wouldBlockingOperationWait();
	}
}
