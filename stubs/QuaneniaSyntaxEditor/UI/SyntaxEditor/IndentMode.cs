// Stand-in for the syntax-editor framework's IndentMode (not served by NuGet): only the members this product calls.
namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public enum IndentMode
    {
        None,
        Block,
        Smart,
    }
}
