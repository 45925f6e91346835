// Stand-in for Syncfusion DocIO's Paddings (not served by NuGet): inner spacing of a cell in points.
namespace Syncfusion.DocIO.DLS
{
    public class Paddings
    {
        public float Left { get; set; } = 5.4f;

        public float Right { get; set; } = 5.4f;

        public float Top { get; set; }

        public float Bottom { get; set; }

        public float All
        {
            set
            {
                Left = value;
                Right = value;
                Top = value;
                Bottom = value;
            }
        }

        internal Paddings Clone()
        {
            return (Paddings)MemberwiseClone();
        }
    }
}
