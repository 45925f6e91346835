// Stand-in for the Quanenia framework's ITextChange (not served by NuGet): one change of a document's
// text; Source is the view that made it, or null for a change made by code. Type tells a line break
// typed with Enter from other changes, IsUndo/IsRedo tell a change made by the view's undo or redo
// key, and Operations are the replacements the change is made of, in the snapshot before it.
using System.Collections.Generic;
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public interface ITextChange
    {
        object Source { get; }

        int Offset { get; }

        string DeletedText { get; }

        string InsertedText { get; }

        TextChangeTypes Type { get; }

        bool IsUndo { get; }

        bool IsRedo { get; }

        IReadOnlyList<ITextChangeRangedOperation> Operations { get; }

        void InsertText(int offset, string text);

        void ReplaceText(TextRange textRange, string text);

        void Apply();
    }
}
