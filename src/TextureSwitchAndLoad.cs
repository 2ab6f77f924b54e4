/*
 * Selects one texture by id from parallel lists. The texture is loaded from an asset bundle on
 * first use and cached back into the list, so later selections reuse it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using App.Core;

public class TextureSwitchAndLoad : MagicBehaviour
{
    public Texture2D Texture;
    public List<string> TextureAssetPath = new List<string>();
    public List<string> TextureId = new List<string>();
    public List<Texture2D> TexturePath = new List<Texture2D>();

    public bool SelectTextureById( string id )
    {
        // Ids and textures are matched by index, and TextureAssetPath is read at the same index.
        // If the id and texture list lengths differ, every selection is rejected.
        if (TextureId.Count != TexturePath.Count)
        {
            Global.LogError("TextureSwitchAndLoad: TextureId.Count != TexturePath.Count", null);
            return false;
        }
        for(int i=0; i<TextureId.Count; i++)
        {
            // With duplicate ids, the first match is used.
            if(TextureId[i] == id)
            {
                return DoSwitch(i);
            }
        }
        Global.LogError("TextureSwitchAndLoad: TextureId: " + id + " not found.", null);
        return false;
    }

    private bool DoSwitch( int i  )
    {
        if( TexturePath[i] == null )
        {
            // The loaded texture is stored back in the list so it is loaded only once.
            TexturePath[i] = AssetBundleManager.LoadAssetForOwner(this, TextureAssetPath[i] ) as Texture2D;
        }
        Texture = TexturePath[i];
        return true;
    }
}
