// Stand-in for the syntax-editor framework's NavigableRequestContexts (not served by NuGet): only the members this product calls.
// The single instances that name each requester, compared by reference.
namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt
{
    public static class NavigableRequestContexts
    {
        public static readonly INavigableRequestContext NavigableSymbolSelector = new RequestContext("NavigableSymbolSelector");

        private sealed class RequestContext : INavigableRequestContext
        {
            public RequestContext(string key)
            {
                this.Key = key;
            }

            public string Key { get; private set; }

            public override string ToString()
            {
                return this.Key;
            }
        }
    }
}
