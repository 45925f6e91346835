/*
 * Holds formatting settings for export: character formatting, page margins and table border
 * appearance. CharacterFormat is a property bag, except that it owns its font: it copies each
 * assigned font, disposes the font it replaces and releases the last one in Dispose. PageMargins
 * stores four edges, derives horizontal and vertical totals, and offers fixed presets for PDF and
 * Word. BorderInfo carries a DocIO table border style with color, width and shadow, and starts as
 * a single black line of width 1.
 */
using System;
using System.Drawing;
using Syncfusion.DocIO.DLS;

namespace AlfaCore.AlfaBinaryExport
{
	/// <summary>
	/// Whoever creates one must dispose it, because it owns the GDI+ Font held in font.
	/// </summary>
	public class CharacterFormat : IDisposable
	{
		private bool allCaps;
		private bool bidi;
		private bool bold;
		private bool boldBidi;
		private float characterSpacing = 0f;
		private bool doubleStrike;
		private bool emboss;
		private bool engrave;
		private Font font;
		private string fontNameBidi;
		/// <summary>
		/// This size is stored apart from font, so changing FontSize does not resize the Font
		/// object, and changing the Font does not update FontSize.
		/// </summary>
		private float fontSize = 10f;
		private float fontSizeBidi;
		private bool hidden;
		/// <summary>
		/// Highlight starts fully transparent (alpha 0), background opaque white and text opaque
		/// black, so an untouched format gives black text on white with no highlight.
		/// </summary>
		private Color highlightColor = Color.FromArgb(0, 0, 0, 0);
		private bool italic;
		private bool italicBidi;
		private bool outLine;
		private float position;
		private bool shadow;
		private bool smallCaps;
		private bool strikeout;
		private SubSuperScript subSuperScript;
		private Color textBackgroundColor = Color.FromArgb(255, 255, 255, 255);
		private Color textColor = Color.FromArgb(255, 0, 0, 0);
		private UnderlineStyle underlineStyle;
		private bool bEnsureTransparent = true;

		public CharacterFormat()
		{
		}

		public bool AllCaps
		{
			get { return allCaps; }
			set { allCaps = value; }
		}
		public bool Bidi
		{
			get { return bidi; }
			set { bidi = value; }
		}
		public bool Bold
		{
			get { return bold; }
			set { bold = value; }
		}
		public bool BoldBidi
		{
			get { return boldBidi; }
			set { boldBidi = value; }
		}
		public float CharacterSpacing
		{
			get { return characterSpacing; }
			set { characterSpacing = value; }
		}
		public bool DoubleStrike
		{
			get { return doubleStrike; }
			set { doubleStrike = value; }
		}
		public bool Emboss
		{
			get { return emboss; }
			set { emboss = value; }
		}
		public bool Engrave
		{
			get { return engrave; }
			set { engrave = value; }
		}
		public Font Font
		{
			get { return font; }
			// Copies family, size, style and unit into a new Font, so the caller keeps its own
			// instance; the previously owned font is disposed only after the swap. The value must
			// not be null.
			set
			{
				Font previous = font;
				font = new Font(
					value.FontFamily, value.Size,
					value.Style, value.Unit);
				if( previous != null )
					previous.Dispose();
			}
		}
		public string FontName
		{
			// Requires a font to be set first, because font starts out null.
			get { return font.Name; }
			// Rebuilds the font only when none exists or the name differs. Without a font it
			// starts at 11 points and the default style; otherwise it keeps the current size in
			// points and style. The bidi font name follows the new name.
			set
			{
				if( font == null || value != font.Name )
				{
					float sizeInPoints = 11;
					FontStyle style = default(FontStyle);
					if( font != null )
					{
						sizeInPoints = font.SizeInPoints;
						style = font.Style;
					}
					Font previous = font;
					font = new Font(value, sizeInPoints, style);
					if( previous != null )
						previous.Dispose();
					fontNameBidi = value;
				}
			}
		}
		public string FontNameBidi
		{
			get { return fontNameBidi; }
			set { fontNameBidi = value; }
		}
		public float FontSize
		{
			get { return fontSize; }
			set { fontSize = value; }
		}
		public float FontSizeBidi
		{
			get { return fontSizeBidi; }
			set { fontSizeBidi = value; }
		}
		public bool Hidden
		{
			get { return hidden; }
			set { hidden = value; }
		}
		public Color HighlightColor
		{
			get { return highlightColor; }
			set { highlightColor = value; }
		}
		public bool Italic
		{
			get { return italic; }
			set { italic = value; }
		}
		public bool ItalicBidi
		{
			get { return italicBidi; }
			set { italicBidi = value; }
		}
		public bool OutLine
		{
			get { return outLine; }
			set { outLine = value; }
		}
		public float Position
		{
			get { return position; }
			set { position = value; }
		}
		public bool Shadow
		{
			get { return shadow; }
			set { shadow = value; }
		}
		public bool SmallCaps
		{
			get { return smallCaps; }
			set { smallCaps = value; }
		}
		public bool Strikeout
		{
			get { return strikeout; }
			set { strikeout = value; }
		}
		public SubSuperScript SubSuperScript
		{
			get { return subSuperScript; }
			set { subSuperScript = value; }
		}
		public Color TextBackgroundColor
		{
			get { return textBackgroundColor; }
			set { textBackgroundColor = value; }
		}
		public Color TextColor
		{
			get { return textColor; }
			set { textColor = value; }
		}
		public UnderlineStyle UnderlineStyle
		{
			get { return underlineStyle; }
			set { underlineStyle = value; }
		}
		public bool EnsureTransparentBg
		{
			get { return bEnsureTransparent; }
			set { bEnsureTransparent = value; }
		}

		public void Dispose()
		{
			if( font != null )
				font.Dispose();
		}
	}
	public class PageMargins
	{
		private float left;
		private float right;
		private float top;
		private float bottom;

		public static PageMargins GetDefaultPdfMargins()
		{
			return new PageMargins(40f, 40f, 40f, 40f);
		}
		/// <summary>
		/// Arguments follow the left, top, right, bottom order, so Word gets 50 on the left and 20
		/// on the other three edges.
		/// </summary>
		public static PageMargins GetDefaultWordMargins()
		{
			return new PageMargins(50f, 20f, 20f, 20f);
		}

		public PageMargins()
		{
		}

		/// <summary>
		/// Parameter order is left, top, right, bottom, which is not the field order; top is the
		/// second argument.
		/// </summary>
		public PageMargins(float left, float top, float right, float bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		/// <summary>
		/// Write-only shortcut that sets all four edges to one value.
		/// </summary>
		public float All
		{
			set
			{
				left = value;
				right = value;
				top = value;
				bottom = value;
			}
		}
		public float Bottom
		{
			get { return bottom; }
			set { bottom = value; }
		}
		public float Left
		{
			get { return left; }
			set { left = value; }
		}
		public float Right
		{
			get { return right; }
			set { right = value; }
		}
		public float Top
		{
			get { return top; }
			set { top = value; }
		}
		/// <summary>
		/// Sum of top and bottom; for the Word preset this is 20 + 20 = 40, while Horizontal is 50
		/// + 20 = 70.
		/// </summary>
		public float Vertical
		{
			get { return top + bottom; }
		}
		public float Horizontal
		{
			get { return left + right; }
		}
	}
	public class BorderInfo
	{
		private bool shadow;
		private TableBorderStyle borderStyle = TableBorderStyle.Single;
		private Color color = Color.Black;
		private float lineWidth = 1;

		public BorderInfo()
		{
		}

		public TableBorderStyle BorderStyle
		{
			get { return borderStyle; }
			set { borderStyle = value; }
		}
		public Color Color
		{
			get { return color; }
			set { color = value; }
		}
		public float LineWidth
		{
			get { return lineWidth; }
			set { lineWidth = value; }
		}
		public bool Shadow
		{
			get { return shadow; }
			set { shadow = value; }
		}

	}
}
