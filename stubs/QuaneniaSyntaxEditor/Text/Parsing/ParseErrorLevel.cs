// Stand-in for the Quanenia framework's ParseErrorLevel (not served by NuGet).
namespace QuaneniaSoftware.Text.Parsing
{
    public enum ParseErrorLevel
    {
        Error,
        Warning,
        Information
    }
}
