// Stand-in for the Quanenia framework's ITextSnapshotLine and ITextSnapshotLineCollection (not served
// by NuGet): one line of a snapshot, without its line terminator, and the list of a snapshot's lines.
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public interface ITextSnapshotLine
    {
        ITextSnapshot Snapshot { get; }

        int Index { get; }

        int StartOffset { get; }

        int EndOffset { get; }

        int Length { get; }

        string Text { get; }

        int FirstNonWhitespaceCharacterOffset { get; }

        int IndentAmount { get; }
    }

    public interface ITextSnapshotLineCollection : IReadOnlyList<ITextSnapshotLine>
    {
    }
}
