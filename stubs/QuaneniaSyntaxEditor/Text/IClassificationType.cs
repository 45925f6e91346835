// Stand-in for the syntax-editor framework's IClassificationType (not served by NuGet): only the members
// this product calls. A classification type names a kind of text (XML name, comment ...) by a key.
namespace QuaneniaSoftware.Text
{
    public interface IClassificationType
    {
        string Key { get; }

        string Description { get; }
    }
}
