/*
 * Feeds a character's clothing materials, all reached through one MaterialSwitcher, with two tint
 * colors, a colorblend texture picked by index and a shirt texture chosen per dress id. Awake must
 * run first: it picks the switcher whose slot 3 holds a material and reads the default shirt id
 * and the dress-to-texture table from the game edition. Setting Color0, Color1 or
 * ColorblendTexture pushes the value to the shaders at once. MergeTextures later bakes the tinted
 * base, detail and shirt layers of slot 3 into one texture and puts it into every material's
 * _MainTex.
 */
using UnityEngine;
using System.Collections.Generic;
using App.Core;
using System.Linq;

/// <summary>
/// Handles textures for shirts and pants.
/// </summary>
[RequireComponent(typeof(MaterialSwitcher))]
[ObfuscatorSkipMonoBehaviour]
public abstract class DressCustomizer : MonoBehaviour
{
    /// <summary>
    /// The list of possible texture colors.
    /// </summary>
    public List<Texture2D> ColorblendTextures;

    /// <summary>
    /// Color0.
    /// </summary>
    protected Color color0Value;

    /// <summary>
    /// Color1.
    /// </summary>
    protected Color color1Value;

    /// <summary>
    /// The colorblend texture.
    /// </summary>
    protected int colorblendIndex;

    /// <summary>
    /// The default shirt texture.
    /// </summary>
    protected Texture2D shirtTexture;

    /// <summary>
    /// The id of the default shirt texture.
    /// </summary>
    protected string defaultShirtTextureId;

    /// <summary>
    /// The material switcher.
    /// </summary>
    protected MaterialSwitcher materialSwitcher;

    /// <summary>
    /// Sets a color parameter on the materials.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    protected abstract void SetShaderColor(string name, Color value);

    /// <summary>
    /// All shirt textures with their dress IDs
    /// </summary>
    protected Dictionary<int, string> dressTextureIds = new Dictionary<int, string>();

    /// <summary>
    /// Gets or sets Color0.
    /// </summary>
    public Color Color0
    {
        get
        {
            return color0Value;
        }

        set
        {
            color0Value = value;
            // The concrete subclass decides which materials receive the color; this base class
            // only names the shader property.
            SetShaderColor("_Color", Color0);
        }
    }

    /// <summary>
    /// Gets or sets Color1.
    /// </summary>
    public Color Color1
    {
        get
        {
            return color1Value;
        }

        set
        {
            color1Value = value;
            SetShaderColor("_SecColor", Color1);
        }
    }

    /// <summary>
    /// Gets or sets ColorblendTexture.
    /// </summary>
    public int ColorblendTexture
    {
        get
        {
            return colorblendIndex;
        }

        set
        {
            colorblendIndex = value;

            // An out-of-range index is still stored and only logged, and the shirt texture below
            // is still updated.
            if (ColorblendTexture >= 0 && ColorblendTexture < ColorblendTextures.Count)
            {
                SetTexture2("_MainTex", ColorblendTextures[ColorblendTexture]);
            }
            else
            {
                Global.LogError("There is no ColorblendTexture with index " + ColorblendTexture, gameObject);
            }

            // With no default shirt id, which Awake leaves empty when the edition gives none, only
            // the colorblend texture changes.
            if (string.IsNullOrEmpty(defaultShirtTextureId))
            {
                return;
            }

            if (shirtTexture == null)
            {
                // The default shirt texture is loaded once and cached; if loading fails, the next
                // assignment tries again.
                shirtTexture = AssetBundleManager.LoadAssetForOwner(null, defaultShirtTextureId) as Texture2D;
                if (shirtTexture == null)
                {
                    return;
                }
            }

            if (shirtTexture != null)
            {
                Texture2D texture = shirtTexture;

                var textureId = shirtTexture.name;

                // use the shirt texture assigned to the selected dress id, if there is one
                if (dressTextureIds.ContainsKey(colorblendIndex))
                {
                    textureId = dressTextureIds[colorblendIndex];
                    texture = AssetBundleManager.LoadAssetForOwner(null, textureId) as Texture2D;
                }

                if (texture != null)
                {
                    SetTexture2("_ShirtTex", texture);
                }
                else
                {
                    Global.LogError("Texture not found: " + textureId, null);
                }
            }
        }

    }

    public void ApplyTextureToMaterials(Texture2D tx)
    {
        // Unlike SetTexture2, this sets _MainTex on every material without checking that the
        // property exists or that a switcher was found.
        for(int i=0;i<materialSwitcher.Materials.Length;i++)
        {
            materialSwitcher.Materials[i].SetTexture("_MainTex",tx);
        }

    }

    /// <summary>
    /// The Awake.
    /// </summary>
    public void Awake()
    {
        MaterialSwitcher[] materialswitchers = gameObject.GetComponents<MaterialSwitcher>();
        var materialswitchersArr = new List<MaterialSwitcher>();
        if (materialswitchers != null)
        {
            // Only switchers whose material slot 3 exists and is non-null qualify, which is what
            // lets MergeTextures read Materials[3] later without a length check.
            materialswitchersArr.AddRange(materialswitchers.Where(m => HasCustomizerMaterial(m))); // Take all materialsswitchers, which have the required customizer material.
        }

        if (materialswitchersArr.Count > 1)
        {
            // With two or more candidates, none is chosen, so materialSwitcher stays null and
            // SetTexture2 and MergeTextures do nothing.
            Global.LogError("There is more than one MaterialSwitcher with a Customizer Material on this object!", gameObject);
        }
        else if (materialswitchersArr.Count == 1)
        {
            materialSwitcher = materialswitchersArr[0];
        }

        var edition = (XmlGameEdition)State.Value<GameArgumentsBase>().Edition;
        if (edition != null && edition.FreeAvatarItems != null)
        {
            defaultShirtTextureId = edition.FreeAvatarItems.DefaultShirtTextureId;
            // Returning here leaves dressTextureIds empty, so per-dress shirts only load when a
            // default shirt id is set.
            if (string.IsNullOrEmpty(defaultShirtTextureId)) return;
            foreach (var shirt in edition.FreeAvatarItems.Shirts)
            {
                // Add throws if two shirts share a DressId.
                dressTextureIds.Add(shirt.DressId, shirt.TextureId);
            }
        }
    }

    /// <summary>
    /// Create one texture out of all materials.
    /// </summary>
    /// <returns>The texture.</returns>
    public Texture2D MergeTextures()
    {
        if (materialSwitcher == null)
        {
            return null;
        }

        Material material = materialSwitcher.Materials[3];

        Texture2D _mainTex = material.GetTexture("_MainTex") as Texture2D; 
        Texture2D _colorDetailTex = material.GetTexture("_ColorDetailTex") as Texture2D;
        Texture2D _shirtTex = material.GetTexture("_ShirtTex") as Texture2D;
        if (_mainTex == null || _colorDetailTex == null || _shirtTex == null)
        {
            Global.LogError("Cannot Merge() textures, at least one is missing", this.gameObject);
            return null;
        }

        int width = _mainTex.width;
        int height = _mainTex.height;
        // A size mismatch is only asserted; the loop below still walks mainColors.Length entries
        // of every array.
        bool texturesHaveSameSize = width == _colorDetailTex.width && width == _shirtTex.width && height == _colorDetailTex.height && height == _shirtTex.height;
        Global.AssertWithMessage(texturesHaveSameSize, GetType().Name + ": Textures do not have the same size.");

        Color[] mainColors = _mainTex.GetPixels();
        Color[] colorDetailColors = _colorDetailTex.GetPixels();
        Color[] shirtColors = _shirtTex.GetPixels();
        Color[] resultColors = new Color[mainColors.Length];

        for (int i = 0; i < mainColors.Length; i++)
        {
            // Each main-texture channel weights Color0 against Color1, so main r 0.25 with
            // Color0.r 1 and Color1.r 0 gives 0.25.
            resultColors[i].r = mainColors[i].r * Color0.r + (1 - mainColors[i].r) * Color1.r;
            resultColors[i].g = mainColors[i].g * Color0.g + (1 - mainColors[i].g) * Color1.g;
            resultColors[i].b = mainColors[i].b * Color0.b + (1 - mainColors[i].b) * Color1.b;
            // The detail layer is laid over by its own alpha: with detail r 1 and alpha 0.5, the
            // earlier 0.25 becomes 0.5 + 0.125 = 0.625.
            resultColors[i].r = colorDetailColors[i].r * colorDetailColors[i].a + resultColors[i].r * (1 - colorDetailColors[i].a);
            resultColors[i].g = colorDetailColors[i].g * colorDetailColors[i].a + resultColors[i].g * (1 - colorDetailColors[i].a);
            resultColors[i].b = colorDetailColors[i].b * colorDetailColors[i].a + resultColors[i].b * (1 - colorDetailColors[i].a);
            // The shirt layer is laid over last the same way, so an opaque shirt pixel hides both
            // layers beneath it.
            resultColors[i].r = shirtColors[i].r * shirtColors[i].a + resultColors[i].r * (1 - shirtColors[i].a);
            resultColors[i].g = shirtColors[i].g * shirtColors[i].a + resultColors[i].g * (1 - shirtColors[i].a);
            resultColors[i].b = shirtColors[i].b * shirtColors[i].a + resultColors[i].b * (1 - shirtColors[i].a);
            // Alpha comes only from the main texture; the overlays never change it.
            resultColors[i].a = mainColors[i].a;
        }

        Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, true);
        tex.SetPixels(resultColors);
        // Builds mipmaps and, by Unity's rules for the second argument, drops the CPU copy, so
        // this texture's pixels can't be read back afterwards.
        tex.Apply(true, true);

        ApplyTextureToMaterials(tex);

        return tex;
    }

    /// <summary>
    /// Sets the material parameter.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    protected void SetTexture2(string name, Texture value)
    {
        if (materialSwitcher != null)
        {
            foreach (Material material in materialSwitcher.Materials)
            {
                // Materials without the property are skipped, so one name can be sent to a mixed
                // set of materials.
                if (material.HasProperty(name))
                {
                    material.SetTexture(name, value);
                }
            }
        }
    }

    /// <summary>
    /// Determine if the material switcher has a Customizer Material.
    /// </summary>
    /// <returns><c>true</c>, if customizer material was hased, <c>false</c> otherwise.</returns>
    /// <param name="materialSwitcher">Material switcher.</param>
    private static bool HasCustomizerMaterial(MaterialSwitcher materialSwitcher)
    {
        // Slot 3 is where MergeTextures reads its three layers from, so this check guards that
        // later access.
        return materialSwitcher.Materials != null && materialSwitcher.Materials.Length > 3 && materialSwitcher.Materials[3] != null;
    }
}
