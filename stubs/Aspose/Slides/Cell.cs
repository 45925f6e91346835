// Stand-in for Aspose.Slides ICell and ICellFormat (paid licence, not to use): a table cell with text, fill, borders and margins.
using System.Linq;

namespace Aspose.Slides
{
    public interface ICellFormat
    {
        IFillFormat FillFormat { get; }

        ILineFormat BorderTop { get; }

        ILineFormat BorderBottom { get; }

        ILineFormat BorderLeft { get; }

        ILineFormat BorderRight { get; }
    }

    public class CellFormat : ICellFormat
    {
        public IFillFormat FillFormat { get; } = new FillFormat();

        public ILineFormat BorderTop { get; } = new LineFormat();

        public ILineFormat BorderBottom { get; } = new LineFormat();

        public ILineFormat BorderLeft { get; } = new LineFormat();

        public ILineFormat BorderRight { get; } = new LineFormat();
    }

    public interface ICell
    {
        int FirstColumnIndex { get; }

        double Width { get; }

        double Height { get; }

        int FirstRowIndex { get; }

        int ColSpan { get; }

        int RowSpan { get; }

        bool IsMergedCell { get; }

        ITextFrame TextFrame { get; }

        ICellFormat CellFormat { get; }

        TextAnchorType TextAnchorType { get; set; }

        TextVerticalType TextVerticalType { get; set; }

        double MarginLeft { get; set; }

        double MarginRight { get; set; }

        double MarginTop { get; set; }

        double MarginBottom { get; set; }
    }

    public class Cell : ICell
    {
        private readonly Table table;

        internal Cell(Table table, int column, int row)
        {
            this.table = table;
            FirstColumnIndex = column;
            FirstRowIndex = row;
        }

        public int FirstColumnIndex { get; }

        public int FirstRowIndex { get; }

        /// <summary>The width of the cell's columns (all of them when it spans several).</summary>
        public double Width => Enumerable.Range(FirstColumnIndex, ColSpan).Sum(c => table.GetColumnWidth(c));

        public double Height => Enumerable.Range(FirstRowIndex, RowSpan).Sum(r => table.GetRowHeight(r));

        public int ColSpan { get; internal set; } = 1;

        public int RowSpan { get; internal set; } = 1;

        /// <summary>The cell that covers this one, when it is part of a merged range (the first cell covers itself).</summary>
        internal Cell MergedInto { get; set; }

        public bool IsMergedCell => MergedInto != null || ColSpan > 1 || RowSpan > 1;

        public ITextFrame TextFrame { get; } = new TextFrame();

        public ICellFormat CellFormat { get; } = new CellFormat();

        public TextAnchorType TextAnchorType { get; set; } = TextAnchorType.Top;

        public TextVerticalType TextVerticalType { get; set; } = TextVerticalType.Horizontal;

        public double MarginLeft { get; set; } = 7.2;

        public double MarginRight { get; set; } = 7.2;

        public double MarginTop { get; set; } = 3.6;

        public double MarginBottom { get; set; } = 3.6;
    }
}
