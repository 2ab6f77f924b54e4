using UnityEngine;

/// <summary>Base of the game's scene behaviours; AssetBundleManager counts the assets that each one holds. One that
/// awakes, or is disabled as it is destroyed, is handed to the states that collect its type (State.CollectChildren).</summary>
public class MagicBehaviour : MonoBehaviour
{
	public virtual void Awake()
	{
		State.Collect(this);
	}

	/// <summary>
	/// Enabling collects nothing: only Awake and OnDisable call State.Collect, so re-enabling a
	/// behaviour does not hand it over again.
	/// </summary>
	public virtual void OnEnable()
	{
	}

	public virtual void OnDisable()
	{
		State.Collect(this);
	}

	/// <summary>Hands the assets that it holds back to AssetBundleManager: the next ReleaseUnusedAssets removes those
	/// that no living owner holds.</summary>
	public virtual void OnDestroy()
	{
		AssetBundleManager.ReleaseOwnerAssets(this);
	}
}
