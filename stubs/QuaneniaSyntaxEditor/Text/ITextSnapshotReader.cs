// Stand-in for the Quanenia framework's ITextSnapshotReader (not served by NuGet): moves through a
// snapshot by offset and by token.
using QuaneniaSoftware.Text.Lexing;

namespace QuaneniaSoftware.Text
{
    public interface ITextSnapshotReader
    {
        ITextSnapshot Snapshot { get; }

        ITextBufferReader BufferReader { get; }

        int Offset { get; set; }

        IToken Token { get; }

        ITextSnapshotLine SnapshotLine { get; }

        bool IsAtSnapshotStart { get; }

        bool IsAtSnapshotEnd { get; }

        bool IsAtTokenStart { get; }

        IToken ReadToken();

        bool GoToNextToken();

        bool GoToPreviousToken();

        bool GoToPreviousTokenWithId(int id);

        bool GoToCurrentTokenStart();

        ITextSnapshotReaderOptions Options { get; }

        TextPosition Position { get; }

        string TokenText { get; }

        IToken ReadTokenReverse();

        bool GoToPreviousToken(int count);

        bool GoToNextTokenWithId(params int[] ids);
    }
}
