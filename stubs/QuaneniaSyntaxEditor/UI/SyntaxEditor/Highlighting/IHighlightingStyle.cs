// Stand-in for the syntax-editor framework's IHighlightingStyle: only the members the project calls.
// A highlighting style is what a registry keeps for one classification type; its colours live in the
// registry's palettes under the type's key.
namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting
{
    public interface IHighlightingStyle
    {
    }
}
