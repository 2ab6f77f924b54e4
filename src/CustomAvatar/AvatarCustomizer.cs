/*
 * Keeps an avatar's textures in step with its selected features. Each key texture in
 * TexturePairKeys is copied once into a shared static cache, the copy sits at the same index in
 * TexturePairValues, and every child material that used the key is rebound to that copy.
 * ApplyAppearance copies an AvatarData's choices into the AvatarFeature list, then redraws each
 * copy from its key plus every feature patch for the current selection, using one TextureBlender
 * per slot. The key, value and blender lists are parallel and must keep the same length and order.
 * OnDestroy releases the cached copies this instance holds.
 */
using System.Collections.Generic;
using System.Linq;
using App.Core;
using Avatars;
using Results;
using UnityEngine;

namespace CustomAvatar
{
    /// <summary>
    ///     Core AvatarCustomizer class.
    /// </summary>
    [System.Serializable]
    [ObfuscatorSkipMonoBehaviour]
    public class AvatarCustomizer : MonoBehaviour
    {
        public const float BRIGHTNESS_MIN = 0.098f;
        public const float BRIGHTNESS_MAX = 0.745f;

        //Feature types
        public List<AvatarFeature> AvatarFeatures;

        /// <summary>
        /// Matched by index with PossibleTextureIds: a material whose shader has the name of entry
        /// i has its texture read from the property named by entry i, so PossibleTextureIds needs
        /// at least as many entries.
        /// </summary>
        public List<Shader> PossibleShaders;

        public List<string> PossibleTextureIds;

        /// <summary>
        /// Source textures. The entry at the same index in TexturePairValues is the texture drawn
        /// onto, and the entry in TextureBakeries is the blender that draws it.
        /// </summary>
        public List<Texture2D> TexturePairKeys;

        public List<Texture2D> TexturePairValues;
        public List<TextureBlender> TextureBakeries;
        /// <summary>
        /// One flag per key slot, set when the shared cache already held that slot's copy, so the
        /// next ApplyAppearance skips drawing patches into it; ApplyAppearance clears all flags at
        /// its end.
        /// </summary>
        private bool[] _bakerTextureHasHappened;
        private bool _initialized;
        /// <summary>
        /// Passed to AvatarFeature.ApplySwitchers. RefreshAvatar turns it off for one call so the
        /// texture switchers are left as they are.
        /// </summary>
        private bool _isSetupForGui = true;

        /// <summary>
        /// Static, so every customizer shares one cache of copied key textures, looked up by a
        /// path-based name.
        /// </summary>
        private static TextureCache _saCache = new TextureCache();
        /// <summary>
        /// Cache entries this instance registered as a user of, released again in OnDestroy.
        /// </summary>
        private List<CachedTexture> _serializedAssets = new List<CachedTexture>();

        /// <summary>
        /// Lists are created when absent so later code can index and iterate them without null
        /// checks.
        /// </summary>
        public AvatarCustomizer()
        {
            if (AvatarFeatures == null)
            {
                AvatarFeatures = new List<AvatarFeature>();
            }
            if (TexturePairKeys == null)
            {
                TexturePairKeys = new List<Texture2D>();
            }
            if (TexturePairValues == null)
            {
                TexturePairValues = new List<Texture2D>();
            }
            if (TextureBakeries == null)
            {
                TextureBakeries = new List<TextureBlender>();
            }
            if (PossibleShaders == null)
            {
                PossibleShaders = new List<Shader>();
            }
            if (PossibleTextureIds == null)
            {
                PossibleTextureIds = new List<string>();
            }
            AvatarFeature sn = FindFeature(FeatureId.StartingNumber);
            if (sn != null)
            {
                sn.isDirty = false;
            }
        }

        /// <summary>
        /// Runs at most once per instance, guarded by _initialized. It first scans child materials,
        /// including inactive ones, for a shader and texture property matching a PossibleShaders
        /// entry and a texture that is a key or value, and records the property and slot index,
        /// keeping only the first match per material. It then rebuilds TexturePairValues from
        /// cached copies of the keys and finally rebinds each recorded material to the copy in its
        /// slot.
        /// </summary>
        public void BakeTextures()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;

            _saCache.Track(this);

            List<Material> materials = new List<Material>();
            List<string> texIdsForMaterials = new List<string>();
            List<int> indicesInPairKeys = new List<int>();

            MaterialSwitcher[] materialSwitchers = gameObject.GetComponentsInChildren<MaterialSwitcher>(true);
            foreach (MaterialSwitcher matSwitcher in materialSwitchers)
            {
                foreach (Material mat in matSwitcher.Materials)
                {
                    for (int possibleIdx = 0; possibleIdx < PossibleShaders.Count; ++possibleIdx)
                    {
                        Shader possibleShader = PossibleShaders[possibleIdx];
                        string possibleTexId = PossibleTextureIds[possibleIdx];
                        if (mat != null && mat.shader.name == possibleShader.name)
                        {
                            Texture tex = mat.GetTexture(possibleTexId);
                            if (tex && tex is Texture2D)
                            {
                                Texture2D tex2 = (Texture2D)tex;
                                int idx = TexturePairKeys.IndexOf(tex2);
                                if (idx >= 0)
                                {
                                    if (materials.IndexOf(mat) < 0)
                                    {
                                        materials.Add(mat);
                                        texIdsForMaterials.Add(possibleTexId);
                                        indicesInPairKeys.Add(idx);
                                    }
                                }
                                else
                                {
                                    // Values share slot indices with keys, so an index found here
                                    // addresses the same slot as a key index would.
                                    idx = TexturePairValues.IndexOf(tex2);
                                    if (idx >= 0 && materials.IndexOf(mat) < 0)
                                    {
                                        materials.Add(mat);
                                        texIdsForMaterials.Add(possibleTexId);
                                        indicesInPairKeys.Add(idx);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Values are rebuilt from scratch below. Each key adds exactly one entry, null for a
            // null key, so slots stay aligned.
            TexturePairValues.Clear();

            _bakerTextureHasHappened = new bool[TexturePairKeys.Count];

            // replace each key texture with a shared cached copy
            string pathStr = Global.GetTransformPath(gameObject.transform) + "-";
            int cnt = 0;
            foreach (Texture2D keyTfrom in TexturePairKeys)
            {
                if (keyTfrom)
                {
                    string keyString = pathStr + keyTfrom.name;
                    CachedTexture keyT = _saCache.Find(keyString);
                    if (keyT == null)
                    {
                        // The copy keeps the key's size, format, filter and wrap modes, gets
                        // mipmaps, and starts with the key's pixels, so it looks like the key
                        // until patches are drawn.
                        Texture2D copy = new Texture2D(keyTfrom.width, keyTfrom.height, keyTfrom.format, true);
                        copy.filterMode = keyTfrom.filterMode;
                        copy.wrapMode = keyTfrom.wrapMode;

                        Texture2D keyTB = copy;
                        keyTB.SetPixels32(keyTfrom.GetPixels32());
                        keyTB.Apply();

                        keyT = _saCache.GetOrAdd(keyString, keyTB);
                    }
                    else
                    {
                        // A cached copy already exists, so the slot is flagged and this instance's
                        // next ApplyAppearance does not draw into it again.
                        _bakerTextureHasHappened[cnt] = true;
                    }
                    // Registering as a user here pairs with RemoveUser in OnDestroy.
                    keyT.AddUser(this);
                    _serializedAssets.Add(keyT);
                    TexturePairValues.Add(keyT.Texture);
                }
                else
                {
                    TexturePairValues.Add(null);
                }

                ++cnt;
            }

            for (int i = 0; i < materials.Count; ++i)
            {
                // indicesInPairKeys[i] is the slot recorded in the scan. For example, a material
                // that showed key 2 now shows TexturePairValues[2], the copy.
                materials[i].SetTexture(texIdsForMaterials[i], TexturePairValues[indicesInPairKeys[i]]);
            }
        }

        /// <summary>
        /// Does nothing unless at least one feature is dirty. ApplySwitchers clears each feature's
        /// flag, so a repeat call with no changes returns at once. With an appearance, selections
        /// are first taken from it; without one, the current selections are used and a dirty
        /// starting-number feature trips the assertion. For every slot touched by a patch and not
        /// flagged in _bakerTextureHasHappened, the blender then starts from the key texture and
        /// draws the selected variation of each patch, in feature and patch order.
        /// </summary>
        public void ApplyAppearance(AvatarData appearance)
        {
            if (!AvatarFeatures.Any(AvatarFeatureActive))
            {
                return;
            }

            SkierStartingNumber[] sns = gameObject.GetComponentsInChildren<SkierStartingNumber>();

            AvatarFeature startingNumber = FindFeature(FeatureId.StartingNumber);

            if (appearance != null)
            {
                UpdateFeaturesFromAppearance(appearance);
                // The numbers are set only when the starting-number feature is dirty;
                // UpdateFeaturesFromAppearance never changes that feature's selection.
                if (startingNumber != null && startingNumber.IsDirty())
                {
                    foreach (SkierStartingNumber sn in sns)
                    {
                        sn.Number = appearance.startingNumber;
                    }
                }
            }
            else
            {
                Global.AssertWithMessage(startingNumber == null || !startingNumber.IsDirty(),
                    "Dirty starting number and no appearance passed to the AvatarCustomizer!!!");
            }

            // update textures
            BakeTextures();

            foreach (SkierStartingNumber sn in sns)
            {
                sn.Refresh();
            }

            // Blenders are created once, one per value slot including null slots, so
            // TextureBakeries[index] matches TexturePairValues[index].
            if (TextureBakeries.Count == 0)
            {
                foreach (Texture2D t in TexturePairValues)
                {
                    TextureBakeries.Add(new TextureBlender(t));
                }
            }

            // Tracks which blenders have had Start called in this pass, so each slot is started
            // once and later patches draw on top of earlier ones.
            bool[] bakerRequiresFinish = new bool[TextureBakeries.Count];

            // iterate AvatarCustomizer's features
            foreach (AvatarFeature feat in AvatarFeatures)
            {
                feat.ApplySwitchers(_isSetupForGui);

                // This index selects from each patch's Variations, so every patch needs more
                // variations than the selected index.
                int curSel = feat.GetSelectedIndex();

                // iterate feature patches
                foreach (TexturePatch patch in feat.Patches)
                {
                    //Get the Patch target image
                    int index = TexturePairKeys.IndexOf(patch.AffectedTexture);
                    //Not all materials get all feature patches requested of them
                    if (index >= 0)
                    {
                        if (!_bakerTextureHasHappened[index])
                        {
                            Texture2D affectedTexture = TexturePairValues[index];
                            Texture2D patchImage = patch.Variations[curSel];

                            TextureBlender baker = TextureBakeries[index];
                            if (affectedTexture == null || patchImage == null)
                            {
                                continue;
                            }
                            if (!bakerRequiresFinish[index])
                            {
                                Texture2D internalTexture = TexturePairKeys[index];
                                bool nullInternalTexture = (internalTexture == null);
                                bool nullAffectedTexture = (affectedTexture == null);
                                // The slot's key texture is the base, so each pass redraws from
                                // the unpatched source rather than stacking on the last result.
                                // Null is passed only for a null key, since a null value was
                                // skipped above.
                                baker.Start(nullInternalTexture || nullAffectedTexture ? null : internalTexture);
                                bakerRequiresFinish[index] = true;
                            }

                            baker.DrawPatch(patchImage, patch.Left, patch.Top, patch.BlendType);
                        }
                    }
                }
            }

            // Every blender is committed, whether started or not, and every flag is reset, so the
            // next call draws all slots.
            int cnt = 0;
            foreach (TextureBlender tb in TextureBakeries)
            {
                tb.Commit(true);
                _bakerTextureHasHappened[cnt++] = false;
            }
        }

        /// <summary>
        /// Returns the first non-null feature with the id, or null; null entries in the list are
        /// skipped.
        /// </summary>
        public AvatarFeature FindFeature(FeatureId id)
        {
            return AvatarFeatures.FirstOrDefault(af => (af != null && af.Id == id));
        }

        public bool TryFindFeature(FeatureId id, out AvatarFeature feat)
        {
            feat = FindFeature(id);
            return feat != null;
        }

        /// <summary>
        /// Each instance advances the shared cache with the realtime clock, so with several
        /// customizers it is updated several times per frame.
        /// </summary>
        public void LateUpdate()
        {
            _saCache.Update(Global.RealtimeSeconds(), 1f);
        }

        /// <summary>
        /// Releases every cache entry taken in BakeTextures and stops tracking. An instance that
        /// never baked only untracks.
        /// </summary>
        public void OnDestroy()
        {
            foreach (CachedTexture asset in _serializedAssets)
            {
                asset.RemoveUser(this);
            }

            _saCache.Untrack(this);
        }

        /// <summary>
        ///     Update the internal state of this component based on an appearance.
        /// </summary>
        private void UpdateFeaturesFromAppearance(AvatarData ad)
        {
            //Order irrelevant

            AvatarFeature feat;
            // Walks every id from Dress up to but not including END, so ids before Dress are not
            // read from the appearance.
            for (FeatureId i = FeatureId.Dress; i < FeatureId.END; ++i)
            {
                switch (i)
                {
                    case FeatureId.DressColor1:
                    case FeatureId.DressColor2:
                        break;
                    case FeatureId.StartingNumber:
                        // Starting number is applied through SkierStartingNumber
                        break;
                    // Skin-tone variations are laid out two per tone, one per player model:
                    // skinTone 3 with playerModel 1 selects 7, which SetSelectedIndex then clamps
                    // to the variation count.
                    case FeatureId.SkinTone:
                        if (TryFindFeature(i, out feat))
                        {
                            feat.SetSelectedIndex(ad.skinTone * 2 + ad.playerModel);
                        }
                        break;
                    default:
                        if (TryFindFeature(i, out feat))
                        {
                            feat.SetSelectedIndex((int)ad.GetFeature(i));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Looks only at components on the skier object itself, not its children. Each non-null
        /// feature gets the switchers whose Id matches its own, and its parallel lists are padded
        /// to the first switcher's texture count.
        /// </summary>
        public void AssignTextureSwitchers(GameObject skier)
        {
            AvatarFeatureTextureSwitcher[] ts = skier.GetComponents<AvatarFeatureTextureSwitcher>();
            foreach (AvatarFeature feature in AvatarFeatures)
            {
                if (feature != null)
                {
                    feature.TextureSwitchers =
                        ts.Where(t => t.Id == feature.Id).ToArray<AvatarFeatureTextureSwitcher>();
                    if (feature.TextureSwitchers.Length > 0)
                    {
                        feature.EnsureVariationCount(feature.TextureSwitchers[0].Textures.Count);
                    }
                }
            }
        }

        /// <summary>
        /// True if the texture is a key, a value, or a texture that any feature patch reports it
        /// affects.
        /// </summary>
        public bool ContainsTexture(Texture2D value)
        {
            if (TexturePairKeys.IndexOf(value) >= 0)
            {
                return true;
            }
            if (TexturePairValues.IndexOf(value) >= 0)
            {
                return true;
            }

            foreach (AvatarFeature feature in AvatarFeatures)
            {
                foreach (TexturePatch tp in feature.Patches)
                {
                    if (tp.AffectsTexture(value))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the key and its value together so the remaining slots stay aligned.
        /// </summary>
        public void RemoveTexturePairByKey(Texture2D value)
        {
            int idx = TexturePairKeys.IndexOf(value);
            Global.AssertWithMessage(idx >= 0, "AvatarCustomizer.RemoveTexturePairByKey: Key to be removed not found");
            TexturePairKeys.RemoveAt(idx);
            TexturePairValues.RemoveAt(idx);
        }

        public void RemoveTextureValue(Texture2D value)
        {
            int idx = TexturePairValues.IndexOf(value);
            Global.AssertWithMessage(idx >= 0, "AvatarCustomizer.RemoveTextureValue: Value to be removed not found");
            // The slot stays, with no value, so later indices do not shift.
            TexturePairValues[idx] = null;
        }

        /// <summary>
        /// Passing the same object twice is a no-op. Otherwise the key is swapped in place and the
        /// slot's value is cleared.
        /// </summary>
        public void ReplaceTexturePairKey(Texture2D oldValue, Texture2D newValue)
        {
            if (oldValue == newValue)
            {
                return;
            }
            int idx = TexturePairKeys.IndexOf(oldValue);
            Global.AssertWithMessage(idx >= 0, "AvatarCustomizer.ReplaceTexturePairKey: Key to be replaced not found");
            TexturePairKeys[idx] = newValue;
            TexturePairValues[idx] = null;
        }

        /// <summary>
        /// Updates the value of an existing key, or appends a new key and value together at the
        /// end.
        /// </summary>
        public void SetTexturePair(Texture2D key, Texture2D value)
        {
            int idx = TexturePairKeys.IndexOf(key);
            if (idx >= 0)
            {
                TexturePairValues[idx] = value;
            }
            else
            {
                TexturePairKeys.Add(key);
                TexturePairValues.Add(value);
            }
        }

        /// <summary>
        /// Gives every value whose key and value are both non-null the key's width, height and
        /// format, with mipmaps.
        /// </summary>
        private void ResizeAffectedTextures()
        {
            for (int i = 0; i < TexturePairKeys.Count; ++i)
            {
                Texture2D internalTexture = TexturePairKeys[i];
                Texture2D affectedTexture = TexturePairValues[i];
                if (internalTexture != null && affectedTexture != null)
                {
                    affectedTexture.Resize(internalTexture.width, internalTexture.height, internalTexture.format, true);
                }
            }
        }

        /// <summary>
        /// Redraws from the current selections without touching texture switchers, then restores
        /// _isSetupForGui. Because ApplyAppearance gets null, no dirty starting-number feature may
        /// be pending.
        /// </summary>
        public void RefreshAvatar()
        {
            ResizeAffectedTextures();
            _isSetupForGui = false;
            ApplyAppearance(null);
            _isSetupForGui = true;
        }

        /// <summary>
        /// Used with Any in ApplyAppearance, so only dirty features trigger a redraw.
        /// </summary>
        private static bool AvatarFeatureActive(AvatarFeature af)
        {
            return af.IsDirty();
        }
    }
}
