// Stand-in for Syncfusion XlsIO's IWorksheet (not served by NuGet): only the members this product calls.
namespace Syncfusion.XlsIO
{
    public interface IWorksheet
    {
        string Name { get; set; }

        /// <summary>The cell at the 1-based row and column.</summary>
        IRange this[int row, int column] { get; }

        /// <summary>The block from (row, column) to (lastRow, lastColumn), one-based and inclusive.</summary>
        IRange this[int row, int column, int lastRow, int lastColumn] { get; }

        /// <summary>The rows of the used range, from row 1 to the last used row.</summary>
        IRange[] Rows { get; }

        /// <summary>The columns of the used range, from column 1 to the last used column.</summary>
        IRange[] Columns { get; }
    }
}
