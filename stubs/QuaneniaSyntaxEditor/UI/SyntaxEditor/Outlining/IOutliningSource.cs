// Stand-in for the syntax-editor framework's IOutliningSource (not served by NuGet): only the members
// this product calls. The foldable ranges an outliner found in one snapshot.
using System.Collections.Generic;
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Outlining
{
    public interface IOutliningSource
    {
        ITextSnapshot Snapshot { get; }

        IEnumerable<IOutliningNode> Nodes { get; }
    }
}
