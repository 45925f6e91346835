// Stand-in for the syntax-editor framework's INavigableSymbolSet (not served by NuGet): only the members this product calls.
// The symbols a provider returns; IsPartial tells that only some of the document's symbols are listed.
using System.Collections.Generic;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt
{
    public interface INavigableSymbolSet : IEnumerable<INavigableSymbol>
    {
        bool IsPartial { get; }
    }
}
