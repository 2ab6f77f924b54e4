using System.Collections.Generic;
using App.Configuration;
using App.Core;
using UnityEngine;

/// <summary>Swaps the edition's materials and textures in the scene: the app config's replacement group of the
/// edition (AppSectionReplacements) names, by id, the material or texture that takes the place of another; each
/// renderer that comes into the scene gets the new ones, loaded through the AssetBundleManager.</summary>
public class AssetReplacementManager : State
{
	private string edition;
	private XmlAppReplacementGroup group;
	/// <summary>
	/// Renderers already swapped for the current edition. UpdateOrdered scans every renderer each
	/// frame, and only renderers not yet in this set are swapped. Clearing the set on an edition
	/// change does not undo earlier swaps.
	/// </summary>
	private readonly HashSet<Renderer> replaced = new HashSet<Renderer>();

	/// <summary>The edition whose replacements apply (MagicGame sets the running edition).</summary>
	public string Edition
	{
		get { return edition; }
		set
		{
			edition = value;
			group = null;
			replaced.Clear();
			if (AppConfig2.HasSection<XmlAppSectionReplacements>())
			{
				XmlAppReplacementGroup[] groups = AppConfig2.GetSection<XmlAppSectionReplacements>().Groups;
				if (groups != null)
				{
					// The first group whose Edition equals the value wins. No match leaves group
					// null, and UpdateOrdered then does nothing.
					group = System.Array.Find(groups, g => g.Edition == value);
				}
			}
			Global.LogCategoryInfo(LogCat.STATE, "AssetReplacementManager: edition " + value + (group != null ? " has replacements" : " has no replacements"), null);
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (group == null)
		{
			return;
		}
		// This finds renderers that came into the scene since the last frame. Unity's
		// FindObjectsOfType skips inactive objects, so they are swapped once they become active.
		foreach (Renderer renderer in (Renderer[])Object.FindObjectsOfType(typeof(Renderer)))
		{
			if (replaced.Add(renderer))
			{
				Replace(renderer);
			}
		}
	}

	private void Replace(Renderer renderer)
	{
		// sharedMaterials hands back a copy of the array, so slot changes take effect only through
		// the assignment at the end.
		Material[] materials = renderer.sharedMaterials;
		for (int i = 0; i < materials.Length; i++)
		{
			if (materials[i] == null)
			{
				continue;
			}
			XmlAppReplacementMaterial material = group.Materials == null ? null : System.Array.Find(group.Materials, m => m.Id == materials[i].name);
			Material newMaterial = material == null ? null : AssetBundleManager.LoadAssetForOwner(this, material.NewId) as Material;
			if (newMaterial != null)
			{
				materials[i] = newMaterial;
			}
			// The texture lookup reads the material now in the slot, so a replaced material's main
			// texture can itself be replaced. Setting mainTexture on a shared material changes it
			// for every renderer that uses it.
			Texture texture = materials[i].mainTexture;
			XmlAppReplacementTexture textureReplacement = texture == null || group.Textures == null ? null : System.Array.Find(group.Textures, t => t.Id == texture.name);
			Texture newTexture = textureReplacement == null ? null : AssetBundleManager.LoadAssetForOwner(this, textureReplacement.NewId) as Texture;
			if (newTexture != null)
			{
				materials[i].mainTexture = newTexture;
			}
		}
		renderer.sharedMaterials = materials;
	}
}
