// Stand-in for the syntax-editor framework's ITextChangeRangedOperation: only the members the project calls.
// One replacement recorded by a text change: where it starts in the snapshot the change was made to.
namespace QuaneniaSoftware.Text
{
    public interface ITextChangeRangedOperation
    {
        int StartOffset { get; }

        TextPosition StartPosition { get; }
    }
}
