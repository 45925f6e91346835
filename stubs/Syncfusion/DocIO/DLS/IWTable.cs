// Stand-in for Syncfusion DocIO's IWTable (not served by NuGet): only the members this product calls.
namespace Syncfusion.DocIO.DLS
{
    public interface IWTable : IEntity
    {
        EntityCollection<WTableRow> Rows { get; }

        RowFormat TableFormat { get; }

        WTableCell this[int row, int column] { get; }

        void ResetCells(int rowCount, int columnCount);

        void ResetCells(int rowCount, int columnCount, RowFormat format, float cellWidth);

        void ApplyHorizontalMerge(int rowIndex, int startCellIndex, int endCellIndex);
    }
}
