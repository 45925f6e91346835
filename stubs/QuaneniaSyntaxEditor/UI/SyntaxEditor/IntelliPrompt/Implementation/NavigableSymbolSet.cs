// Stand-in for the syntax-editor framework's NavigableSymbolSet (not served by NuGet): only the members this product calls.
// A null list gives an empty set.
using System.Collections;
using System.Collections.Generic;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class NavigableSymbolSet : INavigableSymbolSet
    {
        private readonly List<INavigableSymbol> symbols;

        public NavigableSymbolSet(IEnumerable<INavigableSymbol> symbols)
        {
            this.symbols = symbols != null ? new List<INavigableSymbol>(symbols) : new List<INavigableSymbol>();
        }

        public bool IsPartial { get; set; }

        public int Count
        {
            get { return this.symbols.Count; }
        }

        public IEnumerator<INavigableSymbol> GetEnumerator()
        {
            return this.symbols.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
