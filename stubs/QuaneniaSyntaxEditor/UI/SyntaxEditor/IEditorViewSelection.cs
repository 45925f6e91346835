// Stand-in for the Quanenia framework's IEditorViewSelection (not served by NuGet): the selection of a
// view; setting StartPosition moves the caret there.
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public interface IEditorViewSelection
    {
        TextPosition StartPosition { get; set; }

        TextPosition EndPosition { get; }
    }
}
