// Stand-in for the syntax-editor framework's ITextFormatter (not served by NuGet): only the members this product calls.
// Formats the selected ranges of a snapshot, or the whole document.
namespace QuaneniaSoftware.Text
{
    public interface ITextFormatter
    {
        void Format(ITextSnapshot snapshot, ITextPositionRangeCollection selectionPositionRanges, TextFormatMode mode = TextFormatMode.Selection);
    }
}
