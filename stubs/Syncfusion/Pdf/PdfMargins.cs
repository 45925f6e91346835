// Stand-in for Syncfusion PDF's PdfMargins (not served by NuGet): page margins in points.
namespace Syncfusion.Pdf
{
    public class PdfMargins
    {
        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        public float All
        {
            set
            {
                Left = value;
                Top = value;
                Right = value;
                Bottom = value;
            }
        }

        internal PdfMargins Clone()
        {
            return (PdfMargins)MemberwiseClone();
        }
    }
}
