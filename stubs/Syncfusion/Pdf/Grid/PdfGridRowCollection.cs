// Stand-in for Syncfusion PDF's PdfGridRowCollection (not served by NuGet): the rows of a grid.
using System.Collections;
using System.Collections.Generic;

namespace Syncfusion.Pdf.Grid
{
    public class PdfGridRowCollection : IEnumerable<PdfGridRow>
    {
        private readonly PdfGrid grid;
        private readonly List<PdfGridRow> rows = new List<PdfGridRow>();

        internal PdfGridRowCollection(PdfGrid grid)
        {
            this.grid = grid;
        }

        public int Count => rows.Count;

        public PdfGridRow this[int index] => rows[index];

        /// <summary>Adds a row with one cell per column of the grid.</summary>
        public PdfGridRow Add()
        {
            var row = new PdfGridRow(grid);
            rows.Add(row);
            return row;
        }

        public IEnumerator<PdfGridRow> GetEnumerator()
        {
            return rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
