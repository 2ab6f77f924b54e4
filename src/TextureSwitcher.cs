/*
 * Replaces one texture property on the materials of every MaterialSwitcher on this object. A
 * material changes only if its current texture in that property is OriginalTexture. The new
 * texture then becomes OriginalTexture, so the next switch finds it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using App.Core;

[RequireComponent(typeof (MaterialSwitcher))]
[ObfuscatorSkipMonoBehaviour]
public class TextureSwitcher : MonoBehaviour
{
    public Texture OriginalTexture;
    public string PropertyName = "_MainTex";
    public List<Texture> Textures;

    protected MaterialSwitcher[] MaterialSwitchers;

    public void SwitchTexture( int i )
    {
        // The components are looked up on the first call and cached, so components added later are
        // not seen.
        if (MaterialSwitchers == null)
        {
            MaterialSwitchers = gameObject.GetComponents<MaterialSwitcher>();
        }

        if ( i < 0 || i >= Textures.Count )
        {
            Global.Fail( "TextureSwitcher: invalid idx");
            return;
        }

        Texture tex = Textures[i];
        // Selecting the texture already applied changes nothing.
        if ( OriginalTexture == tex )
            return;

        foreach ( MaterialSwitcher switcher in MaterialSwitchers )
        {
            foreach ( Material mat in switcher.Materials )
            {
                // Materials that hold some other texture in this property are left unchanged.
                if ( mat != null && mat.HasProperty( PropertyName ) && mat.GetTexture( PropertyName ) == OriginalTexture)
                {
                    mat.SetTexture( PropertyName, tex );
                }
            }
        }
        OriginalTexture = tex;
    }
}
