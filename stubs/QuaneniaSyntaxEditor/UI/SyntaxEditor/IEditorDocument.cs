// Stand-in for the Quanenia framework's IEditorDocument (not served by NuGet): the document a
// SyntaxEditor shows.
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public interface IEditorDocument : ICodeDocument
    {
    }
}
