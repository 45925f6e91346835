// Stand-in for Aspose.Words.DocumentBuilder (paid licence, not to use): only the document it works on.
namespace Aspose.Words
{
    public class DocumentBuilder
    {
        public DocumentBuilder() : this(new Document())
        {
        }

        public DocumentBuilder(Document doc)
        {
            Document = doc;
        }

        public Document Document { get; }

        public void Writeln(string text) => Document.Paragraphs.Add(text ?? string.Empty);
    }
}
