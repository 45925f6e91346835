// Stand-in for Syncfusion DocIO's RowFormat (not served by NuGet): borders and paddings of a table or row.
using System.Drawing;

namespace Syncfusion.DocIO.DLS
{
    public class RowFormat
    {
        public RowFormat()
        {
            Borders = new Borders();
            Paddings = new Paddings();
        }

        public Borders Borders { get; private set; }

        public Paddings Paddings { get; private set; }

        public Color BackColor { get; set; } = Color.Empty;

        /// <summary>Space between cells in points.</summary>
        public float CellSpacing { get; set; }

        /// <summary>When true the column widths follow the content instead of staying fixed.</summary>
        public bool IsAutoResized { get; set; }

        internal RowFormat Clone()
        {
            var copy = (RowFormat)MemberwiseClone();
            copy.Borders = Borders.Clone();
            copy.Paddings = Paddings.Clone();
            return copy;
        }
    }
}
