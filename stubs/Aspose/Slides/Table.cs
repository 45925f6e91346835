// Stand-in for Aspose.Slides ITable (paid licence, not to use): a grid of cells addressed [column, row], with merging.
using System;
using System.Linq;

namespace Aspose.Slides
{
    public interface ITable : IShape
    {
        ICell this[int columnIndex, int rowIndex] { get; }

        int ColumnCount { get; }

        int RowCount { get; }

        double GetColumnWidth(int columnIndex);

        double GetRowHeight(int rowIndex);

        void MergeCells(ICell cell1, ICell cell2, bool allowSplitting);
    }

    public class Table : Shape, ITable
    {
        private readonly double[] columnWidths;
        private readonly double[] rowHeights;
        private readonly Cell[,] cells;

        public Table(float x, float y, double[] columnWidths, double[] rowHeights)
        {
            X = x;
            Y = y;
            this.columnWidths = columnWidths.ToArray();
            this.rowHeights = rowHeights.ToArray();
            cells = new Cell[columnWidths.Length, rowHeights.Length];
            for (int c = 0; c < columnWidths.Length; c++)
            {
                for (int r = 0; r < rowHeights.Length; r++)
                {
                    cells[c, r] = new Cell(this, c, r);
                }
            }
        }

        public ICell this[int columnIndex, int rowIndex] => cells[columnIndex, rowIndex];

        public int ColumnCount => columnWidths.Length;

        public int RowCount => rowHeights.Length;

        public override float Width
        {
            get => (float)columnWidths.Sum();
            set
            {
            }
        }

        public override float Height
        {
            get => (float)rowHeights.Sum();
            set
            {
            }
        }

        public double GetColumnWidth(int columnIndex) => columnWidths[columnIndex];

        public double GetRowHeight(int rowIndex) => rowHeights[rowIndex];

        /// <summary>Merges the rectangle spanned by the two cells into its top left cell.</summary>
        public void MergeCells(ICell cell1, ICell cell2, bool allowSplitting)
        {
            int c0 = Math.Min(cell1.FirstColumnIndex, cell2.FirstColumnIndex), c1 = Math.Max(cell1.FirstColumnIndex + cell1.ColSpan - 1, cell2.FirstColumnIndex + cell2.ColSpan - 1);
            int r0 = Math.Min(cell1.FirstRowIndex, cell2.FirstRowIndex), r1 = Math.Max(cell1.FirstRowIndex + cell1.RowSpan - 1, cell2.FirstRowIndex + cell2.RowSpan - 1);
            var top = cells[c0, r0];
            for (int c = c0; c <= c1; c++)
            {
                for (int r = r0; r <= r1; r++)
                {
                    if (cells[c, r].MergedInto != null && cells[c, r].MergedInto != top && !allowSplitting)
                    {
                        throw new ArgumentException("The cells overlap a merged range.");
                    }
                    cells[c, r].MergedInto = top;
                    cells[c, r].ColSpan = 1;
                    cells[c, r].RowSpan = 1;
                }
            }
            top.MergedInto = null;
            top.ColSpan = c1 - c0 + 1;
            top.RowSpan = r1 - r0 + 1;
        }

        internal Cell CellAt(int c, int r) => cells[c, r];
    }
}
