// Stand-in for the syntax-editor framework's ICodeDocumentTaggerProvider (not served by NuGet): only the
// members this product calls. Hands out the tagger a document should use for a tag type.
namespace QuaneniaSoftware.Text.Tagging
{
    public interface ICodeDocumentTaggerProvider
    {
        ITagger<T> GetTagger<T>(ICodeDocument document) where T : ITag;
    }
}
