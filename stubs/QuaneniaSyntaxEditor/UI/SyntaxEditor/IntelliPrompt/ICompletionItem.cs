// Stand-in for the syntax-editor framework's ICompletionItem (not served by NuGet): only the members this product calls.
// One entry of a completion list: the text shown and the text put before the caret on commit.
namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt
{
    public interface ICompletionItem
    {
        string Text { get; }

        string AutoCompletePreText { get; }

        string AutoCompletePostText { get; }
    }
}
