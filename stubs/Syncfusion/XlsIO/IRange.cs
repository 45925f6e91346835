// Stand-in for Syncfusion XlsIO's IRange (not served by NuGet): only the members this product calls.
namespace Syncfusion.XlsIO
{
    public interface IRange
    {
        /// <summary>The shown text; setting it stores literal text.</summary>
        string Text { get; set; }

        /// <summary>The value; a string that parses as a number under the current culture is stored as a number.</summary>
        object Value2 { get; set; }

        int Row { get; }

        int Column { get; }

        /// <summary>Merges the range into one cell; with clearCells the contents of all but the top-left cell are cleared first.</summary>
        void Merge(bool clearCells);
    }
}
