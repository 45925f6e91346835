// Stand-in for the syntax-editor framework's IOutliner (not served by NuGet): only the members this
// product calls. Finds the foldable ranges of a snapshot.
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Outlining
{
    public interface IOutliner
    {
        IOutliningSource GetOutliningSource(ITextSnapshot snapshot);

        AutomaticOutliningUpdateTrigger UpdateTrigger { get; }
    }
}
