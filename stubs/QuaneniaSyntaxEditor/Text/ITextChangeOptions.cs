// Stand-in for the Quanenia framework's ITextChangeOptions (not served by NuGet): options of a text
// change (see TextChangeOptions); the range line commenter applies its changes by replacing the
// document's text and reads none of them.
namespace QuaneniaSoftware.Text
{
    public interface ITextChangeOptions
    {
    }
}
