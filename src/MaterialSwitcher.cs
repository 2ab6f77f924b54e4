using UnityEngine;

/// <summary>
/// Holds the materials of this object's renderer that the switchers (TextureSwitcher, DressCustomizer,
/// AvatarCustomizer, FeatureMapModulator) change. When none are set, they are the renderer's own materials.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class MaterialSwitcher : MonoBehaviour
{
	/// <summary>
	/// The kinds of material, each the index of its material in Materials.
	/// </summary>
	public enum EMaterial
	{
		OPAQUE = 0,
		TRANSPARENT = 1,
		TRANSPARENT_LEGACY = 2,
		// the shadow blob's switchers: its own material, or the one of the first person view (needs four materials)
		NORMAL = 0,
		SHADOW = 3
	}

	/// <summary>
	/// The materials that this switcher changes.
	/// </summary>
	public Material[] Materials;

	private Material originalMaterial;

	/// <summary>
	/// The material that the renderer showed before any switch.
	/// </summary>
	public Material OriginalMaterial
	{
		get
		{
			if (originalMaterial == null && GetComponent<Renderer>() != null)
			{
				originalMaterial = GetComponent<Renderer>().sharedMaterial;
			}
			return originalMaterial;
		}
	}

	public void Awake()
	{
		if (originalMaterial == null && GetComponent<Renderer>() != null)
		{
			originalMaterial = GetComponent<Renderer>().sharedMaterial;
		}
		if ((Materials == null || Materials.Length == 0) && GetComponent<Renderer>() != null)
		{
			Materials = GetComponent<Renderer>().sharedMaterials;
		}
	}

	/// <summary>
	/// Shows the material of the kind on the renderer, or hides the renderer.
	/// </summary>
	public void SetMaterial(EMaterial material, bool visible)
	{
		Renderer target = GetComponent<Renderer>();
		if (target == null)
		{
			return;
		}
		if (Materials != null && (int)material < Materials.Length)
		{
			target.sharedMaterial = Materials[(int)material];
		}
		target.enabled = visible;
	}

	/// <summary>
	/// The material that the renderer shows now.
	/// </summary>
	public Material GetActiveMaterial()
	{
		Renderer target = GetComponent<Renderer>();
		if (target != null && target.sharedMaterial != null)
		{
			return target.sharedMaterial;
		}
		return Materials != null && Materials.Length > 0 ? Materials[0] : null;
	}
}
