// Stand-in for the syntax-editor framework's IEditorViewIntelliPrompt (not served by NuGet): only the members this product calls.
// The IntelliPrompt of one view. The stand-in editor draws no popups, so a request only raises
// CompletionRequested for a host that shows its own list.
using System;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt
{
    public interface IEditorViewIntelliPrompt
    {
        event EventHandler CompletionRequested;

        bool RequestCompletionSession();
    }
}
