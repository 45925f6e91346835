// Stand-in for the syntax-editor framework's IHighlightingStyleRegistry: only the members the project
// calls. The registry maps classification types (by key) to highlighting styles and keeps a light, a
// dark and a current colour palette.
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting
{
    public interface IHighlightingStyleRegistry
    {
        HighlightingColorPalette CurrentColorPalette { get; }

        HighlightingColorPalette DarkColorPalette { get; }

        HighlightingColorPalette LightColorPalette { get; }

        IClassificationType GetClassificationType(string key);

        IHighlightingStyle GetHighlightingStyle(IClassificationType classificationType);

        void Register(IClassificationType classificationType, IHighlightingStyle style);
    }
}
