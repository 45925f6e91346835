using System.Collections.Generic;
using System.Drawing;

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

        /// <summary>Adds a connection from aFrom to aTo and returns it.</summary>
        public AlfaConnectionItem CreateConnection(AlfaMatrixItem aFrom, AlfaMatrixItem aTo, string aName)
        {
            AlfaConnectionItem connection = new AlfaConnectionItem(aName) { FromItem = aFrom, ToItem = aTo };
            ConnectionItems.Add(connection);
            return connection;
        }
    }
}
