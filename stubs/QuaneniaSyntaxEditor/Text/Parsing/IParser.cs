// Stand-in for the Quanenia framework's IParser (not served by NuGet): the service a language registers
// to turn a snapshot into parse data.
namespace QuaneniaSoftware.Text.Parsing
{
    public interface IParser
    {
        IParseData Parse(IParseRequest request);
    }
}
