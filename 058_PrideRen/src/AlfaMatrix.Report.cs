using System.Collections.Generic;
using System.Drawing;
using QuanoLix;

namespace PrideRen
{
    public partial class AlfaMatrix
    {
        /// <summary>The connections drawn between items (matrix reports' connection rules).</summary>
        public List<AlfaConnectionItem> ConnectionItems { get; } = new List<AlfaConnectionItem>();

        /// <summary>Background, grid and item border colours; empty: the renderer's defaults.</summary>
        public Color BColor { get; set; }
        public Color GridColor { get; set; }
        public Color ItemBorderColor { get; set; }

        /// <summary>The width of the body columns and the height of an item; 0: the defaults.</summary>
        public int ItemWidth { get; set; }
        public int ItemHeight { get; set; }

        /// <summary>
        /// Margins (left, top, right, bottom as an edge rectangle) inside an item around its
        /// caption, its right icon and its indicator bar.
        /// </summary>
        public Rectangle ItemInsetMargins { get; set; }
        public Rectangle RightIconMargins { get; set; } = DefaultRightIconMargins;
        public Rectangle IndicatorBarMargins { get; set; } = DefaultIndicatorBarMargins;

        /// <summary>The font of the items' decoration texts; null: the renderer's font.</summary>
        public Font DecorationFont { get; set; }

        /// <summary>Whether the report lays the matrix out horizontally or vertically.</summary>
        public POOrientation Orientation { get; set; } = POOrientation.Horizonatl;

        /// <summary>Sorts the items of every cell by their image text.</summary>
        public void SortCellItemsByImage()
        {
            for (int row = 0; row < RowCount; row++)
            {
                for (int col = 0; col < ColCount; col++)
                {
                    AlfaMatrixItemArray items = cells[row, col].Items;
                    List<AlfaMatrixItem> sorted = new List<AlfaMatrixItem>();
                    for (int i = 0; i < items.Count; i++)
                        sorted.Add(items[i]);
                    sorted.Sort((a, b) => string.Compare(a.Image, b.Image, System.StringComparison.CurrentCultureIgnoreCase));
                    items.Clear();
                    foreach (AlfaMatrixItem item in sorted)
                        items.Add(item);
                }
            }
            bLayoutCreated = false;
        }

        /// <summary>Gives every cell of the column aCol the background aColor.</summary>
        public void SetColColor(int aCol, Color aColor)
        {
            for (int row = 0; row < RowCount; row++)
            {
                AlfaMatrixCell cell = GetCell(row, aCol);
                if (cell != null)
                    cell.BColor = aColor;
            }
        }

        /// <summary>Adds a connection from aFrom to aTo and returns it.</summary>
        public AlfaConnectionItem CreateConnection(AlfaMatrixItem aFrom, AlfaMatrixItem aTo, string aName)
        {
            AlfaConnectionItem connection = new AlfaConnectionItem(aName) { FromItem = aFrom, ToItem = aTo };
            ConnectionItems.Add(connection);
            return connection;
        }
    }
}
