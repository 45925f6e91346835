// Stand-in for Syncfusion PDF's PdfPageOrientation (not served by NuGet).
namespace Syncfusion.Pdf
{
    public enum PdfPageOrientation
    {
        Portrait,
        Landscape
    }
}
