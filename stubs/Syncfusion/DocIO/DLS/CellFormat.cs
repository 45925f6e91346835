// Stand-in for Syncfusion DocIO's CellFormat (not served by NuGet): the format of a table cell.
using System.Drawing;

namespace Syncfusion.DocIO.DLS
{
    public class CellFormat
    {
        public CellFormat()
        {
            Borders = new Borders();
            Paddings = new Paddings();
        }

        public Borders Borders { get; private set; }

        public Paddings Paddings { get; private set; }

        public Color BackColor { get; set; } = Color.Empty;

        public VerticalAlignment VerticalAlignment { get; set; }

        public TextDirection TextDirection { get; set; }

        public CellMerge HorizontalMerge { get; set; }

        public bool TextWrap { get; set; } = true;

        internal CellFormat Clone()
        {
            var copy = (CellFormat)MemberwiseClone();
            copy.Borders = Borders.Clone();
            copy.Paddings = Paddings.Clone();
            return copy;
        }
    }
}
