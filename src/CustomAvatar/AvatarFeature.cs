/*
 * One customizable avatar feature: a list of variations, each with an optional economy id, a
 * descriptive colour and one texture per patch. EconomyId, TheOneDescriptiveColor and every
 * patch's Variations are indexed by variation and are grown together by SetPatchVariation and
 * EnsureVariationCount. The selected index and dirty flag tell AvatarCustomizer whether to redraw
 * and with which variation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CustomAvatar
{
    [System.Serializable]
    [ObfuscatorSkipFields]
    [ObfuscatorSkipTypeName]
    public class AvatarFeature
    {
        public FeatureId Id;

        public List<string> EconomyId;

        public List<Color> TheOneDescriptiveColor;
        public List<TexturePatch> Patches;

        // Editor things
        [HideInInspector]
        public bool Editor_FeatureClosed;

        /// <summary>
        /// Starts true so a new feature counts as changed on the first ApplyAppearance; only
        /// ApplySwitchers clears it.
        /// </summary>
        internal bool isDirty = true;
        private int _selection;
        public AvatarFeatureTextureSwitcher[] TextureSwitchers;

        /// <summary>
        ///     Create new Feature
        /// </summary>
        public AvatarFeature()
        {
            if (EconomyId == null)
            {
                EconomyId = new List<string>();
            }
            if (TheOneDescriptiveColor == null)
            {
                TheOneDescriptiveColor = new List<Color>();
            }
            if (Patches == null)
            {
                Patches = new List<TexturePatch>();
            }
        }

        public int GetSelectedIndex()
        {
            return _selection;
        }

        public void SetSelectedIndex(int id)
        {
            // Clamps to valid variations: with 4 variations, 7 becomes 3 and -2 becomes 0; with
            // none, the upper bound is -1 and any id ends as -1. Dirty is set only on a real
            // change.
            id = Mathf.Clamp(id, 0, GetVariationCount() - 1);
            if (_selection != id)
            {
                _selection = id;
                isDirty = true;
            }
        }

        public bool IsDirty()
        {
            return isDirty;
        }

        public void MarkDirty(bool dirty)
        {
            // Can only raise the flag; passing false keeps the current value.
            isDirty = isDirty || dirty;
        }

        public int GetVariationCount()
        {
            // The first texture switcher's texture count takes precedence; EconomyId's length is
            // used only when no switcher has textures.
            if (TextureSwitchers != null && TextureSwitchers.Length > 0 && TextureSwitchers[0].Textures != null)
            {
                return TextureSwitchers[0].Textures.Count;
            }
            return EconomyId.Count;
        }

        /// <summary>
        ///     Create new Patch
        /// </summary>
        public TexturePatch AddPatch()
        {
            TexturePatch patch = new TexturePatch();
            // Pads the new patch with null variations so it indexes like the existing patches.
            while (patch.Variations.Count < GetVariationCount())
            {
                patch.Variations.Add(null);
            }
            Patches.Add(patch);
            return patch;
        }

        public void RemovePatch(TexturePatch patch)
        {
            int idx = Patches.IndexOf(patch);
            if (_selection >= idx)
            {
                isDirty = true;
            }
            if (idx >= 0)
            {
                Patches.RemoveAt(idx);
            }
        }

        // Changes the texture the patch is set to in a particlar Option
        public void SetPatchVariation(TexturePatch patch, int indexInPatch, Texture2D texture)
        {
            // Grows each parallel list to at least indexInPatch + 1 entries, with new colours
            // white, so the index is valid everywhere even when patch is null.
            while (EconomyId.Count <= indexInPatch)
            {
                EconomyId.Add(null);
            }
            while (TheOneDescriptiveColor.Count <= indexInPatch)
            {
                TheOneDescriptiveColor.Add(Color.white);
            }
            foreach (TexturePatch p in Patches)
            {
                while (p.Variations.Count <= indexInPatch)
                {
                    p.Variations.Add(null);
                }
            }

            if (patch != null)
            {
                patch.Variations[indexInPatch] = texture;
            }
            isDirty = true;
        }

        // Removes an entire option in the popup
        public void RemoveVariation(int indexInPatch)
        {
            foreach (TexturePatch p in Patches)
            {
                // Removing the same index from every list keeps variations aligned; the index must
                // exist in all of them.
                p.Variations.RemoveAt(indexInPatch);
            }
            EconomyId.RemoveAt(indexInPatch);
            TheOneDescriptiveColor.RemoveAt(indexInPatch);
            isDirty = true;
        }

        /// <summary>
        /// When updateTextureSwitchers is true, TextureSwitchers must be assigned, and each
        /// switcher is shown the current selection. The dirty flag is cleared either way.
        /// </summary>
        internal void ApplySwitchers(bool updateTextureSwitchers)
        {
            if (updateTextureSwitchers)
            {
                foreach (AvatarFeatureTextureSwitcher ats in TextureSwitchers)
                {
                    ats.SwitchTexture(_selection);
                }
            }
            isDirty = false;
        }

        /// <summary>
        /// Only grows the lists, never shrinks them.
        /// </summary>
        public void EnsureVariationCount(int value)
        {
            while (EconomyId.Count < value)
            {
                EconomyId.Add(null);
            }
            while (TheOneDescriptiveColor.Count < value)
            {
                TheOneDescriptiveColor.Add(Color.white);
            }
            foreach (TexturePatch p in Patches)
            {
                while (p.Variations.Count < value)
                {
                    p.Variations.Add(null);
                }
            }
        }
    }
}
