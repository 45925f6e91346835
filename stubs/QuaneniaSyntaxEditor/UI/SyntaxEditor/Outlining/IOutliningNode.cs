// Stand-in for the Quanenia framework's IOutliningNode (not served by NuGet): one foldable range.
using QuaneniaSoftware.Text;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Outlining.Implementation;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Outlining
{
    public interface IOutliningNode
    {
        OutliningNodeDefinition Definition { get; }

        TextSnapshotRange SnapshotRange { get; }

        bool IsCollapsed { get; set; }
    }
}
