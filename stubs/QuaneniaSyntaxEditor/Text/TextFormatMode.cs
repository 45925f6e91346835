// Stand-in for the syntax-editor framework's TextFormatMode (not served by NuGet): only the members this product calls.
namespace QuaneniaSoftware.Text
{
    public enum TextFormatMode
    {
        Selection,
        Document,
    }
}
