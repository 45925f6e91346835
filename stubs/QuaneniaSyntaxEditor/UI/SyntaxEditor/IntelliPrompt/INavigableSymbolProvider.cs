// Stand-in for the syntax-editor framework's INavigableSymbolProvider (not served by NuGet): only the members this product calls.
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt
{
    public interface INavigableSymbolProvider
    {
        INavigableSymbolSet GetSymbols(INavigableRequestContext context, TextSnapshotOffset snapshotOffset, INavigableSymbol parentSymbol);
    }
}
