// Stand-in for Syncfusion DocIO's IStyle (not served by NuGet): only the members this product calls.
namespace Syncfusion.DocIO.DLS
{
    public interface IStyle
    {
        string Name { get; }
    }
}
