// Stand-in for Syncfusion PDF's PdfGridRow (not served by NuGet): one row of a grid.
using System.Collections.Generic;

namespace Syncfusion.Pdf.Grid
{
    public class PdfGridRow
    {
        private readonly PdfGrid grid;
        private readonly List<PdfGridCell> cells = new List<PdfGridCell>();

        internal PdfGridRow(PdfGrid grid)
        {
            this.grid = grid;
        }

        /// <summary>The cells of the row; there are as many as the grid has columns.</summary>
        public IReadOnlyList<PdfGridCell> Cells
        {
            get
            {
                while (cells.Count < grid.Columns.Count)
                {
                    cells.Add(new PdfGridCell());
                }
                return cells;
            }
        }
    }
}
