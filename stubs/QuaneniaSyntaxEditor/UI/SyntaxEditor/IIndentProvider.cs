// Stand-in for the syntax-editor framework's IIndentProvider (not served by NuGet): only the members this product calls.
// Tells how far a new line is indented.
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public interface IIndentProvider
    {
        IndentMode Mode { get; }

        int GetIndentAmount(TextSnapshotOffset snapshotOffset, int defaultAmount);
    }
}
