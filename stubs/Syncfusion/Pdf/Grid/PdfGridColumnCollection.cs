// Stand-in for Syncfusion PDF's PdfGridColumnCollection (not served by NuGet): the number of columns of a grid.
namespace Syncfusion.Pdf.Grid
{
    public class PdfGridColumnCollection
    {
        public int Count { get; private set; }

        public void Add(int count)
        {
            Count += count;
        }
    }
}
