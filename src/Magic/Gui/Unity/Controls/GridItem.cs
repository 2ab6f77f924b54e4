using System.Xml;

using App.Core;

using Magic.Gui.Unity.Reader;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// Definition of a container item within a <see cref="GridRow"/>;
    /// part/column of a <see cref="Grid"/>s row.
    /// </summary>
    public class GridItem : Control
    {
        /// <summary>
        /// Horizontal alignment of the <see cref="GridItem"/> and its children.
        /// </summary>
        public string HorizontalAlign;

        /// <summary>
        /// Previous <see cref="GridItem"/> within the same <see cref="GridRow"/>.
        /// </summary>
        public GridItem PreviousItem;

        /// <summary>
        /// Vertical alignment of the <see cref="GridItem"/> and its children.
        /// </summary>
        public string VerticalAlign;

        /// <summary>
        /// Creates a new <see cref="GridItem"/> instance via XML definition.
        /// </summary>
        ///
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the GridItem definition.
        /// </param>
        ///
        /// <exception cref="System.ArgumentException">
        /// If an attribute is invalid.
        /// </exception>
        private GridItem(State state, XmlNode node)
            : base(state, node)
        {
            // A missing attribute falls back to "left" here and "top" below. The constructor is
            // private, so instances come only from Create or the copy constructor.
            GuiReader.TryGetAttribute(node, "horizontalAlign", out this.HorizontalAlign, "left");
            GuiReader.TryGetAttribute(node, "verticalAlign", out this.VerticalAlign, "top");
        }

        /// <summary>
        /// Creates a new <see cref="GridItem"/> instance via another instance (copy constructor).
        /// </summary>
        ///
        /// <param name="gridItem">
        /// The GridItem definition to copy.
        /// </param>
        public GridItem(GridItem gridItem)
            : base(gridItem)
        {
            // reset previous child
            this.PreviousItem = null;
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
            // Layout needs a GridRow parent and a Grid above it. On failure it logs and returns,
            // leaving Bounds unchanged. x comes from PreviousItem's bounds, so items must be laid
            // out in row order. An item without PreviousItem starts at the row's left edge.
            GridRow row = this.GetParent() as GridRow;
            if (row == null)
            {
                Global.LogCategoryError(LogCat.GUI, "GridItem needs a GridRow as parent ('" + this.GetId() + "')", null);
                return;
            }

            // The Grid is the row's parent, and its values are needed for the gap and column
            // widths below.
            Grid grid = row.GetParent() as Grid;
            if (grid == null)
            {
                Global.LogCategoryError(LogCat.GUI, "GridItem: failed to get according Grid ('" + this.GetId() + "')", null);
                return;
            }

            // set x
            this.Bounds.x = this.PreviousItem == null
                ? row.GetBounds().x
                : this.PreviousItem.GetBounds().x + this.PreviousItem.GetBounds().width + grid.IsEnabledInTree();

            // set y
            this.Bounds.y = row.GetBounds().y;

            // calculate items size
            if (this.GetWidth() != null && this.GetHeight() != null)
            {
                // set height
                this.Bounds.height = this.HeightIsPercent
                    ? row.GetBounds().height * this.GetHeight().Value / 100
                    : this.GetHeight().Value;

                // set width
                if (this.WidthIsPercent)
                {
                    // total width reduced by the ones taken by absolutely sized columns
                    var columnsWidth = row.GetBounds().width - grid.GetBottom();

                    // total width reduced by absolute gaps
                    var totalWidth = row.GetBounds().width - (row.GetChildren().Count - 1) * grid.IsEnabledInTree();

                    // requested (percentage) width scaled to totalWidth
                    var scaledWidth = totalWidth * grid.GetQualifiedId() / 100;

                    // clamped width (values above 100% of the row - in relative to actual columns - get clamped)
                    this.Bounds.width = scaledWidth > columnsWidth
                        ? this.GetWidth().Value * columnsWidth / grid.GetQualifiedId()
                        : totalWidth * this.GetWidth().Value / 100;
                }
                else
                {
                    // An absolute width is taken as is, with no clamping to the row. A percent
                    // height scales with the row: 25 of a 200-high row gives 50.
                    this.Bounds.width = this.GetWidth().Value;
                }
            }
            else
            {
                // With width or height missing, only x and y are updated. Width and height keep
                // whatever values they held before.
                Global.LogCategoryError(LogCat.GUI, "GridRow: width and height attributes have to be set for '" + this.GetId() + "'", null);
            }
        }

        /// <summary>
        /// Provides a string representation of this instance.
        /// </summary>
        ///
        /// <returns>
        /// The name of this instance plus horizontal and vertical alignment
        /// </returns>
        public override string ToString()
        {
            // With default alignment this appends " hAlign left vAlign top" to the base text.
            return base.ToString() + " hAlign " + this.HorizontalAlign + " vAlign " + this.VerticalAlign;
        }

        /// <summary>
        /// Tries to create and fill a new <see cref="GridItem"/>.
        /// </summary>
        ///
        /// <remarks>
        /// If the XML node does not represent a <see cref="GridItem"/> <c>null</c> is returned.
        /// </remarks>
        ///
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the GridItem definition.
        /// </param>
        ///
        /// <returns>
        /// The <see cref="GridItem"/> that was built or <c>null</c>.
        /// </returns>
        ///
        /// <exception cref="System.ArgumentException">
        /// If an attribute is invalid.
        /// </exception>
        public static Control Create(State state, XmlNode node)
        {
            // Only a node named exactly "mx:GridItem", prefix included, produces an item. A null
            // node or any other name returns null instead of throwing.
            return node != null && node.Name == "mx:GridItem" ? new GridItem(state, node) : null;
        }
    }
}
