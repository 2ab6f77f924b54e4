using UnityEngine;
using App.Core;
/// <summary>
/// A ghost alpha blender.
/// </summary>
[RequireComponent(typeof(MaterialSwitcher))]
[ObfuscatorSkipMonoBehaviour]
public class GhostAlphaBlender : MonoBehaviour
{
    /// <summary>
    /// The transform.
    /// </summary>
    public Transform MyTransform;
    /// <summary>
    /// The target transform.
    /// </summary>
    public Transform Target;

    /// <summary>
    /// My materals switchers
    /// </summary>
    private MaterialSwitcher[] _materialSwitchers;
    /// <summary>
    /// The max distance.
    /// </summary>
    public float MaxDistance = 10.0f;
    /// <summary>
    /// The min distance.
    /// </summary>
    public float MinDistance = 3.0f;

    private float _alpha;

    /// <summary>
    /// Gets the alpha.
    /// </summary>
    /// <value>The alpha.</value>
    public float Alpha
    {
        get 
        { 
            return _alpha;
        }
        private set 
        {
            _alpha = value;
        }
    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    public void Reset()
    {
        Alpha = 1.0f;
        SetMaterialSwitcherMaterial(MaterialSwitcher.EMaterial.OPAQUE);
    }

    /// <summary>
    /// Start first if multiple mats
    /// </summary>
    public void Start()
    {
        if (MyTransform == null)
        {
            MyTransform = transform;
        }
        _materialSwitchers = gameObject.GetComponents<MaterialSwitcher>();
    }
    /// <summary>
    /// Update this instance.
    /// Fades the material depending on the distance to the target.
    /// </summary>
    public void Update()
    {
        if (Target == null)
        {
            return;
        }
        if (_materialSwitchers.Length == 0)
        {
            return;
        }
        float distance = Vector3.Distance(MyTransform.position, Target.position);
        // At or inside MinDistance the object is fully transparent.
        Alpha = 0.0f;
        MaterialSwitcher.EMaterial newMaterial = MaterialSwitcher.EMaterial.TRANSPARENT;
        if (distance > MaxDistance)
        {
            Alpha = 1.0f;
            newMaterial = MaterialSwitcher.EMaterial.OPAQUE;
        }
        else if (distance > MinDistance)
        {
            // Linear fade. Example: Min 3, Max 10 and distance 6.5 give 0.5.
            Alpha = (distance - MinDistance) / (MaxDistance - MinDistance);
        }
        SetMaterialSwitcherMaterial(newMaterial);
    }

    /// <summary>
    /// Sets the material switcher material.
    /// </summary>
    /// <param name="newMaterial">New material.</param>
    private void SetMaterialSwitcherMaterial(MaterialSwitcher.EMaterial newMaterial)
    {
        foreach (var materialSwitcher in _materialSwitchers)
        {
            MaterialSwitcher.EMaterial material = newMaterial;
            // Low shader levels with more than two materials use the legacy transparent material,
            // even when opaque was requested.
            if (SystemInfo.graphicsShaderLevel < 20 && materialSwitcher.Materials.Length > 2)
            {
                material = MaterialSwitcher.EMaterial.TRANSPARENT_LEGACY;
            }
            // The flag is false only on the mobile platform at alpha 0.
            materialSwitcher.SetMaterial(material, Global.CurrentMagicPlatform() != MagicPlatform.MOBILE || Alpha != 0);
            // Enum value 0 gets no alpha. Other values index Materials directly, so the enum order
            // must match the material array.
            if (material != 0)
            {
                int index = (int)material;
                // The alpha goes into _Color, or into _DiffuseColor if only that exists, and the
                // RGB is kept.
                if (materialSwitcher.Materials[index].HasProperty("_Color"))
                {
                    Color tmp = materialSwitcher.Materials[index].color;
                    materialSwitcher.Materials[index].color = new Color(tmp.r, tmp.g, tmp.b, Alpha);
                }
                else if (materialSwitcher.Materials[index].HasProperty("_DiffuseColor"))
                {
                    Color tmp = materialSwitcher.Materials[index].GetColor("_DiffuseColor");
                    materialSwitcher.Materials[index].SetColor("_DiffuseColor", new Color(tmp.r, tmp.g, tmp.b, Alpha));
                }
            }
        }
    }
}
