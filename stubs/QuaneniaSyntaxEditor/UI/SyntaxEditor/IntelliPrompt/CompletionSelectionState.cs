// Stand-in for the syntax-editor framework's CompletionSelectionState (not served by NuGet): only the members this product calls.
namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt
{
    public enum CompletionSelectionState
    {
        /// <summary>The item matches what was typed and is committed by default.</summary>
        Default,

        /// <summary>The item is only a partial match and is not committed by default.</summary>
        Partial,
    }
}
