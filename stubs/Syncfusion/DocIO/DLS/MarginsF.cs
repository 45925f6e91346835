// Stand-in for Syncfusion DocIO's MarginsF (not served by NuGet): page margins in points.
namespace Syncfusion.DocIO.DLS
{
    public class MarginsF
    {
        public MarginsF()
        {
        }

        public MarginsF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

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
    }
}
