/*
 * Measures text for a grid layouter with the GDI-based TextRenderer. The width is limited to the
 * given column width, or left unbounded, and word wrapping is optional.
 */
using System.Drawing;
using System.Windows.Forms;
using AlfaCore;

namespace BellaTra
{
    public class AlfaGridDataSetLayouter : AlfaDataSetLayouter
    {
        public AlfaGridDataSetLayouter(AlfaDataSet aDS) : base(aDS)
        {
        }

        protected override Size MeasureText(Graphics g, string aStr, Font aFont, int aWidth, bool bWordBreak)
        {
	        Size measureSize = Size.Empty;
	        measureSize.Width = aWidth;
	        // A non-positive width means no limit, so both dimensions become int.MaxValue. With a
	        // positive width the proposed height stays 0.
	        if (aWidth <= 0) 
                measureSize = new Size(int.MaxValue, int.MaxValue);
	        
            TextFormatFlags flags = TextFormatFlags.NoPrefix
		        | TextFormatFlags.NoPadding;
	        if (bWordBreak) 
                flags |= TextFormatFlags.WordBreak;

            measureSize = TextRenderer.MeasureText(g, aStr, aFont, measureSize,
		        flags);

            return measureSize;
        }

    }
}
