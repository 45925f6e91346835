// Stand-in for the syntax-editor framework's CompletionSelection (not served by NuGet): only the members this product calls.
namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt
{
    public class CompletionSelection
    {
        public CompletionSelection(ICompletionItem item, CompletionSelectionState state)
        {
            this.Item = item;
            this.State = state;
        }

        public ICompletionItem Item { get; private set; }

        public CompletionSelectionState State { get; private set; }
    }
}
