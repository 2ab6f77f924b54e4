using UnityEngine;

/// <summary>Base of the game's scene behaviours; AssetBundleManager counts the assets that each one holds. One that
/// awakes, or is disabled as it is destroyed, is handed to the states that collect its type (State.CollectChildren).</summary>
public class MagicBehaviour : MonoBehaviour
{
	public virtual void Awake()
	{
		State.Collect(this);
	}

	public virtual void OnEnable()
	{
	}

	public virtual void OnDisable()
	{
		State.Collect(this);
	}
}
