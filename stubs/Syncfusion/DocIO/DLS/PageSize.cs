// Stand-in for Syncfusion DocIO's PageSize (not served by NuGet): standard paper sizes in points.
using System.Drawing;

namespace Syncfusion.DocIO.DLS
{
    public static class PageSize
    {
        public static readonly SizeF A3 = new SizeF(842f, 1190f);

        public static readonly SizeF A4 = new SizeF(595f, 842f);

        public static readonly SizeF Letter = new SizeF(612f, 792f);

        public static readonly SizeF Legal = new SizeF(612f, 1008f);
    }
}
