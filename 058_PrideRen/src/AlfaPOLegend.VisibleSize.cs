using System.Drawing;

namespace PrideRen
{
    public partial class AlfaPOLegend
    {
        /// <summary>
        /// The size the legend is shown in; the rest scrolls. 0 in a dimension shows the legend's
        /// own measure there.
        /// </summary>
        public Size VisibleSize { get; set; }

        private void ApplyVisibleSize(OutlineControl table)
        {
            if (VisibleSize.Width <= 0 && VisibleSize.Height <= 0)
                return;
            table.Style["display"] = "block";
            table.Style["overflow"] = "auto";
            if (VisibleSize.Width > 0)
                table.WidthPx = VisibleSize.Width;
            if (VisibleSize.Height > 0)
                table.HeightPx = VisibleSize.Height;
        }
    }
}
