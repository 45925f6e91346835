// Stand-in for the syntax-editor framework's ITextDocument: only the members the project calls.
// The document a snapshot is a version of: its tab settings, and the text changes that edit it.
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor;

namespace QuaneniaSoftware.Text
{
    public interface ITextDocument
    {
        int TabSize { get; }

        /// <summary>Gets whether indents and typed tabs are made of spaces.</summary>
        bool AutoConvertTabsToSpaces { get; }

        /// <summary>
        /// Returns a text change of the current snapshot: its InsertText/ReplaceText calls collect
        /// operations, and Apply makes them one new snapshot of the document.
        /// </summary>
        ITextChange CreateTextChange(TextChangeTypes type, ITextChangeOptions options);
    }
}
