// Stand-in for the syntax-editor framework's INavigableSymbol (not served by NuGet): only the members this product calls.
// A symbol shown in the navigable symbol selector: its range, where the caret goes, its level and its tip.
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt
{
    public interface INavigableSymbol
    {
        IContentProvider ContentProvider { get; }

        int HierarchyLevel { get; }

        TextSnapshotOffset? NavigationSnapshotOffset { get; }

        TextSnapshotRange SnapshotRange { get; }
    }
}
