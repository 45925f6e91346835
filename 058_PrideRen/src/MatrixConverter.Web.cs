using System.Drawing;

namespace PrideRen
{
    public partial class MatrixConverter
    {
        /// <summary>
        /// The classic web client's panes, drawn from the matrix in pane coordinates (after
        /// AlfaMatrix.CreateWebLayout) at its current scroll position, as the fixed forms of
        /// GetWebImage: the header corner, a strip of the fixed rows aWidth wide, a strip of the
        /// fixed columns aHeight high, and a page of the scrollable content. The fixed panes are one
        /// pixel wider/higher than FixedWidth/FixedHeight, as the control docks them.
        /// </summary>
        public Bitmap GetFixedCellsBitmap()
        {
            return GetPaneBitmap(new Size(matrix.FixedWidth + 1, matrix.FixedHeight + 1), true, true);
        }

        public Bitmap GetFixedRowsBitmap(int aWidth)
        {
            return GetPaneBitmap(new Size(aWidth, matrix.FixedHeight + 1), true, false);
        }

        public Bitmap GetFixedColumnsBitmap(int aHeight)
        {
            return GetPaneBitmap(new Size(matrix.FixedWidth + 1, aHeight), false, true);
        }

        public Bitmap GetContentBitmap(Size aSize)
        {
            return GetPaneBitmap(aSize, false, false);
        }

        /// <summary>Null for an empty size.</summary>
        private Bitmap GetPaneBitmap(Size aSize, bool bFixedRows, bool bFixedCols)
        {
            if (aSize.Width <= 0 || aSize.Height <= 0)
            {   return null;
            }
            Bitmap img = new Bitmap(aSize.Width, aSize.Height);
            using (Graphics g = Graphics.FromImage(img))
            {
                Rectangle rect = new Rectangle(0, 0, aSize.Width, aSize.Height);
                using (SolidBrush b = new SolidBrush(BackColor))
                {   g.FillRectangle(b, rect);
                }
                g.SetClip(rect);
                DrawRegion(g, bFixedRows, bFixedCols);
            }
            return img;
        }
    }
}
