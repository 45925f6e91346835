// Stand-in for the Quanenia framework's EditorDocument (not served by NuGet): the code document of a
// SyntaxEditor.
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public class EditorDocument : CodeDocument, IEditorDocument
    {
    }
}
