using System.Xml;

using App.Core;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// A grid-layout element containing <see cref="GridItem"/>s
    /// and defining <see cref="GridItem"/>s as well as the height of a row.
    /// </summary>
    public class GridRow : Control
    {
        /// <summary>
        /// Previous <see cref="GridRow"/> within the same <see cref="Grid"/>.
        /// </summary>
        public GridRow PreviousRow;

        /// <summary>
        /// Creates a new <see cref="GridRow"/> instance via XML definition.
        /// </summary>
        ///
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the GridRow definition.
        /// </param>
        ///
        /// <exception cref="System.ArgumentException">
        /// If an attribute is invalid.
        /// </exception>
        private GridRow(State state, XmlNode node)
            : base(state, node)
        {
        }

        /// <summary>
        /// Creates a new <see cref="GridRow"/> instance via another instance (copy constructor).
        /// </summary>
        ///
        /// <param name="gridRow">
        /// The GridRow definition to copy.
        /// </param>
        public GridRow(GridRow gridRow)
            : base(gridRow)
        {
            // reset previous child
            this.PreviousRow = null;
        }

        /// <summary>
        /// Adds a child control to this instance.
        /// </summary>
        ///
        /// <param name="control">
        /// The child control.
        /// </param>
        public override void AddChild(Control control)
        {
            GridItem item = control as GridItem;
            if (item != null)
            {
                // The item is linked to the previous item in this row; the first item gets null.
                item.PreviousItem = this.Children.Count > 0 ? this.Children[this.Children.Count - 1] as GridItem : null;
                base.AddChild(control);

                // the width and height setting of the GridItem implies that all GridItems
                // in the same column need to have the same width setting (absolute or relative)
                if (this.PreviousRow != null)
                {
                    // The column check runs only when the row above has an item at this index;
                    // otherwise the new item keeps its own width.
                    if (this.PreviousRow.GetChildren().Count >= this.Children.Count)
                    {
                        // The index Children.Count - 1 is the column of the item that was just
                        // added.
                        Control previousItem = this.PreviousRow.GetChildren()[this.Children.Count - 1];
                        if (previousItem != null)
                        {
                            if (item.WidthIsPercent != previousItem.WidthIsPercent || item.GetWidth() != previousItem.GetWidth())
                            {
                                // A difference in either the percent flag or the value is
                                // overwritten with the width of the item above, so each column
                                // keeps one width setting across all rows.
                                Global.LogInfo(
                                    string.Format(
                                        "GridItems in the same column need to have the same width ('{0}' and '{1}')",
                                        previousItem.GetId(),
                                        item.GetId()),
                                    null);

                                item.WidthIsPercent = previousItem.WidthIsPercent;
                                item.SetWidth(previousItem.GetWidth());
                            }
                        }
                    }
                }

                // GridItems need to have a height of 100% relative to the GridRow
                if (!item.HeightIsPercent || item.GetHeight() != 100f)
                {
                    // Any item height other than 100 percent is logged and replaced, so every item
                    // fills the full height of its row.
                    Global.LogCategoryInfo(LogCat.GUI, string.Format("GridItem-height has to be 100% ('{0}')", item.GetId()), null);
                    item.HeightIsPercent = true;
                    item.SetHeight(100f);
                }
            }
            else
            {
                Global.LogCategoryError(LogCat.GUI, string.Format("'{0}' needs to be a GridItem to be able to be added to a GridRow ('{1}')", control.GetId(), this.GetId()), null);
            }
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
            // Layout needs the parent Grid's bounds and totals; without a Grid parent the row logs
            // an error and its bounds stay unchanged.
            Grid grid = this.GetParent() as Grid;
            if (grid == null)
            {
                Global.LogCategoryError(LogCat.GUI, "GridRow needs a Grid as parent ('" + this.GetId() + "')", null);
                return;
            }

            // calculate offsets
            this.Bounds.x = grid.GetBounds().x;
            // Rows stack downward: each row starts at the previous row's bottom plus the Grid's
            // row spacing (GetHorizontalCenter). The previous row must be laid out first, or its
            // old bounds are used.
            this.Bounds.y = this.PreviousRow == null
                ? grid.GetBounds().y
                : this.PreviousRow.GetBounds().y + this.PreviousRow.GetBounds().height + grid.GetHorizontalCenter();

            // calculate height
            if (this.GetWidth() != null && this.GetHeight() != null)
            {
                // set width
                this.Bounds.width = this.WidthIsPercent
                    ? grid.GetBounds().width * this.GetWidth().Value / 100
                    : this.GetWidth().Value;

                // set height
                if (this.HeightIsPercent)
                {
                    // total height reduced by the ones taken by absolutely sized rows
                    var columnsHeight = grid.GetBounds().height - grid.GetActualHeight();

                    // total height reduced by absolute gaps
                    var totalHeight = grid.GetBounds().height - (((Control)grid).GetChildren().Count - 1) * grid.GetHorizontalCenter();

                    // requested (percentage) height scaled to totalHeight
                    var scaledHeight = totalHeight * grid.GetRequestedHeight() / 100;

                    // clamped height (values above 100% of the column - in relative to actual rows - get clamped)
                    this.Bounds.height = scaledHeight > columnsHeight
                        ? this.GetHeight().Value * columnsHeight / grid.GetRequestedHeight()
                        : totalHeight * this.GetHeight().Value / 100;
                }
                else
                {
                    // Absolute heights are used as given and are not reduced by the row gaps.
                    this.Bounds.height = this.GetHeight().Value;
                }
            }
            else
            {
                // Without both width and height, only x and y are updated in this pass.
                Global.LogCategoryError(LogCat.GUI, "GridRow: width and height attributes have to be set for '" + this.GetId() + "'", null);
            }
        }

        /// <summary>
        /// Tries to create and fill a new <see cref="GridRow"/>.
        /// </summary>
        ///
        /// <remarks>
        /// If the XML node does not represent a <see cref="GridRow"/> <c>null</c> is returned.
        /// </remarks>
        ///
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the GridRow definition.
        /// </param>
        ///
        /// <returns>
        /// The <see cref="GridRow"/> that was built or <c>null</c>.
        /// </returns>
        ///
        /// <exception cref="System.ArgumentException">
        /// If an attribute is invalid.
        /// </exception>
        public static Control Create(State state, XmlNode node)
        {
            // Only an element named exactly mx:GridRow matches; any other name or a null node
            // returns null.
            return node != null && node.Name == "mx:GridRow" ? new GridRow(state, node) : null;
        }
    }
}
