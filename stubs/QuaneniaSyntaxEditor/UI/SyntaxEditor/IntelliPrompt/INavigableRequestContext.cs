// Stand-in for the syntax-editor framework's INavigableRequestContext (not served by NuGet): only the members this product calls.
// Names who asks for navigable symbols; the known requesters are in NavigableRequestContexts.
namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt
{
    public interface INavigableRequestContext
    {
        string Key { get; }
    }
}
