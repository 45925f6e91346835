/*
 * A panel that paints itself. OnPaint clears to BackColor, then tiles an optional gradient strip
 * inside the frame, then draws an optional image shifted by Padding and ImageOffset and clipped to
 * the area being repainted, and then draws up to four one-pixel border lines. The borders are
 * inset by the sides of an AlfaFramePadding, and a side with a negative value is not drawn. On
 * resize, the panel repaints only the strips uncovered by growth. Because AlfaFramePadding is a
 * struct, Frame returns a copy, so to change one side you assign a whole new value to Frame.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
	/// <summary>
	/// Summary description for AlfaDecorPanel.
	/// </summary>
    public class AlfaDecorPanel30 : Panel
    {
        //=====================================================================
        protected Pen pen;
        protected Image image;
        protected Bitmap gradientStrip;
        protected Point imageOffset;
        /// <summary>
        /// Field initializers run before the constructor body, so the pen created there starts with
        /// this color.
        /// </summary>
        protected Color borderColor = ColorTranslator.FromHtml("#708897");
        /// <summary>
        /// The default of 0 on every side draws all four borders on the outermost pixels.
        /// </summary>
        protected AlfaFramePadding frame = new AlfaFramePadding(0);
        /// <summary>
        /// The size seen at the last resize, starting at 0, so the resize handler can tell how far
        /// the panel grew.
        /// </summary>
        protected int internWidth;
        protected int internHeight;
        private System.Windows.Forms.ToolTip toolTip;

        //=====================================================================
        public AlfaDecorPanel30()
        {
            toolTip = new System.Windows.Forms.ToolTip();
            // Double buffering, together with the full Clear in OnPaint, keeps repaints from
            // flickering.
            this.DoubleBuffered = true;
            this.BorderStyle = BorderStyle.None;
            pen = new Pen( borderColor );
            this.Resize += new EventHandler(OnResizeDecorPanel);
        }
        
        //=====================================================================
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the pen and tooltip, which the panel created itself, are disposed; Image
                // and GradientStrip are not.
                if (pen != null) pen.Dispose();
                if (toolTip != null)
                {
                    toolTip.RemoveAll();
                    toolTip.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        //===========================================================================
        public System.Windows.Forms.ToolTip ToolTip
        {
            get { return toolTip; }
        }
        
        //===========================================================================
        public Point ImageOffset
        {
            get { return imageOffset; }
            set { imageOffset = value; }
        }

        //=====================================================================
        public Bitmap GradientStrip
        {
            get { return gradientStrip; }
            set { gradientStrip = value; }
        }

        //=====================================================================
        public AlfaFramePadding Frame
        {
            get {return frame; }
            set { frame = value; }
        }
        
        //=====================================================================
        public Image Image
        {
            get { return image; }
            set { image = value; }
        }
        
        //=====================================================================
        public Color BorderColor
        {
            get { return borderColor; }
            set 
            { 
                // The pen is updated too, because borders are drawn with the pen and not read from
                // this field.
                borderColor = value;
                this.pen.Color = value; 
            }
        }

        //=====================================================================
        protected override void OnPaint( PaintEventArgs e )
        {
            base.OnPaint (e);

            e.Graphics.Clear( BackColor );

            // Fill with gradient
            if( gradientStrip != null )
            {
                TextureBrush brush = new TextureBrush( gradientStrip );
                // Moving the texture down by frame.Top makes the strip's first row line up with
                // the top border.
                brush.TranslateTransform(0, frame.Top);
                // The fill starts no further left than the left inset, and no further left than
                // the repainted area.
                int x = Math.Max(frame.Left, e.ClipRectangle.Left);
                // Width subtracts the sum of Right and Left; with Left 2 and Right 5 a 100
                // px panel gives 93.
                int width = Math.Min(e.ClipRectangle.Width, Width - (frame.Right + frame.Left));
                Rectangle rect = new Rectangle( x, frame.Top, width, Height - ( frame.Bottom + frame.Top) );
                e.Graphics.FillRectangle( brush, rect );
                brush.Dispose();
            }

            // Image
            if( Image != null )
            {
                Rectangle area = e.ClipRectangle;
                // Shifting the source by the padding plus the offset places the image at that
                // point; with Padding.Left 4, ImageOffset.X 6 and a clip starting at x 20, the
                // source starts at x 10.
                area.Offset( -(Padding.Left +imageOffset.X), -(Padding.Top + imageOffset.Y) );
                e.Graphics.DrawImage( image, e.ClipRectangle, area, GraphicsUnit.Pixel );
            }

            // Borders
            if( frame.Top >= 0 )
            {
                // The top line spans from the left inset to the right inset at y = frame.Top; with
                // a width of 100 and every side 2, it runs from x 2 to x 97 at y 2.
                int y = Math.Max(0, frame.Left);
                int x2 = Width - 1;
                if( frame.Right > 0 )
                    x2 -= frame.Right;
                e.Graphics.DrawLine( pen, y, frame.Top, x2, frame.Top );
            }

            if( frame.Bottom >= 0 )
            {
                int x1 = Math.Max(0, frame.Left);
                int x2 = Width - 1;
                if( frame.Right > 0 )
                    x2 -= frame.Right;
                // With a height of 50 and Bottom 2, the bottom line lies at y 47.
                int y = Height - frame.Bottom - 1;
                e.Graphics.DrawLine( pen, x1, y, x2, y );
            }

            // The vertical lines span from the top inset to the bottom inset, so they meet the
            // ends of the horizontal lines.
            if( frame.Left >= 0 )
            {
                int y1 = Math.Max(0, frame.Top);
                int y2 = Height - 1;
                if (frame.Bottom > 0)
                    y2 -= frame.Bottom;
                e.Graphics.DrawLine( pen, frame.Left, y1, frame.Left, y2 );
            }

            if( frame.Right >= 0 )
            {
                int y1 = Math.Max(0, frame.Top);
                int y2 = Height - 1;
                if (frame.Bottom > 0)
                    y2 -= frame.Bottom;
                // The right border is drawn frame.Right columns in from the last column, where the
                // horizontal lines end.
                int x = Width - 1 - frame.Right;
                e.Graphics.DrawLine( pen, x, y1, x, y2 );
            }
        } // end OnPaint

        //=====================================================================
        // addition to avoid repainting not needed parts when resizing
        private void OnResizeDecorPanel(object sender, EventArgs args)
        {
            // Growing from 100 to 150 px wide with frame.Right 2 invalidates from x 97 with width
            // 101, so the old right border is erased and the new one is drawn.
            if (internWidth < Width)
            {
                Invalidate(new Rectangle(internWidth - frame.Right - 1, 0, internWidth + 1, Height));
            }
            if (internHeight < Height)
            {
                // This uses the old width, because internWidth is updated only afterwards.
                Invalidate(new Rectangle(0, internHeight - frame.Bottom - 1, internWidth, internHeight + 1));
            }
            // Recorded after both checks so that the next resize compares against this size.
            internWidth = Width;
            internHeight = Height;
        }
	} // end class AlfaDecorPanel30

	//=========================================================================
	public struct AlfaFramePadding
	{
        private int left;
        private int right;
        private int top;
        private int bottom;
        
        /// <summary>
        /// Gives every side the same inset; a negative value removes all four borders.
        /// </summary>
        public AlfaFramePadding( int all )
		{
			left = all;
			right = all;
			top = all;
			bottom = all;
		}
        
        public AlfaFramePadding( int pxLeft, int pxTop, int pxRight, int pxBottom )
		{
			left = pxLeft;
			right = pxRight;
			top = pxTop;
			bottom = pxBottom;
		}
        
        public int Left
		{
			get{return left;}
			set{left = value;}
		}
        
        public int Right
		{
			get{return right;}
			set{right = value;}
		}
        
        public int Top
		{
			get{return top;}
			set{top = value;}
		}
        
        public int Bottom
		{
			get{return bottom;}
			set{bottom = value;}
		}
	} // end struct AlfaFramePadding
} // end namespace
