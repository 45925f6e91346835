// Stand-in for the syntax-editor framework's TextChangeOffsetDelta: only the members the project calls.
namespace QuaneniaSoftware.Text
{
    public enum TextChangeOffsetDelta
    {
        /// <summary>Each operation's offset is read in the text as the earlier operations left it.</summary>
        None,

        /// <summary>
        /// Each operation's offset is read in the snapshot the change was made from, and is moved by the
        /// length changes of the earlier operations that start at or before it.
        /// </summary>
        SequentialOnly,
    }
}
