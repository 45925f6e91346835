// Stand-in for Syncfusion DocIO's WPageSetup (not served by NuGet): page size, orientation and
// margins of a section, in points; only the members this product calls.
using System.Drawing;

namespace Syncfusion.DocIO.DLS
{
    public class WPageSetup
    {
        private PageOrientation orientation = PageOrientation.Portrait;

        public WPageSetup()
        {
            PageSize = DLS.PageSize.A4;
            Margins = new MarginsF(72f, 72f, 72f, 72f);
        }

        public SizeF PageSize { get; set; }

        public MarginsF Margins { get; set; }

        /// <summary>Changing the orientation swaps the width and height of the page.</summary>
        public PageOrientation Orientation
        {
            get => orientation;
            set
            {
                if (value == orientation)
                {
                    return;
                }
                orientation = value;
                bool wide = PageSize.Width > PageSize.Height;
                if ((value == PageOrientation.Landscape) != wide)
                {
                    PageSize = new SizeF(PageSize.Height, PageSize.Width);
                }
            }
        }

        /// <summary>The width between the left and right margins.</summary>
        public float ClientWidth => PageSize.Width - Margins.Left - Margins.Right;

        internal void CopyFrom(WPageSetup other)
        {
            PageSize = other.PageSize;
            orientation = other.orientation;
            Margins = new MarginsF(other.Margins.Left, other.Margins.Top, other.Margins.Right, other.Margins.Bottom);
        }
    }
}
