using UnityEngine;

/// <summary>
/// The dress customizer of the skier's model: sets the dress's colours on the materials of its material switcher.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class SkierDressCustomizer : DressCustomizer
{
    /// <summary>
    /// Sets a color parameter on the materials.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">Value.</param>
    protected override void SetShaderColor(string name, Color value)
    {
        // With no material switcher this does nothing; otherwise every material in its list gets
        // the colour.
        if (materialSwitcher != null)
        {
            foreach (Material material in materialSwitcher.Materials)
            {
                material.SetColor(name, value);
            }
        }
    }
}
