/*
 * Keeps generated textures alive while they have users and destroys them after a grace period, and
 * builds a texture by drawing patches onto it with overwrite or alpha blending. TextureCache maps
 * ids to CachedTexture entries. Each entry tracks its users and notes when the last one left, and
 * TextureCache.Update destroys the texture of an entry once it has been without users for longer
 * than dropAfter seconds. TextureBlender needs Start before any DrawPatch and Commit at the end.
 * Start resets its statistics and history, DrawPatch writes into either the texture or a pixel
 * copy, and Commit flushes that copy and uploads the result.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using App.Core;

namespace Results
{
    /// <summary>
    /// Cache entry: a texture plus the distinct objects using it; the texture becomes droppable
    /// only once the user list is empty.
    /// </summary>
    public sealed class CachedTexture
    {
        /// <summary>
        /// Returns false when the entry should be dropped: it has no users and the last user left
        /// more than dropAfter seconds ago. Example: last user removed at 10.0 s with dropAfter 1.0
        /// gives false from just after 11.0 s.
        /// </summary>
        public bool Update(float dropAfter, string id)
        {
            if (users.Count == 0 && lastTimeUsed + dropAfter < Global.RealtimeSeconds())
                return false;
            return true;
        }
        public Texture2D Texture;

        /// <summary>
        /// Infinity while in use or before any user was ever removed, so lastTimeUsed + dropAfter
        /// can never fall below the current time; only RemoveUser emptying the list stores a real
        /// time.
        /// </summary>
        private float lastTimeUsed = float.PositiveInfinity;

        private List<Object> users = new List<Object>();

        public void AddUser(Object user)
        {
            // A duplicate is ignored, so one object counts once however often it is added. Adding
            // a user also cancels a pending drop by putting the time back to infinity.
            if (users.IndexOf(user) >= 0) return;
            users.Add(user);
            lastTimeUsed = float.PositiveInfinity;
        }

        public void RemoveUser(Object user)
        {
            // Removing from an empty list changes nothing and keeps the old time; the clock starts
            // only when this call brings the count to zero.
            if (users.Count == 0) return;
            users.Remove(user);

            if (users.Count == 0)
                lastTimeUsed = Global.RealtimeSeconds();
        }
    }
    /// <summary>
    /// Owns the textures of its entries: Update and ClearAll destroy them with Object.Destroy, so a
    /// texture must not be used after its entry is gone.
    /// </summary>
    public sealed class TextureCache
    {
        public const float DefaultDropAfter = 1.0f;

        /// <summary>
        /// Largest keepUntil seen by Update; calls with a value not greater than this do nothing.
        /// </summary>
        private float lastUpdate = 0;

        Dictionary<string, CachedTexture> Stacks = new Dictionary<string, CachedTexture>();

        /// <summary>
        /// Distinct objects registered through Track; adding the same object twice keeps one copy.
        /// </summary>
        List<Object> users = new List<Object>();

        public void Track(Object user)
        {
            if (users.IndexOf(user) >= 0) return;
            users.Add(user);
        }

        public void Untrack(Object user)
        {
            users.Remove(user);
        }

        /// <summary>
        /// Returns the existing entry when the id is known and ignores tex in that case.
        /// </summary>
        public CachedTexture GetOrAdd(string id, Texture2D tex)
        {
            if (Stacks.ContainsKey(id)) return Stacks[id];
            var stack = new CachedTexture { Texture = tex };
            Stacks[id] = stack;
            return stack;
        }

        public void Update(float keepUntil, float dropAfter = DefaultDropAfter)
        {
            // Work happens at most once per keepUntil value: calls with 5, 5, 4, 6 do work only
            // for 5 and 6. An empty cache returns before lastUpdate moves.
            if (lastUpdate >= keepUntil || Stacks.Count == 0) return;
            lastUpdate = keepUntil;

            // Ids are collected into a list first because removing from the dictionary while
            // enumerating it would throw.
            var toDrop = Stacks.Where(p => !p.Value.Update(dropAfter, p.Key)).Select(p => p.Key).ToList();
            foreach (var id in toDrop)
            {
                var pair = Stacks[id];
                Object.Destroy(pair.Texture);
                Stacks.Remove(id);
            }
        }

        /// <summary>
        /// Destroys every texture, in use or not, and empties the dictionary; CachedTexture objects
        /// already handed out still reference the destroyed textures.
        /// </summary>
        public void ClearAll()
        {
            foreach (var pair in Stacks)
            {
                Object.Destroy(pair.Value.Texture);
            }
            Stacks.Clear();
        }

        /// <summary>
        /// Returns null for an unknown id, where GetOrAdd would create the entry.
        /// </summary>
        public CachedTexture Find(string id)
        {
            if (Stacks.ContainsKey(id)) return Stacks[id];
            return null;
        }
    }
    /// <summary>
    /// Draws patches onto one texture. Overwrite patches go straight to the texture through
    /// SetPixels, while blended patches go into pixelCache, a Color32 copy of the whole texture.
    /// ChangeMode moves pixels between the two so each write sees all earlier ones.
    /// </summary>
    public sealed class TextureBlender
    {
        /// <summary>
        /// Counters and a text log of the current edit, cleared by Start; ToString formats them
        /// with one history entry per indented line.
        /// </summary>
        private struct EditStats
        {
            public int ModeChanges;
            public int HandWrittenPixels;
            public int NativelyWrittenPixels;
            /// <summary>
            /// x, y and z count calls of the blend loops: both DoTexturePatch overloads add to x,
            /// the Texture2D overload of ApplyAlphaColor_4444 to y, and that of
            /// ApplyPremultipliedAlpha_4444 to z.
            /// </summary>
            public Vector3 BlendMethodUses;
            /// <summary>
            /// Null until Reset runs, so Start has to come before DrawPatch or ChangeMode, which
            /// both write to it.
            /// </summary>
            public List<string> History;
            public void Reset()
            {
                ModeChanges = 0;
                HandWrittenPixels = 0;
                NativelyWrittenPixels = 0;
                BlendMethodUses = Vector3.zero;
                History = new List<string>();
            }

            public override string ToString()
            {
                string hist = "";
                foreach (var h in History) hist += "\n\t" + h;
                return "ModeChanges: " + ModeChanges + "\nHandWrittenPixels: " + HandWrittenPixels + "\nNativelyWrittenPixels: " + NativelyWrittenPixels + "\nNumberOfUsesPerBlendMethod: " + BlendMethodUses + "\nHistory:" + hist;
            }
        }

        /// <summary>
        /// Order matches ModeNames, which the constructor pairs with each value by index.
        /// </summary>
        public enum BlendMode
        {
            Overwrite,
            BlendColorByAlpha,
            BlendAllByAlpha
        }

        /// <summary>
        /// Shared by all instances; each new blender copies these strings into its own ModeLabels.
        /// </summary>
        public static List<string> ModeNames = new List<string>() { "Overwrite all", "Blend color by source alpha", "Blend all by source alpha" };

        public Dictionary<BlendMode, string> ModeLabels;

        private Texture2D texture;
        /// <summary>
        /// Copy of the texture's pixels with rows from the bottom up; non-null only while mode is
        /// BufferedWrite.
        /// </summary>
        private Color32[] pixelCache;

        private WriteMode mode;
        private EditStats stats;


        /// <summary>
        /// Stores tex without reading its pixels; nothing is written until Start or a draw.
        /// </summary>
        public TextureBlender(Texture2D tex)
        {
            var list = new Dictionary<BlendMode, string>();
            list.Add(BlendMode.Overwrite, ModeNames[0]);
            list.Add(BlendMode.BlendColorByAlpha, ModeNames[1]);
            list.Add(BlendMode.BlendAllByAlpha, ModeNames[2]);
            ModeLabels = list;

            texture = tex;
        }
        /// <summary>
        /// Must run before drawing. It drops any buffered pixels without writing them back, so a
        /// Start in the middle of a buffered edit discards that edit.
        /// </summary>
        public void Start(Texture2D initialContent = null)
        {
            pixelCache = null;
            stats.Reset();
            mode = WriteMode.None;

            if(initialContent != null)
            {
                // SetPixels32 fills the whole texture from the array, so initialContent needs the
                // texture's pixel count. DirectWrite mode then makes a later blended patch read
                // these pixels back.
                texture.SetPixels32(initialContent.GetPixels32());
                mode = WriteMode.DirectWrite;
                stats.NativelyWrittenPixels += initialContent.width * initialContent.height;
            }
        }
        public void Commit(bool saveAsLDRGamma = false)
        {
            // Nothing to flush or upload when no draw or initial content happened since Start.
            if (mode == WriteMode.None) return;
            // Offset 0 appends the mode entry at the end of History. Leaving BufferedWrite writes
            // the pixel copy into the texture before Apply uploads it.
            ChangeMode(WriteMode.None, 0);
            if (saveAsLDRGamma)
                texture.Apply(true);
            else
                texture.Apply();
        }
        /// <summary>
        /// left is measured from the texture's left edge and top from its top edge.
        /// </summary>
        public void DrawPatch(Texture2D tex, int left, int top, BlendMode blend)
        {
            // Logged before the draw so that ChangeMode's default offset of -1 places any mode
            // change just ahead of this entry.
            stats.History.Add((tex.name ?? "[noname]") + " / " + ModeLabels[blend]);
            switch (blend)
            {
                case BlendMode.Overwrite: Overwrite(tex, left, top); break;
                case BlendMode.BlendColorByAlpha:
                    // ARGB32 and RGBA32 use the blenders that keep or mix destination alpha. Any
                    // other format uses ApplyAlphaColor in both blend modes, which sets alpha to
                    // 255. The method group binds to the ref Color32 overload that matches
                    // PixelBlender.
                    if (texture.format == TextureFormat.ARGB32 || texture.format == TextureFormat.RGBA32)
                        DoTexturePatch(tex, left, top, ApplyAlphaColor_4444);
                    else
                        DoTexturePatch(tex, left, top, ApplyAlphaColor);
                    break;
                case BlendMode.BlendAllByAlpha:
                    if (texture.format == TextureFormat.ARGB32 || texture.format == TextureFormat.RGBA32)
                        DoTexturePatch(tex, left, top, ApplyPremultipliedAlpha_4444);
                    else
                        DoTexturePatch(tex, left, top, ApplyAlphaColor);
                    break;
            }
        }

        /// <summary>
        /// The patch must lie inside the texture: a column past the right edge lands in the next
        /// row, and a row outside throws. Example: texture 256x256 with a 32x32 patch at left 10,
        /// top 10 starts at index 10 + 214 * 256 = 54794.
        /// </summary>
        private void DoTexturePatch(Texture2D patch, int left, int top, PixelBlender blender)
        {
            ChangeMode(WriteMode.BufferedWrite);
            int tpTopRelative = GetTopRelative(top, patch);
            int textureWidth = texture.width;

            int pWidth = patch.width;
            int pHeight = patch.height;

            // GetPixels32 returns rows bottom-up, the same order as pixelCache, so patch row y
            // maps to texture row tpTopRelative + y.
            Color32[] patchPixels = patch.GetPixels32();

            for (int y = 0; y < pHeight; y++)
            {
                for (int x = 0; x < pWidth; x++)
                {
                    int pX = x + y * pWidth;
                    int tX = left + x + (tpTopRelative + y) * textureWidth;
                    // The blender writes its result into pixelCache[tX] in place.
                    blender(ref patchPixels[pX], ref pixelCache[tX]);
                }
            }
            stats.BlendMethodUses.x += 1;
            stats.HandWrittenPixels += pWidth * pHeight;
        }

        /// <summary>
        /// Same loop with ApplyAlphaColor fixed in place of a delegate, also counted in x.
        /// </summary>
        private void DoTexturePatch(Texture2D patch, int left, int top)
        {
            ChangeMode(WriteMode.BufferedWrite);
            int tpTopRelative = GetTopRelative(top, patch);
            int textureWidth = texture.width;

            int pWidth = patch.width;
            int pHeight = patch.height;

            Color32[] patchPixels = patch.GetPixels32();

            for (int y = 0; y < pHeight; y++)
            {
                for (int x = 0; x < pWidth; x++)
                {
                    int pX = x + y * pWidth;
                    int tX = left + x + (tpTopRelative + y) * textureWidth;
                    ApplyAlphaColor(ref patchPixels[pX], ref pixelCache[tX]);
                }
            }
            stats.BlendMethodUses.x += 1;
            stats.HandWrittenPixels += pWidth * pHeight;
        }

        /// <summary>
        /// Source-over blend weighted by source alpha; the result is always opaque. Example: top r
        /// 200, a 128 over bottom r 100 gives 200*128/255 = 100 and 100*127/255 = 49, so r is 149.
        /// The two floored terms sum to at most 255, so the byte cast never wraps.
        /// </summary>
        private void ApplyAlphaColor(ref Color32 top, ref Color32 bottom)
        {
            byte invAlphaTop = (byte)(255 - top.a);

            bottom.r = (byte)(((top.r * top.a) / 255) + ((bottom.r * invAlphaTop) / 255));
            bottom.g = (byte)(((top.g * top.a) / 255) + ((bottom.g * invAlphaTop) / 255));
            bottom.b = (byte)(((top.b * top.a) / 255) + ((bottom.b * invAlphaTop) / 255));
            bottom.a = 255;
        }

        /// <summary>
        /// Whole-patch loop with ApplyAlphaColor_4444 as blender, counted in BlendMethodUses.y.
        /// </summary>
        private void ApplyAlphaColor_4444(Texture2D tex, int left, int top)
        {
            ChangeMode(WriteMode.BufferedWrite);
            int tpTopRelative = GetTopRelative(top, tex);
            int textureWidth = texture.width;

            int pWidth = tex.width;
            int pHeight = tex.height;

            Color32[] patchPixels = tex.GetPixels32();

            for (int y = 0; y < pHeight; y++)
            {
                for (int x = 0; x < pWidth; x++)
                {
                    int pX = x + y * pWidth;
                    int tX = left + x + (tpTopRelative + y) * textureWidth;
                    ApplyAlphaColor_4444(ref patchPixels[pX], ref pixelCache[tX]);
                }
            }
            stats.BlendMethodUses.y += 1;
            stats.HandWrittenPixels += pWidth * pHeight;
        }

        /// <summary>
        /// Same colour blend as ApplyAlphaColor, but the destination alpha is left unchanged.
        /// </summary>
        private void ApplyAlphaColor_4444(ref Color32 top, ref Color32 bottom)
        {
            byte invAlphaTop = (byte)(255 - top.a);

            bottom.r = (byte)(((top.r * top.a) / 255) + ((bottom.r * invAlphaTop) / 255));
            bottom.g = (byte)(((top.g * top.a) / 255) + ((bottom.g * invAlphaTop) / 255));
            bottom.b = (byte)(((top.b * top.a) / 255) + ((bottom.b * invAlphaTop) / 255));
        }

        /// <summary>
        /// Whole-patch loop with ApplyPremultipliedAlpha_4444, counted in BlendMethodUses.z.
        /// </summary>
        private void ApplyPremultipliedAlpha_4444(Texture2D tex, int left, int top)
        {
            ChangeMode(WriteMode.BufferedWrite);
            int tpTopRelative = GetTopRelative(top, tex);
            int textureWidth = texture.width;

            int pWidth = tex.width;
            int pHeight = tex.height;

            Color32[] patchPixels = tex.GetPixels32();

            for (int y = 0; y < pHeight; y++)
            {
                for (int x = 0; x < pWidth; x++)
                {
                    int pX = x + y * pWidth;
                    int tX = left + x + (tpTopRelative + y) * textureWidth;
                    ApplyPremultipliedAlpha_4444(ref patchPixels[pX], ref pixelCache[tX]);
                }
            }
            stats.BlendMethodUses.z += 1;
            stats.HandWrittenPixels += pWidth * pHeight;
        }

        /// <summary>
        /// Blends alpha with the same formula as the colours. Example: top a 128 over bottom a 255
        /// gives 128*128/255 = 64 plus 255*127/255 = 127, so 191.
        /// </summary>
        private void ApplyPremultipliedAlpha_4444(ref Color32 top, ref Color32 bottom)
        {
            byte invAlphaTop = (byte)(255 - top.a);

            bottom.r = (byte)(((top.r * top.a) / 255) + ((bottom.r * invAlphaTop) / 255));
            bottom.g = (byte)(((top.g * top.a) / 255) + ((bottom.g * invAlphaTop) / 255));
            bottom.b = (byte)(((top.b * top.a) / 255) + ((bottom.b * invAlphaTop) / 255));
            bottom.a = (byte)(((top.a * top.a) / 255) + ((bottom.a * invAlphaTop) / 255));
        }

        /// <summary>
        /// Switching to DirectWrite first writes any buffered pixels into the texture. The
        /// overwrite therefore lands on top of earlier blended patches, rather than being replaced
        /// by them when the buffer is flushed later.
        /// </summary>
        private void Overwrite(Texture2D upper, int left, int top)
        {
            int tpTopRelative = GetTopRelative(top, upper);
            ChangeMode(WriteMode.DirectWrite);
            texture.SetPixels(left, tpTopRelative, upper.width, upper.height, upper.GetPixels());
            stats.NativelyWrittenPixels += upper.width * upper.height;
        }

        /// <summary>
        /// historyOffset picks where the mode entry goes: -1 puts it before the last entry and 0 at
        /// the end. An offset of -1 needs at least one entry, which DrawPatch adds first.
        /// </summary>
        private void ChangeMode(WriteMode to, int historyOffset = -1)
        {
            if (mode == to) return;
            stats.History.Insert(stats.History.Count + historyOffset, "MODE: " + to.ToString(string.Empty));

            // switch from what
            switch (mode)
            {
                case WriteMode.BufferedWrite: // from this
                    switch (to)
                    {
                        case WriteMode.None:
                        case WriteMode.DirectWrite:
                            // Flushing before dropping the copy keeps the blended pixels, so
                            // direct writes that follow build on them.
                            texture.SetPixels32(pixelCache);
                            pixelCache = null;
                            break;
                    }
                    break;
                case WriteMode.DirectWrite:
                    switch (to)
                    {
                        case WriteMode.BufferedWrite:
                            // Read after direct writes so the copy includes them.
                            pixelCache = texture.GetPixels32();
                            break;
                        case WriteMode.None:
                            pixelCache = null;
                            break;
                    }
                    break;
                case WriteMode.None:
                    switch (to)
                    {
                        case WriteMode.BufferedWrite:
                            pixelCache = texture.GetPixels32();
                            break;
                        case WriteMode.DirectWrite:
                            // No copy is kept while writing directly.
                            pixelCache = null;
                            break;
                    }
                    break;
            }
            mode = to;
            stats.ModeChanges += 1;
        }

        private int GetTopRelative(int top, Texture2D patch)
        {
            // Converts a top-edge offset into the bottom-up row Unity uses for the patch's lowest
            // row. Example: texture height 256, patch height 32 and top 10 give 214, so the patch
            // covers rows 214 to 245.
            return texture.height - top - patch.height;
        }

        /// <summary>
        /// bottom is the destination pixel and is changed in place; top is only read.
        /// </summary>
        private delegate void PixelBlender(ref Color32 top, ref Color32 bottom);

        /// <summary>
        /// Where writes go: None before drawing and after Commit, DirectWrite into the texture,
        /// BufferedWrite into pixelCache.
        /// </summary>
        private enum WriteMode
        {
            None,
            DirectWrite,
            BufferedWrite
        }
    }
}
