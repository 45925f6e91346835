// Stand-in for Syncfusion PDF's PdfPageSettings (not served by NuGet): size, orientation and margins of new pages, in points.
namespace Syncfusion.Pdf
{
    public class PdfPageSettings
    {
        public PdfPageSettings()
        {
            Width = 595f;
            Height = 842f;
            Margins = new PdfMargins();
            Margins.All = 40f;
        }

        public float Width { get; set; }

        public float Height { get; set; }

        public PdfPageOrientation Orientation { get; set; }

        public PdfMargins Margins { get; }

        public void SetMargins(float left, float top, float right, float bottom)
        {
            Margins.Left = left;
            Margins.Top = top;
            Margins.Right = right;
            Margins.Bottom = bottom;
        }

        public void SetMargins(float all)
        {
            Margins.All = all;
        }

        /// <summary>Width of a new page after the orientation is applied.</summary>
        internal float ActualWidth => (Orientation == PdfPageOrientation.Landscape) == (Width >= Height) ? Width : Height;

        internal float ActualHeight => (Orientation == PdfPageOrientation.Landscape) == (Width >= Height) ? Height : Width;
    }
}
