// Stand-in for the Quanenia framework's IEditorView (not served by NuGet): a view of the editor's
// document with its selection; InsertSurroundingText puts text before and after the selection.
using QuaneniaSoftware.Text;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public interface IEditorView
    {
        SyntaxEditor SyntaxEditor { get; }

        ITextSnapshot CurrentSnapshot { get; }

        IEditorViewSelection Selection { get; }

        IEditorViewIntelliPrompt IntelliPrompt { get; }

        void InsertSurroundingText(string textBefore, string textAfter);
    }
}
