using UnityEngine;

/// <summary>Base of the game's scene behaviours; AssetBundleManager counts the assets that each one holds.</summary>
public class MagicBehaviour : MonoBehaviour
{
	public virtual void Awake()
	{
	}

	public virtual void OnEnable()
	{
	}

	public virtual void OnDisable()
	{
	}
}
