/*
 * Measures text with a Graphics over a small bitmap. One such Graphics is created lazily for each
 * async flow and stored in AsyncLocal fields. The class is static in use, since its constructor is
 * private. One MeasureText overload wraps text at a width using a typographic format and adds
 * optional padding. The other measures a single line using the caller's format. Both round the
 * size up, and both return the passed size unchanged when no Graphics is available.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Threading;

namespace QuanoLix
{
	public class AlfaTextRenderer
    {
        /// <summary>
        /// AsyncLocal gives each async flow its own Graphics and bitmap, so GDI+ objects are not
        /// shared between concurrent flows.
        /// </summary>
        private static AsyncLocal<Graphics> mGraphics = new AsyncLocal<Graphics>();
        private static AsyncLocal<Bitmap> mBitmap = new AsyncLocal<Bitmap>();

        static AlfaTextRenderer()
        {
        }

        private AlfaTextRenderer()
        {
        }

        public static Graphics MeasurementGraphics
        {
            get
            {
                if (mGraphics.Value == null)
                {
                    mBitmap.Value = new Bitmap(10, 10);

                    var graphics = Graphics.FromImage(mBitmap.Value);
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    // This hint differs from the ClearTypeGridFit hint TextMeasuring uses, so the
                    // two classes can report different sizes for the same text.
                    graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;

                    mGraphics.Value = graphics;
                }

                return mGraphics.Value;
            }
        }

		public static Size MeasureText(string aText, Font aFont, Size aSize, bool bWordBreak, bool bPadding = true)
		{
			StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
			if (!bWordBreak)
			{
				format.FormatFlags |= StringFormatFlags.NoWrap;
			}

			Graphics graphics = MeasurementGraphics;
			if (graphics != null)
			{
				SizeF textSize = graphics.MeasureString(aText, aFont, aSize.Width, format);
				if (bPadding)
				{
					// The padding is Height/6 + Height/4, which is 5/12 of the font height. For
					// Height 24 that gives 4 + 6 = 10 units, added before rounding up.
					float textPadding = ((aFont.Height / 6.0f) + (aFont.Height / 4.0f));
					textSize.Width += textPadding;
				}

				textSize.Width = (float)System.Math.Ceiling(textSize.Width);
				textSize.Height = (float)System.Math.Ceiling(textSize.Height);

				aSize = textSize.ToSize();
			}

			// The format is a clone, so disposing it leaves the shared GenericTypographic instance
			// untouched.
			format.Dispose();
			return aSize;
		}

		public static Size MeasureText(string aText, Font aFont, Size aSize, StringFormat aFormat)
		{
			Graphics graphics = MeasurementGraphics;
			if (graphics != null)
			{
				int charsFitted, linesFitted;
				// The area is one line tall at the given width. The caller's format is used as
				// passed and is not disposed, and the fitted counts are discarded.
				SizeF layoutArea = new SizeF(aSize.Width, aFont.Height + 1);
				SizeF textSize = graphics.MeasureString(aText, aFont, layoutArea, aFormat, out charsFitted, out linesFitted);

				textSize.Width = (float)System.Math.Ceiling(textSize.Width);
				textSize.Height = (float)System.Math.Ceiling(textSize.Height);

				aSize = textSize.ToSize();
			}

			return aSize;
		}
	}
}
