// Stand-in for the Quanenia framework's IEditorDocumentTextChangeEventSink (not served by NuGet): a
// language that implements it is told by the SyntaxEditor before and after each text change.
namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public interface IEditorDocumentTextChangeEventSink
    {
        void NotifyDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e);

        void NotifyDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e);
    }
}
