// Stand-in for the syntax-editor framework's ITagger<T> (not served by NuGet): only the members this
// product calls. Something that provides tags of type T for the text of a document.
namespace QuaneniaSoftware.Text.Tagging
{
    public interface ITagger<T> where T : ITag
    {
        ICodeDocument Document { get; }
    }
}
