// Stand-in for the Quanenia framework's IParseData (not served by NuGet): the result of a parse.
namespace QuaneniaSoftware.Text.Parsing
{
    public interface IParseData
    {
    }
}
