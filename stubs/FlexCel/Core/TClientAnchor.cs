// Stand-in for FlexCel's TClientAnchor (not served by NuGet): only the members this product calls.
// Places a picture: its top-left cell (1-based), an offset in pixels into that cell, and its size in pixels.
using FlexCel.XlsAdapter;

namespace FlexCel.Core
{
    public class TClientAnchor
    {
        public TClientAnchor(TFlxAnchorType anAnchorType, int aRow1, int aDy1Pix, int aCol1, int aDx1Pix,
            int aHeightPix, int aWidthPix, XlsFile aWorkbook)
        {
            AnchorType = anAnchorType;
            Row1 = aRow1;
            Dy1Pix = aDy1Pix;
            Col1 = aCol1;
            Dx1Pix = aDx1Pix;
            HeightPix = aHeightPix;
            WidthPix = aWidthPix;
        }

        internal TFlxAnchorType AnchorType { get; }
        internal int Row1 { get; set; }
        internal int Dy1Pix { get; }
        internal int Col1 { get; }
        internal int Dx1Pix { get; }
        internal int HeightPix { get; }
        internal int WidthPix { get; }
    }
}
