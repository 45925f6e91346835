// Stand-in for Syncfusion Calculate's ICalcData (not served by NuGet): cell values by row and
// column, as a worksheet offers them to the calculation engine; only the members this product calls.
namespace Syncfusion.Calculate
{
    public interface ICalcData
    {
        /// <summary>The value of the cell at the 1-based row and column; null for an empty cell.</summary>
        object GetValueRowCol(int row, int col);

        void SetValueRowCol(object value, int row, int col);
    }
}
