// Stand-in for the syntax-editor framework's ITag (not served by NuGet): only the members this product
// calls. The common base of the tags a tagger attaches to ranges of text.
namespace QuaneniaSoftware.Text.Tagging
{
    public interface ITag
    {
    }
}
