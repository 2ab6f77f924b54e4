using System.Xml;

using App.Core;

using Magic.Gui.Unity.Reader;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// A grid-layout element containing rows and columns.
    /// </summary>
    public class Grid : Control
    {
        /// <summary>
        /// Horizontal gap between columns.
        /// </summary>
        private float horizontalGap;

        /// <summary>
        /// Vertical gap between rows.
        /// </summary>
        private float verticalGap;

        /// <summary>
        /// Actual overall width of all columns.
        /// </summary>
        private float actualWidth;

        /// <summary>
        /// Actual overall height of all rows.
        /// </summary>
        private float actualHeight;

        /// <summary>
        /// Overall requested (via percentage values) columns width.
        /// </summary>
        private float requestedWidth;

        /// <summary>
        /// Overall requested (via percentage values) rows height.
        /// </summary>
        private float requestedHeight;

        /// <summary>
        /// Creates a new <see cref="Grid"/> instance via XML definition.
        /// </summary>
        ///
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the Grid definition.
        /// </param>
        ///
        /// <exception cref="System.ArgumentException">
        /// If an attribute is invalid.
        /// </exception>
        private Grid(State state, XmlNode node)
            : base(state, node)
        {
            // With a null node the gap reads are skipped, so both gaps keep their field default of
            // zero.
            if (node == null)
            {
                return;
            }

            // read values
            GuiReader.TryGetFloat(node, "horizontalGap", out this.horizontalGap, 0f);
            // Zero is passed as the default for both gaps, so a Grid without these attributes
            // places rows and columns with no spacing.
            GuiReader.TryGetFloat(node, "verticalGap", out this.verticalGap, 0f);
        }

        /// <summary>
        /// Creates a new <see cref="Grid"/> instance via another instance (copy constructor).
        /// </summary>
        ///
        /// <param name="grid">
        /// The Grid definition to copy.
        /// </param>
        public Grid(Grid grid)
            : base(grid)
        {
        }

        /// <summary>
        /// Gets the actual overall width of columns.
        /// </summary>
        /// <returns>
        /// The actual overall width of columns.
        /// </returns>
        public float GetBottom()
        {
            // The value is the column width total from the last ComputeLayout pass, and stays 0
            // until that pass has run.
            return this.actualWidth;
        }

        /// <summary>
        /// Sets the actual overall width of columns.
        /// </summary>
        /// <param name="value">
        /// The new width.
        /// </param>
        private void SetActualWidth(float value)
        {
            this.actualWidth = value;
        }

        /// <summary>
        /// Gets the actual overall height of all rows.
        /// </summary>
        /// <returns>
        /// The actual overall height of all rows.
        /// </returns>
        public float GetActualHeight()
        {
            return this.actualHeight;
        }

        /// <summary>
        /// Sets the actual overall height of all rows.
        /// </summary>
        /// <param name="value">
        /// The new height.
        /// </param>
        private void SetActualHeight(float value)
        {
            this.actualHeight = value;
        }

        /// <summary>
        /// Gets the horizontal gap between columns.
        /// </summary>
        /// <returns>
        /// The horizontal gap between columns.
        /// </returns>
        public float IsEnabledInTree()
        {
            // The horizontal gap is set only in the XML constructor and is never changed
            // afterwards.
            return this.horizontalGap;
        }

        /// <summary>
        /// Gets the overall requested (via percentage values) columns width.
        /// </summary>
        /// <returns>
        /// The overall requested columns width.
        /// </returns>
        public float GetQualifiedId()
        {
            // This is the sum of the first row's percentage item widths; items at 30 and 50 give
            // 80.
            return this.requestedWidth;
        }

        /// <summary>
        /// Sets the overall requested (via percentage values) columns width.
        /// </summary>
        /// <param name="value">
        /// The new width.
        /// </param>
        private void SetRequestedWidth(float value)
        {
            this.requestedWidth = value;
        }

        /// <summary>
        /// Gets the overall requested (via percentage values) rows height.
        /// </summary>
        /// <returns>
        /// The overall requested rows height.
        /// </returns>
        public float GetRequestedHeight()
        {
            return this.requestedHeight;
        }

        /// <summary>
        /// Sets the overall requested (via percentage values) rows height.
        /// </summary>
        /// <param name="value">
        /// The new height.
        /// </param>
        private void SetRequestedHeight(float value)
        {
            this.requestedHeight = value;
        }

        /// <summary>
        /// Gets the vertical gap between rows.
        /// </summary>
        /// <returns>
        /// The vertical gap between rows.
        /// </returns>
        public float GetHorizontalCenter()
        {
            // GridRow uses this value as the spacing between stacked rows and takes it off the
            // grid height once per gap.
            return this.verticalGap;
        }

        /// <summary>
        /// Always returns <c>false</c> for a <see cref="Grid"/>.
        /// </summary>
        ///
        /// <returns>
        /// Always <c>false</c>.
        /// </returns>
        protected override bool ShouldDrawFrame()
        {
            return false;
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
            GridRow row = control as GridRow;
            if (row != null)
            {
                // Each row is linked to the row added before it, so it can stack itself below that
                // row and compare column widths with it. The first row gets null.
                row.PreviousRow = this.Children.Count > 0 ? this.Children[this.Children.Count - 1] as GridRow : null;
                base.AddChild(row);
            }
            else
            {
                // A child that is not a GridRow is logged and never added.
                Global.LogCategoryError(LogCat.GUI, string.Format("'{0}' needs to be a GridRow to be able to be added to a Grid ('{1}')", control.GetId(), this.GetId()), null);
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
            base.ComputeLayout(offsetX, offsetY);

            // The totals are built by adding to them, so they are reset on every pass; without the
            // reset a repeated layout would count the previous sums again.
            this.SetRequestedHeight(0.0f);
            this.SetRequestedWidth(0.0f);
            this.SetActualWidth(0.0f);
            this.SetActualHeight(0.0f);

            // Percentage row heights add up into requestedHeight. Absolute heights, plus one
            // vertical gap for each row after the first, add up into actualHeight. For rows of
            // 40px, 50% and 60px with a gap of 5, actualHeight is 40+5+60+5 = 110 and
            // requestedHeight is 50.
            for (int i = 0; i < this.Children.Count; ++i)
            {
                // pass one
                if (this.Children[i].GetHeight() != null)
                {
                    if (this.Children[i].HeightIsPercent)
                    {
                        this.SetRequestedHeight(this.requestedHeight + this.Children[i].GetHeight().Value);
                    }
                    else
                    {
                        this.SetActualHeight(this.actualHeight + this.Children[i].GetHeight().Value);
                    }

                    // A row without a height adds neither a height nor a gap.
                    if (i > 0)
                    {
                        this.SetActualHeight(this.actualHeight + this.verticalGap);
                    }
                }

                // pass two
                if (i == 0)
                {
                    // Column widths are read from the first row only. GridRow.AddChild aligns the
                    // item widths of later rows with the row above, so row 0 stands for every
                    // column.
                    for (int j = 0; j < this.Children[i].GetChildren().Count; ++j)
                    {
                        if (this.Children[i].GetChildren()[j].GetWidth() != null)
                        {
                            if (this.Children[i].GetChildren()[j].WidthIsPercent)
                            {
                                this.SetRequestedWidth(this.requestedWidth + this.Children[i].GetChildren()[j].GetWidth().Value);
                            }
                            else
                            {
                                this.SetActualWidth(this.actualWidth + this.Children[i].GetChildren()[j].GetWidth().Value);
                            }

                            if (j > 0)
                            {
                                // For items of 100px, 25% and 100px with a gap of 10, actualWidth
                                // is 100+10+100+10 = 220 and requestedWidth is 25.
                                this.SetActualWidth(this.actualWidth + this.horizontalGap);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Provides a string representation of this instance.
        /// </summary>
        ///
        /// <returns>
        /// The name of this instance, the horizontal gap and the vertical gap.
        /// </returns>
        public override string ToString()
        {
            return string.Concat(
                base.ToString(),
                " hGap ", this.horizontalGap, " vGap ", this.verticalGap);
        }

        /// <summary>
        /// Tries to create and fill a new <see cref="Grid"/>.
        /// </summary>
        ///
        /// <remarks>
        /// If the XML node does not represent a <see cref="Grid"/> <c>null</c> is returned.
        /// </remarks>
        ///
        /// <param name="state">
        /// Complete GUI reference for this control instance.
        /// </param>
        /// <param name="node">
        /// The node containing the Grid definition.
        /// </param>
        ///
        /// <returns>
        /// The <see cref="Grid"/> that was built or <c>null</c>.
        /// </returns>
        ///
        /// <exception cref="System.ArgumentException">
        /// If an attribute is invalid.
        /// </exception>
        public static Control Create(State state, XmlNode node)
        {
            // Only an element named exactly mx:Grid matches; any other name or a null node returns
            // null without throwing.
            return node != null && node.Name == "mx:Grid" ? new Grid(state, node) : null;
        }
    }
}
