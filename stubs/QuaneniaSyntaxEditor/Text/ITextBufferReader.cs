// Stand-in for the Quanenia framework's ITextBufferReader (not served by NuGet): a character reader over
// a snapshot with a saved-offset stack.
namespace QuaneniaSoftware.Text
{
    public interface ITextBufferReader
    {
        ITextSnapshot Snapshot { get; }

        int Offset { get; set; }

        TextPosition Position { get; }

        TextPosition PositionDelta { get; }

        bool IsAtEnd { get; }

        char Peek();

        char Read();

        void Push();

        void Pop();

        string GetSubstring(int offset, int length);
    }
}
