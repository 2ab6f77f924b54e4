using System.Collections.Generic;
using System.Xml;

using Magic.Gui.Unity.Reader;

using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// This element draws an static image.
    /// </summary>
    public class Image : Control
    {
        /// <summary>
        /// Horizontal align of the image.
        /// </summary>
        private string align;

        /// <summary>
        /// Flag to indicate if the aspect ratio of the image shall be preserved.
        /// </summary>
        private bool maintainAspectRatio;

        /// <summary>
        /// Source path of the image.
        /// </summary>
        protected string Source;

        /// <summary>
        /// Skin for the image.
        /// </summary>
        private GUIStyle skin;

        /// <summary>
        /// Vertical align of the image.
        /// </summary>
        private string vAlign;

        /// <summary>
        /// Scratch variable to avoid object recreation.
        /// </summary>
        private Rect workRect;

        /// <summary>
        /// Part of the background image that is displayed.
        /// </summary>
        private Rect textureCoords = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// </summary>
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the Image definition.
        /// </param>
        ///
        /// <exception cref="System.ArgumentException">
        /// If an attribute is invalid.
        /// </exception>
        protected Image(State state, XmlNode node)
            : base(state, node)
        {
            // A null node leaves every field at its default; nothing is read or loaded.
            if (node == null)
            {
                return;
            }

            // read values
            this.skin = GuiHelper.GetStyle("box");
            // Missing attributes fall back to an empty source, aspect ratio kept, left and top
            // alignment and full opacity.
            GuiReader.TryGetAttribute(node, "source", out this.Source, string.Empty);
            GuiReader.TryGetBool(node, "maintainAspectRatio", out this.maintainAspectRatio, true);
            GuiReader.TryGetAttribute(node, "horizontalAlign", out this.align, "left");
            GuiReader.TryGetAttribute(node, "verticalAlign", out this.vAlign, "top");
            float alpha;
            GuiReader.TryGetFloat(node, "alpha", out alpha, 1f);
            // Only the alpha of the tint comes from XML; its colour channels are left as they are.
            this.Tint.a = alpha;

            // load the image
            Dictionary<string, string> cache = new Dictionary<string, string>();
            // The same cache dictionary is passed to ApplyScaleGrid below, so the texture is
            // loaded before the scale grid is applied.
            Texture2D preloadedImage = GuiHelper.LoadTextureSource(this.GetState(), this.Source, cache, true);
            this.SetTexture(preloadedImage);

            // setup scaling
            this.skin.border.right = this.skin.border.left = this.skin.border.bottom = this.skin.border.top = 0;
            // The border is zeroed first, so the scale grid starts from no border rather than the
            // one the box style brings.
            GuiHelper.ApplyScaleGrid(cache, this.skin.normal.background, this.skin.border);

            // default size
            if (this.GetBottom() != null)
            {
                // Without a loaded texture no default size is applied; with one, the default is
                // the texture's pixel size.
                this.ApplyDefaultSize(this.GetBottom().width, this.GetBottom().height);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image"/> class.
        /// via another instance (copy constructor).
        /// </summary>
        /// <param name="image">
        /// The Image definition to copy.
        /// </param>
        public Image(Image image)
            : base(image)
        {
        }

        /// <summary>
        /// Gets the background texture.
        /// </summary>
        /// <returns>
        /// The background texture.
        /// </returns>
        public Texture2D GetBottom()
        {
            // The image is held as the normal background of the skin, so GUI.Box draws it with the
            // skin's border.
            return this.skin.normal.background;
        }

        /// <summary>
        /// Sets the background texture.
        /// </summary>
        /// <param name="texture">
        /// The new background texture.
        /// </param>
        public void SetTexture(Texture2D texture)
        {
            // Unlike SetTextureCoords, this does not mark the layout dirty.
            this.skin.normal.background = texture;
        }

        /// <summary>
        /// Gets the part of the background image that is displayed.
        /// </summary>
        /// <returns>
        /// The texture coordinates.
        /// </returns>
        public Rect GetTextureCoords()
        {
            return this.textureCoords;
        }

        /// <summary>
        /// Sets the part of the background image that is displayed.
        /// </summary>
        /// <param name="coordinates">
        /// The new texture coordinates.
        /// </param>
        public void SetTextureCoords(Rect coordinates)
        {
            // Only a real change marks the layout dirty, so GetResultingCoords rebuilds its
            // rectangle.
            if (this.textureCoords != coordinates)
            {
                this.textureCoords = coordinates;
                this.LayoutDirty = true;
            }
        }

        /// <summary>
        /// Gets the resulting coordinates.
        /// </summary>
        /// <returns>The resulting coordinates.</returns>
        public Rect GetResultingCoords()
        {
            // The rectangle is cached in workRect and rebuilt only while LayoutDirty is set;
            // reading it clears the flag. Example: bounds of 200 by 100 with coords width 0.5 and
            // height 1 give a 100 by 100 rectangle at the same origin.
            if (this.LayoutDirty)
            {
                this.workRect.x = this.Bounds.x;
                this.workRect.y = this.Bounds.y;
                this.workRect.width = this.Bounds.width * this.GetTextureCoords().width;
                this.workRect.height = this.Bounds.height * this.GetTextureCoords().height;
                this.LayoutDirty = false;
            }

            return this.workRect;
        }

        /// <summary>
        /// Gets the skin definition object.
        /// </summary>
        /// <returns>
        /// The skin definition object.
        /// </returns>
        public GUIStyle GetQualifiedId()
        {
            return this.skin;
        }

        /// <summary>
        /// Precalculates layout and dimension of contained controls.
        /// Must be called whenever a containing control changes its size.
        /// </summary>
        ///
        /// <param name="offsetX">
        /// Horizontal offset inside the parent controls area.
        /// </param>
        /// <param name="offsetY">
        /// Vertical offset inside the parent controls area.
        /// </param>
        protected override void ComputeLayout(float offsetX, float offsetY)
        {
            // The base pass sets Bounds first; the code below only shrinks them to the texture's
            // aspect ratio.
            base.ComputeLayout(offsetX, offsetY);

            // adjust size if aspect is maintained and we have a valid image
            if (!this.maintainAspectRatio || this.GetBottom() == null)
            {
                return;
            }

            // enough space horizontally?
            if (this.Bounds.width / this.Bounds.height > (float)this.GetBottom().width / this.GetBottom().height)
            {
                // Bounds are wider than the texture, so the width shrinks. The float cast in the
                // test above keeps the texture ratio out of integer division (200 / 150 would give
                // 1). Example: bounds of 300 by 100 and a 200 by 100 texture need a width of 200;
                // centred, x moves right by 150 - 100 = 50.
                float requiredWidth = this.GetBottom().width * this.Bounds.height / this.GetBottom().height;
                // An align other than left, center or right leaves the bounds unchanged.
                switch (this.align)
                {
                    case "left":
                        this.Bounds.width = requiredWidth;
                        this.LayoutDirty = true;
                        break;
                    case "center":
                        this.Bounds.x = this.Bounds.x + (this.Bounds.width / 2) - (requiredWidth / 2);
                        this.Bounds.width = requiredWidth;
                        this.LayoutDirty = true;
                        break;
                    case "right":
                        this.Bounds.x = this.Bounds.x + this.Bounds.width - requiredWidth;
                        this.Bounds.width = requiredWidth;
                        this.LayoutDirty = true;
                        break;
                }
            }
            else if (this.Bounds.width / this.Bounds.height < (float)this.GetBottom().width / this.GetBottom().height)
            {
                // not enough horizontal space
                float requiredHeight = this.GetBottom().height * this.Bounds.width / this.GetBottom().width;
                // Bounds are taller than the texture. Example: bounds of 100 by 100 and a 200 by
                // 100 texture need a height of 50; middle moves y down by 25. Equal ratios reach
                // neither branch, and an unknown vAlign changes nothing.
                switch (this.vAlign)
                {
                    case "top":
                        this.Bounds.height = requiredHeight;
                        this.LayoutDirty = true;
                        break;
                    case "middle":
                        this.Bounds.y = this.Bounds.y + (this.Bounds.height / 2) - (requiredHeight / 2);
                        this.Bounds.height = requiredHeight;
                        this.LayoutDirty = true;
                        break;
                    case "bottom":
                        this.Bounds.y = this.Bounds.y + this.Bounds.height - requiredHeight;
                        this.Bounds.height = requiredHeight;
                        this.LayoutDirty = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Is called to draw the control. Must call the base method to draw contents.
        /// </summary>
        public override void DrawBackground()
        {
            base.DrawBackground();

            // skip if there is no texture
            if (this.GetBottom() == null)
            {
                return;
            }

            // GUI.enabled is forced on so the image is not drawn dimmed inside a disabled area;
            // the previous value is restored afterwards.
            var oldState = UnityEngine.GUI.enabled;
            UnityEngine.GUI.enabled = true;

            // A partial texture region is drawn with explicit texture coordinates into the scaled
            // rectangle. The full region goes through GUI.Box so the skin and its border apply.
            if (this.GetTextureCoords().xMin != 0f || this.GetTextureCoords().yMin != 0f || this.GetTextureCoords().width != 1f || this.GetTextureCoords().height != 1f)
            {
                UnityEngine.GUI.DrawTextureWithTexCoords(this.GetResultingCoords(), this.skin.normal.background, this.GetTextureCoords());
            }
            else
            {
                UnityEngine.GUI.Box(this.Bounds, string.Empty, this.skin);
            }

            UnityEngine.GUI.enabled = oldState;
        }

        /// <summary>
        /// Attribute string representation.
        /// </summary>
        /// <returns>
        /// The name of this instance, the maintain aspect ratio (as bool) flag, the horizontal align and the vertical align.
        /// </returns>
        public override string ToString()
        {
            // ToLower turns the flag into "true" or "false".
            return base.ToString() + " maintainAspectRatio " + this.maintainAspectRatio.ToString().ToLower() + " hAlign " + this.align + " vAlign " + this.vAlign;
        }

        /// <summary>
        /// Tries to create and fill a new <see cref="Image"/>.
        /// </summary>
        ///
        /// <remarks>
        /// If the XML node does not represent a <see cref="Image"/> <c>null</c> is returned.
        /// </remarks>
        ///
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the Image definition.
        /// </param>
        ///
        /// <returns>
        /// The <see cref="Image"/> that was built or <c>null</c>.
        /// </returns>
        ///
        /// <exception cref="System.ArgumentException">
        /// If an attribute is invalid.
        /// </exception>
        public static Control Create(State state, XmlNode node)
        {
            // Image and ImageSequence both accept mx:Image. isSequence, false when absent, decides
            // which one builds it, so exactly one of the two returns a control.
            if (node != null && node.Name == "mx:Image")
            {
                bool isSequence;
                GuiReader.TryGetBool(node, "isSequence", out isSequence, false);

                if (!isSequence)
                {
                    return new Image(state, node);
                }
            }

            return null;
        }

        /// <summary>
        /// Converts the texture2D to Greyscale.
        /// </summary>
        /// <param name="source">
        /// The source texture.
        /// </param>
        /// <returns>
        /// A new texture.
        /// </returns>
        public static Texture2D ToGrayscale(Texture2D source)
        {
            // A null source is returned as null rather than as a new texture.
            if (source == null)
            {
                return source;
            }

            Texture2D target = new Texture2D(source.width, source.height);
            // GetPixels needs a readable source texture. Pixels are stored row by row, width
            // entries per row, hence posY * width + posX.
            Color[] pixels = source.GetPixels();
            for (int posY = 0; posY < target.height; posY++)
            {
                for (int posX = 0; posX < target.width; posX++)
                {
                    Color color = pixels[posY * target.width + posX];
                    // This is a weighted luminance whose weights sum to 1, so white stays white
                    // and pure red becomes a grey level of 0.3. Alpha is kept.
                    float colorLevel = (color.r * 0.3f) + (color.g * 0.59f) + (color.b * 0.11f);
                    pixels[posY * target.width + posX] = new UnityEngine.Color(colorLevel, colorLevel, colorLevel, color.a);
                }
            }

            target.SetPixels(pixels);

            // don't forget to call this function that actually applies the pixel modifications
            target.Apply();
            return target;
        }
    }
}
