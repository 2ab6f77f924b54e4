/*
 * Shared helpers for the XML-driven GUI. They parse colors from hex or a small set of names, map
 * font weight and style to font files and FontStyle values, and load textures from bundle folders.
 * A texture reference may be a plain name or an Embed(...) expression whose key='value' pairs fill
 * a settings dictionary. ReadScaleGrid and ApplyScaleGrid turn those settings into border insets.
 * It also builds cached outline box styles, finds controls in a State by id, and returns copies of
 * skin styles.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using App.Core;
using Networking;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace Magic.Gui.Unity.Reader
{
    public static class GuiHelper
    {
        static GuiHelper()
        {
            // Lookups use the default case-sensitive comparer, so "Red" does not match "red".
            NamedColors = new Dictionary<string, Color>();
            NamedColors.Add("black", new Color(0f, 0f, 0f));
            NamedColors.Add("gray", new Color(0.5f, 0.5f, 0.5f));
            NamedColors.Add("maroon", new Color(0.5f, 0f, 0f));
            NamedColors.Add("red", new Color(1f, 0f, 0f));
            NamedColors.Add("green", new Color(0f, 0.5f, 0f));
            NamedColors.Add("lime", new Color(0f, 1f, 0f));
            NamedColors.Add("olive", new Color(0.5f, 0.5f, 0f));
            NamedColors.Add("yellow", new Color(1f, 1f, 0f));
            NamedColors.Add("navy", new Color(0f, 0f, 0.5f));
            NamedColors.Add("blue", new Color(0f, 0f, 1f));
            NamedColors.Add("purple", new Color(0.5f, 0f, 0.5f));
            NamedColors.Add("magenta", new Color(1f, 0f, 1f));
            NamedColors.Add("teal", new Color(0f, 0.5f, 0.5f));
            NamedColors.Add("aqua", new Color(0f, 1f, 1f));
            NamedColors.Add("silver", new Color(0.75f, 0.75f, 0.75f));
            NamedColors.Add("white", new Color(1f, 1f, 1f));
        }

        public const string DefaultFontName = "Ubuntu";

        private static GUIStyle greenBoxStyle;

        private static GUIStyle redBoxStyle;

        public static Dictionary<string, Color> NamedColors;

        /// <summary>
        /// Built once on first use. The 3x3 swatch with a 1-pixel border on each side stretches its
        /// clear center pixel, so the style draws a hollow green outline.
        /// </summary>
        public static GUIStyle GreenBoxStyle
        {
            get
            {
                if (GuiHelper.greenBoxStyle == null)
                {
                    GuiHelper.greenBoxStyle = new GUIStyle();
                    GuiHelper.greenBoxStyle.normal.background = CreateSwatch(Color.green);
                    RectOffset border;
                    int num;
                    border = GuiHelper.greenBoxStyle.border;
                    num = 1;
                    // border refers to the same RectOffset as the style, so setting border.top
                    // completes all four sides.
                    GuiHelper.greenBoxStyle.border.right = num;
                    GuiHelper.greenBoxStyle.border.left = num;
                    GuiHelper.greenBoxStyle.border.bottom = num;
                    border.top = num;
                }
                return GuiHelper.greenBoxStyle;
            }
        }

        /// <summary>
        /// Built the same way as GreenBoxStyle, but outlined in red.
        /// </summary>
        public static GUIStyle RedBoxStyle
        {
            get
            {
                if (GuiHelper.redBoxStyle == null)
                {
                    GuiHelper.redBoxStyle = new GUIStyle();
                    GuiHelper.redBoxStyle.normal.background = CreateSwatch(Color.red);
                    RectOffset border;
                    int num;
                    border = GuiHelper.redBoxStyle.border;
                    num = 1;
                    GuiHelper.redBoxStyle.border.right = num;
                    GuiHelper.redBoxStyle.border.left = num;
                    GuiHelper.redBoxStyle.border.bottom = num;
                    border.top = num;
                }
                return GuiHelper.redBoxStyle;
            }
        }

        public static bool IsGuiNavigationAvailable()
        {
            // False on Android and iPhone players whatever RootNode.GuiNavigationEnabled says.
            return Application.platform != RuntimePlatform.Android
                && Application.platform != RuntimePlatform.IPhonePlayer
                && RootNode.GuiNavigationEnabled;
        }

        public static GUIStyle GetStyle(string name)
        {
            GUIStyle guiStyle = MagicApplication.ae().GuiSkin.FindStyle(name);
            if (guiStyle == null)
            {
                Global.LogCategoryError(LogCat.GUI, "GuiHelper: failed to get style '" + name + "'", null);
            }
            // Returns a copy, so callers can change it without altering the shared skin style.
            return new GUIStyle(guiStyle);
        }

        public static TType FindControl<TType>(string id, State state) where TType : Control
        {
            TType result;
            result = null;
            // Checks the state's public fields first, by exact name. If a field has that name but
            // holds another type, the as-cast yields null and the control tree is not searched.
            var requiredField = state.GetType().GetFields().Where(field => field.Name.Equals(id)).FirstOrDefault();
            if (requiredField != null)
            {
                result = requiredField.GetValue(state) as TType;
            }
            else
            {
                var control = state.RootControl as Control;
                if( control != null)
                {
                    // Otherwise searches every control of the requested type under the root for a
                    // matching id.
                    result = control.GetAllControlsByType<TType>().FirstOrDefault(i => i.GetId() == id);
                }
            }
            if (result == null)
            {
                Global.LogError(string.Format("{0} '{1}' in state '{2}' does not exist. Please fix RunCheck.cs!", typeof(TType).Name, id, state.GetType().Name), null);
            }
            return result;
        }

        public static Texture2D CreateSwatch(Color color)
        {
            // The 3x3 texture has a colored rim and a transparent center. Point filtering keeps
            // the rim from blending into the center when the texture is stretched.
            Texture2D texture2D = new Texture2D(3, 3, TextureFormat.ARGB32, false);
            texture2D.SetPixels(new Color[]
            {
                color, color, color,
                color, Color.clear, color,
                color, color, color
            });
            texture2D.filterMode = FilterMode.Point;
            // Skips mipmaps and frees the CPU-side copy, so the texture cannot be read or changed
            // afterward.
            texture2D.Apply(false, true);
            return texture2D;
        }

        public static void SplitFontStyle(FontStyle fontStyle, out string fontWeight, out string fontStyleName)
        {
            // The inverse of ParseFontStyle: Bold gives ("bold", "normal") and BoldAndItalic gives
            // ("bold", "italic").
            fontWeight = ((fontStyle == FontStyle.Normal || fontStyle == FontStyle.Italic) ? "normal" : "bold");
            fontStyleName = ((fontStyle == FontStyle.Normal || fontStyle == FontStyle.Bold) ? "normal" : "italic");
        }

        public static FontStyle ParseFontStyle(string fontWeight, string fontStyle)
        {
            // Any weight other than "normal" counts as bold, and any style other than "normal"
            // counts as italic.
            if (fontWeight == "normal")
            {
                return ((fontStyle == "normal") ? FontStyle.Normal : FontStyle.Italic);
            }
            if (fontStyle == "normal")
            {
                return FontStyle.Bold;
            }
            return FontStyle.BoldAndItalic;
        }

        public static Font LoadFont(State state, string fontName)
        {
            string text = "Fonts/" + fontName + ".ttf";
            return AssetBundleManager.LoadAssetForOwner(state, text) as Font;
        }

        public static Font LoadStyledFont(State state, string fontName, string fontWeight, string fontStyle)
        {
            string text = (fontWeight == "bold") ? "B" : "R";
            text += ((fontStyle == "italic") ? "I" : string.Empty);
            string text2 = "Fonts/" + fontName + "-" + text + ".ttf";
            return AssetBundleManager.LoadAssetForOwner(state, text2) as Font;
        }

        public static Texture2D LoadTexture(State state, string textureName, bool showErrorMessage = true)
        {
            return LoadTextureSource(state, textureName, null, showErrorMessage);
        }

        public static Texture2D LoadTextureSource(State state, string textureName, Dictionary<string, string> settings, bool showErrorMessage = true)
        {
            // An empty name returns null without logging, so optional skins can be left unset.
            if (string.IsNullOrEmpty(textureName))
            {
                return null;
            }
            textureName = textureName.TrimStart(new char[] { '@' }).Trim();

            Texture2D texture2D = null;
            // A plain name is loaded directly. With Embed(...) and no settings, only the
            // source='...' value is taken, and it may contain only word characters, slashes and
            // dots.
            if (!textureName.StartsWith("Embed("))
            {
                texture2D = LoadTextureFromFolders(state, textureName);
            }
            else if (settings == null)
            {
                Match match = Regex.Match(textureName, "source='([\\w/\\.]+)'");
                texture2D = LoadTextureFromFolders(state, match.Groups[1].Value);
            }
            else
            {
                // Every key='value' pair is copied into the caller's dictionary, replacing earlier
                // values. "Embed(source='ui/frame.png', scaleGridTop='4')" stores source and
                // scaleGridTop, then loads ui/frame.png.
                foreach (GroupCollection groupCollection in Regex.Matches(textureName, "(\\w+)='([^']+)'").Cast<Match>().Select(m => m.Groups))
                {
                    settings[groupCollection[1].Value] = groupCollection[2].Value;
                }
                if (settings.TryGetValue("source", out textureName))
                {
                    texture2D = LoadTextureFromFolders(state, textureName);
                }
            }

            if (texture2D == null && showErrorMessage)
            {
                Global.LogCategoryError(LogCat.GUI, string.Format("Failed to load texture '{0}'", textureName), null);
            }
            return texture2D;
        }

        /// <summary>
        /// Retrieves color from hex number format #RRGGBB(AA) or color name
        /// </summary>
        /// <param name="value">String, value should be hex number format or color name</param>
        /// <returns>Color</returns>
        public static Color ParseColor(string value)
        {
            Color value2 = new Color();
            // Matches #RRGGBB or #RRGGBBAA; the fourth group is empty for six digits, and alpha
            // then defaults to 1.
            Match match = Regex.Match(value, "^#(\\w{2})(\\w{2})(\\w{2})(|\\w{2})$");
            if (!string.IsNullOrEmpty(match.Value))
            {
                // Each pair is scaled from 0 to 255 down to 0 to 1: "#FF8000" gives r 1, g about
                // 0.502 and b 0.
                value2.r = (float)int.Parse(match.Groups[1].Value, NumberStyles.HexNumber) / 255f;
                value2.g = (float)int.Parse(match.Groups[2].Value, NumberStyles.HexNumber) / 255f;
                value2.b = (float)int.Parse(match.Groups[3].Value, NumberStyles.HexNumber) / 255f;
                value2.a = ((match.Groups[4].Value.Length > 0) ? ((float)int.Parse(match.Groups[4].Value, NumberStyles.HexNumber) / 255f) : 1f);
            }
            else if (!NamedColors.TryGetValue(value, out value2))
            {
                Global.LogCategoryError(LogCat.GUI, "invalid color format detected: " + value, null);
            }    
            return value2;
        }

        public static Color ParseColorOrDefault(string hex, Color defaultColor)
        {
            return (string.IsNullOrEmpty(hex) == false) ? ParseColor(hex)
                                                          : defaultColor;
        }

        public static void ReadScaleGrid(Dictionary<string, string> settings, Texture2D texture, ref int top, ref int left, ref int bottom, ref int right)
        {
            // With null settings or texture, the ref values keep what the caller passed.
            if (settings != null && texture != null)
            {
                string text;                                                      
                // Top and left are insets as given. Bottom and right are given as positions
                // measured from the top and left, so they are subtracted from the texture size:
                // height 32 with scaleGridBottom 28 gives bottom 4. Missing keys give 0, and a
                // non-numeric value makes Convert.ToInt32 throw.
                top = (settings.TryGetValue("scaleGridTop", out text) ? Convert.ToInt32(text) : 0);
                left = (settings.TryGetValue("scaleGridLeft", out text) ? Convert.ToInt32(text) : 0);
                bottom = (settings.TryGetValue("scaleGridBottom", out text) ? (texture.height - Convert.ToInt32(text)) : 0);
                right = (settings.TryGetValue("scaleGridRight", out text) ? (texture.width - Convert.ToInt32(text)) : 0);
            }
        }

        /// <summary>
        /// Same conversion as ReadScaleGrid, written into a RectOffset such as a style's border.
        /// </summary>
        public static void ApplyScaleGrid(Dictionary<string, string> settings, Texture2D texture, RectOffset rectOffset)
        {
            if (settings != null && texture != null && rectOffset != null)
            {
                string text;
                rectOffset.top = (settings.TryGetValue("scaleGridTop", out text) ? Convert.ToInt32(text) : 0);
                rectOffset.left = (settings.TryGetValue("scaleGridLeft", out text) ? Convert.ToInt32(text) : 0);
                rectOffset.bottom = (settings.TryGetValue("scaleGridBottom", out text) ? (texture.height - Convert.ToInt32(text)) : 0);
                rectOffset.right = (settings.TryGetValue("scaleGridRight", out text) ? (texture.width - Convert.ToInt32(text)) : 0);
            }
        }

        private static Texture2D LoadTextureFromFolders(State state, string textureName)
        {
            // Paths always use forward slashes, so Windows-style names resolve against the bundle
            // folders.
            textureName = textureName.Replace('\\', '/');
            Texture2D texture2D = null;
            var directories = State.Get<ResourceMapper>().GetBundleFolders();
            // The loop body is empty; the third clause loads from folder i and advances. The
            // condition stops at the first folder that has the texture, so folder order decides
            // priority, and the result is null when no folder has it.
            for (int i = 0; texture2D == null && i < directories.Length; texture2D = (AssetBundleManager.LoadAssetForOwner(state, directories[i] + "/" + textureName) as Texture2D), i++)
            { }
            return texture2D;
        }
    }
}
