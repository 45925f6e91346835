// Stand-in for the syntax-editor framework's IContentProvider (not served by NuGet): only the members this product calls.
// Builds the content of a tip or popup on demand.
namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt
{
    public interface IContentProvider
    {
        object GetContent();
    }
}
