using System;
using System.Drawing;

using QuanoLix;

using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// A titled group of legend items laid out in ColumnCount columns, row by row.
    /// </summary>
    public partial class AlfaPOLegendGroup : AlfaPOLegendBase
    {
        /// <summary>
        /// Shape size of items created without an explicit size.
        /// </summary>
        public static readonly Size DefaultRectangleSize = new Size(16, 16);

        private readonly AlfaPOLegendItemArray items = new AlfaPOLegendItemArray();
        private int columnCount = 1;
        private bool showTitle = true;
        private int titleHeight;
        private int[] colWidths = new int[0];
        private int[] rowHeights = new int[0];

        public AlfaPOLegendGroup(AlfaPOLegend aLegend)
            : base(aLegend)
        {
        }

        public AlfaPOLegendItemArray Items { get { return items; } }

        /// <summary>
        /// At least 1.
        /// </summary>
        public int ColumnCount { get { return columnCount; } set { columnCount = Math.Max(1, value); } }

        /// <summary>
        /// The title row shows the group's Text; a group with an empty Text has none.
        /// </summary>
        public bool ShowTitle { get { return showTitle; } set { showTitle = value; } }

        private bool HasTitle { get { return showTitle && !string.IsNullOrEmpty(text); } }

        private AlfaPOLegendItem Add(AlfaPOLegendItem anItem, string aText)
        {
            anItem.Text = aText;
            items.Add(anItem);
            return anItem;
        }

        public AlfaPOLegendItem CreateRectangle(string aText, Color aBackColor)
        {
            AlfaPOLegendItem item = new AlfaPOLegendItem(this, AlfaPOLegendItemType.Shape);
            item.RectangleSize = DefaultRectangleSize;
            item.BackgroundColor = aBackColor;
            return Add(item, aText);
        }

        public AlfaPOLegendItem CreateRectangle(string aText, Color aBackColor, Color aBorderColor)
        {
            AlfaPOLegendItem item = CreateRectangle(aText, aBackColor);
            item.BorderColor = aBorderColor;
            return item;
        }

        /// <summary>
        /// A rectangle sized to its caption (unless RectangleSize is set), followed by the text.
        /// </summary>
        public AlfaPOLegendItem CreateRectangleWithCaption(string aCaption, string aText)
        {
            AlfaPOLegendItem item = new AlfaPOLegendItem(this, AlfaPOLegendItemType.ShapeWithCaption);
            item.Caption = aCaption ?? "";
            return Add(item, aText);
        }

        /// <summary>
        /// An icon of the model (by name and type), followed by the text.
        /// </summary>
        public AlfaPOLegendItem CreateIcon(string anIconName, AlfaIconType anIconType, string aText)
        {
            AlfaPOLegendItem item = new AlfaPOLegendItem(this, AlfaPOLegendItemType.Icon);
            item.Caption = anIconName ?? "";
            item.IconType = anIconType;
            return Add(item, aText);
        }

        /// <summary>
        /// A sample of the line (width, colour, dash style, arrows), followed by the text.
        /// Empty colours inherit from the group.
        /// </summary>
        public AlfaPOLegendItem CreateArcImage(AlfaSvgConnectorLineDef aLine, string aText, Color aForeColor, Color aBackColor, Color aBorderColor)
        {
            AlfaPOLegendItem item = new AlfaPOLegendItem(this, AlfaPOLegendItemType.ArcImage);
            item.ArcItemDescr = new AlfaPOLegendArcItemDescr(aLine);
            item.ForeColor = aForeColor;
            item.BackgroundColor = aBackColor;
            item.BorderColor = aBorderColor;
            item.RectangleSize = new Size(50, 22);
            return Add(item, aText);
        }

        /// <summary>
        /// Measures the items and the title. All items share one shape column width so that their
        /// shapes line up; columns and rows take the widest and highest of their items.
        /// </summary>
        public Size ComputeLayout(Graphics graph)
        {
            int count = items.Count;
            int rows = (count + columnCount - 1) / columnCount;
            colWidths = new int[Math.Min(columnCount, Math.Max(count, 1))];
            rowHeights = new int[rows];

            Size[] sizes = new Size[count];
            int shapeCol = 0;
            for (int i = 0; i < count; i++)
            {
                sizes[i] = items[i].ComputeLayout(graph);
                shapeCol = Math.Max(shapeCol, items[i].CellRectWidth + 2 * items[i].padding);
            }
            for (int i = 0; i < count; i++)
            {
                AlfaPOLegendItem item = items[i];
                item.ColRectWidth = shapeCol;
                int w = sizes[i].Width + shapeCol - (item.CellRectWidth + 2 * item.padding);
                colWidths[i % columnCount] = Math.Max(colWidths[i % columnCount], w);
                rowHeights[i / columnCount] = Math.Max(rowHeights[i / columnCount], sizes[i].Height);
            }

            int titleWidth = 0;
            titleHeight = 0;
            if (HasTitle)
            {
                SizeF titleSize = graph.MeasureString(text, Font);
                titleWidth = (int)Math.Ceiling(titleSize.Width) + 2 * padding;
                titleHeight = (int)Math.Ceiling(titleSize.Height) + 2 * padding;
            }

            int itemsWidth = 0;
            foreach (int w in colWidths)
            {
                itemsWidth += w;
            }
            int itemsHeight = 0;
            foreach (int h in rowHeights)
            {
                itemsHeight += h;
            }

            width = Math.Max(titleWidth, itemsWidth) + 2 * padding;
            height = titleHeight + itemsHeight + 2 * padding;
            return new Size(width, height);
        }

        /// <summary>
        /// Places the group (and its items, by the columns and rows of the last ComputeLayout)
        /// at the given point.
        /// </summary>
        internal void SetLocation(int aX, int aY)
        {
            x = aX;
            y = aY;
            for (int i = 0; i < items.Count; i++)
            {
                int col = i % columnCount;
                int row = i / columnCount;
                int ix = x + padding;
                for (int c = 0; c < col && c < colWidths.Length; c++)
                {
                    ix += colWidths[c];
                }
                int iy = y + padding + titleHeight;
                for (int r = 0; r < row && r < rowHeights.Length; r++)
                {
                    iy += rowHeights[r];
                }
                items[i].x = ix;
                items[i].y = iy;
            }
        }

        internal void Draw(Graphics graph, AlfaModelSource ms)
        {
            if (!backColor.IsEmpty)
            {
                using (SolidBrush brush = new SolidBrush(backColor))
                {
                    graph.FillRectangle(brush, x, y, width, height);
                }
            }
            if (HasTitle)
            {
                using (Font titleFont = new Font(Font, FontStyle.Bold))
                using (SolidBrush br = new SolidBrush(ForeColor))
                {
                    graph.DrawString(text, titleFont, br, x + 2 * padding, y + 2 * padding);
                }
            }
            foreach (AlfaPOLegendItem item in items)
            {
                item.Draw(graph, ms);
            }
        }

        /// <summary>
        /// Adds the title row (spanning all columns) and one row per ColumnCount items to the
        /// legend table; each item fills two cells.
        /// </summary>
        internal void CreateHtmlControls(OutlineControl aTable)
        {
            if (HasTitle)
            {
                OutlineControl titleRow = new OutlineControl("tr");
                aTable.Controls.Add(titleRow);
                OutlineControl titleCol = new OutlineControl("td");
                titleRow.Controls.Add(titleCol);
                titleCol.Attributes["colspan"] = (2 * columnCount).ToString(System.Globalization.CultureInfo.InvariantCulture);
                titleCol.ForeColor = ForeColor;
                titleCol.Style["font-weight"] = "bold";
                titleCol.Style["padding"] = padding.ToString(System.Globalization.CultureInfo.InvariantCulture) + "px";
                titleCol.Wrap = false;
                titleCol.Text = GetText(titleCol, Font, text);
            }
            OutlineControl itemRow = null;
            for (int i = 0; i < items.Count; i++)
            {
                if (i % columnCount == 0)
                {
                    itemRow = new OutlineControl("tr");
                    aTable.Controls.Add(itemRow);
                }
                items[i].CreateHtmlControls(itemRow);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            foreach (AlfaPOLegendItem item in items)
            {
                item.Dispose();
            }
            items.Clear();
        }
    }
}
