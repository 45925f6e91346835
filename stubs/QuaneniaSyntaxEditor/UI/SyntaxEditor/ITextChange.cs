// Stand-in for the Quanenia framework's ITextChange (not served by NuGet): one change of a document's
// text; Source is the view that made it, or null for a change made by code.
namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public interface ITextChange
    {
        object Source { get; }

        int Offset { get; }

        string DeletedText { get; }

        string InsertedText { get; }
    }
}
