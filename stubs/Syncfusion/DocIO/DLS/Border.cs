// Stand-in for Syncfusion DocIO's Border (not served by NuGet): one border line.
using System.Drawing;

namespace Syncfusion.DocIO.DLS
{
    public class Border
    {
        public BorderStyle BorderType { get; set; }

        public Color Color { get; set; } = Color.Black;

        /// <summary>Line width in points.</summary>
        public float LineWidth { get; set; }

        public bool Shadow { get; set; }

        internal Border Clone()
        {
            return (Border)MemberwiseClone();
        }
    }
}
