// Stand-in for the syntax-editor framework's ranged text change operation: only the members the project calls.
// Records one replacement of a text change: its start in the snapshot before the change, the text it
// removed and the text it put in.
namespace QuaneniaSoftware.Text
{
    internal sealed class TextChangeRangedOperation : ITextChangeRangedOperation
    {
        internal TextChangeRangedOperation(ITextSnapshot snapshot, int startOffset, string deletedText, string insertedText)
        {
            this.StartOffset = startOffset;
            this.StartPosition = snapshot.OffsetToPosition(startOffset);
            this.DeletedText = deletedText ?? string.Empty;
            this.InsertedText = insertedText ?? string.Empty;
        }

        public int StartOffset { get; private set; }

        public TextPosition StartPosition { get; private set; }

        internal string DeletedText { get; private set; }

        internal string InsertedText { get; private set; }
    }
}
