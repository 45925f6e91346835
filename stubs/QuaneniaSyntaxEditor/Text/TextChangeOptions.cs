// Stand-in for the syntax-editor framework's TextChangeOptions: only the members the project calls.
namespace QuaneniaSoftware.Text
{
    public class TextChangeOptions : ITextChangeOptions
    {
        /// <summary>Gets or sets how the offsets of a change's operations are read (see <see cref="TextChangeOffsetDelta"/>).</summary>
        public TextChangeOffsetDelta OffsetDelta { get; set; }

        /// <summary>Gets or sets whether an editor showing the document keeps its selection's offsets when the change is applied.</summary>
        public bool RetainSelection { get; set; }
    }
}
