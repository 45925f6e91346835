// Stand-in for the syntax-editor framework's NavigableSymbol (not served by NuGet): only the members this product calls.
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class NavigableSymbol : INavigableSymbol
    {
        public IContentProvider ContentProvider { get; set; }

        public int HierarchyLevel { get; set; }

        public TextSnapshotOffset? NavigationSnapshotOffset { get; set; }

        public TextSnapshotRange SnapshotRange { get; set; }

        public override string ToString()
        {
            object content = this.ContentProvider != null ? this.ContentProvider.GetContent() : null;
            return content != null ? content.ToString() : string.Empty;
        }
    }
}
