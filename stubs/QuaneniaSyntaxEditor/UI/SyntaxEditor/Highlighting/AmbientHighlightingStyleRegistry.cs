// Stand-in for the syntax-editor framework's AmbientHighlightingStyleRegistry: only the members the
// project calls. The one registry shared by everything that is given no registry of its own.
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting.Implementation;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting
{
    public static class AmbientHighlightingStyleRegistry
    {
        private static readonly IHighlightingStyleRegistry instance = new HighlightingStyleRegistry();

        public static IHighlightingStyleRegistry Instance
        {
            get { return instance; }
        }
    }
}
