using System.Xml;

using Magic.Gui.Unity.Reader;

using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// A control displaying textual data.
    /// </summary>
    public class Label : TextControl
    {
        /// <summary>
        /// Creates a new <see cref="Label"/> instance via another instance (copy constructor).
        /// </summary>
        ///
        /// <param name="label">
        /// The Label definition to copy.
        /// </param>
        public Label(Label label)
            : base(label)
        {
        }

        /// <summary>
        /// Creates a new <see cref="Label"/> instance via XML definition.
        /// </summary>
        ///
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the Label definition.
        /// </param>
        ///
        /// <exception cref="System.ArgumentException">
        /// If an attribute is invalid.
        /// </exception>
        protected Label(State state, XmlNode node)
            : this(state, node, "label")
        {
        }

        /// <summary>
        /// Creates a new <see cref="Label"/> instance via XML definition.
        /// </summary>
        ///
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the Label definition.
        /// </param>
        /// <param name="skin">
        /// The name of the text skin.
        /// </param>
        ///
        /// <exception cref="System.ArgumentException">
        /// If an attribute is invalid.
        /// </exception>
        protected Label(State state, XmlNode node, string skin)
            : base(state, node, skin)
        {
            // default size
            this.ApplyDefaultSize(35f, 18f);
        }

        /// <summary>
        /// Calculates the actual dimension of textual data.
        /// </summary>
        /// <returns>
        /// A 2-dimensional vector representing the size of the text
        /// in the coordinate system of this controls parent.
        /// </returns>
        public override Vector2 GetContentSize()
        {
            // The size is measured with the label's own style and current caption, so the style's
            // font and padding are included.
            return this.style.CalcSize(new GUIContent(this.GetCaption()));
        }

        /// <summary>
        /// Is called to draw the control. Must call the base method to draw contents.
        /// </summary>
        public override void DrawBackground()
        {
            // The base background is drawn first so the text appears on top of it.
            base.DrawBackground();
            // Caption and tooltip share one GUIContent, so Unity reports the tooltip through
            // GUI.tooltip while the label is hovered.
            UnityEngine.GUI.Label(this.Bounds, new GUIContent(this.GetCaption(), this.GetTooltip()), this.style);
        }

        /// <summary>
        /// Tries to create and fill a new <see cref="Label"/>.
        /// </summary>
        ///
        /// <remarks>
        /// If the XML node does not represent a <see cref="Label"/> <c>null</c> is returned.
        /// </remarks>
        ///
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the Label definition.
        /// </param>
        ///
        /// <returns>
        /// The <see cref="Label"/> that was built or <c>null</c>.
        /// </returns>
        ///
        /// <exception cref="System.ArgumentException">
        /// If an attribute is invalid.
        /// </exception>
        public static Control Create(State state, XmlNode node)
        {
            // Only mx:Label nodes build a Label, which uses the "label" text skin and a default
            // size of 35 by 18; anything else yields null.
            return node != null && node.Name == "mx:Label" ? new Label(state, node) : null;
        }
    }
}
