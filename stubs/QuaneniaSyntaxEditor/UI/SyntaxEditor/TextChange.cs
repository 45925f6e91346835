// Stand-in for the Quanenia framework's text change (not served by NuGet).
namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    internal sealed class TextChange : ITextChange
    {
        internal TextChange(object source, int offset, string deletedText, string insertedText)
        {
            this.Source = source;
            this.Offset = offset;
            this.DeletedText = deletedText;
            this.InsertedText = insertedText;
        }

        public object Source { get; private set; }

        public int Offset { get; private set; }

        public string DeletedText { get; private set; }

        public string InsertedText { get; private set; }
    }
}
