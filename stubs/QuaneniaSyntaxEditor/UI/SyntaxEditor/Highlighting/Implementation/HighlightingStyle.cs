// Stand-in for the syntax-editor framework's HighlightingStyle: only the members the project calls.
namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting.Implementation
{
    public class HighlightingStyle : IHighlightingStyle
    {
    }
}
