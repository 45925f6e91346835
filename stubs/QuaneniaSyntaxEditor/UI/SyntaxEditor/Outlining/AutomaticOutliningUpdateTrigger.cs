// Stand-in for the syntax-editor framework's AutomaticOutliningUpdateTrigger (not served by NuGet): only
// the members this product calls. When an outliner's nodes are refreshed.
namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Outlining
{
    public enum AutomaticOutliningUpdateTrigger
    {
        ParseDataChanged
    }
}
