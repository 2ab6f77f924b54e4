/*
 * Holds one patch: a target texture, a pixel offset, variant textures and a blend mode. It can
 * tell whether a given texture is the target or one of its variants.
 */
using System.Collections.Generic;

using UnityEngine;
using Results;

namespace CustomAvatar
{
    [System.Serializable, ObfuscatorSkipFields, ObfuscatorSkipTypeName]
    public class TexturePatch
    {
        public Texture2D AffectedTexture;
        public int Left;
        public int Top;
        public List<Texture2D> Variations;
        public TextureBlender.BlendMode BlendType;

        public TexturePatch()
        {
            if (Variations == null)
            {
                Variations = new List<Texture2D>();
            }
        }

        /// <summary>
        /// Checks the target first, then each variation in list order.
        /// </summary>
        internal bool AffectsTexture(Texture2D tex)
        {
            if (AffectedTexture == tex)
                return true;

            foreach (var v in Variations)
                if (v == tex)
                    return true;

            return false;
        }
    }
}
