// Stand-in for the Quanenia framework's ITextSnapshot (not served by NuGet): one unchanging version of a
// document's text, with offset/position conversion; Document is the document it is a version of.
namespace QuaneniaSoftware.Text
{
    public interface ITextSnapshot
    {
        string Text { get; }

        int Length { get; }

        int LineCount { get; }

        int PositionToOffset(TextPosition position);

        TextPosition OffsetToPosition(int offset);

        ITextDocument Document { get; }

        TextSnapshotRange SnapshotRange { get; }

        TextRange PositionRangeToTextRange(TextPositionRange positionRange);

        ITextSnapshotLineCollection Lines { get; }

        char this[int offset] { get; }

        string GetSubstring(TextRange textRange);

        ITextBufferReader GetMergedBufferReader();

        ITextSnapshotReader GetReader(int offset);
    }
}
