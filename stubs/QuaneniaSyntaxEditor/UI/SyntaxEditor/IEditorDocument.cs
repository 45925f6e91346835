// Stand-in for the Quanenia framework's IEditorDocument (not served by NuGet): the document a
// SyntaxEditor shows; a read-only document takes no edits from the editor's text box.
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public interface IEditorDocument : ICodeDocument
    {
        bool IsReadOnly { get; }
    }
}
