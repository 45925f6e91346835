/*
 * Holds table layout settings (borders, padding, spacing, vertical alignment) and per-cell or
 * per-header display data used when exporting tables. It also provides static converters that map
 * the program's own enums and format objects onto Syncfusion DocIO types. TableMetaInfo bundles a
 * TableBorderInfo and a CellPadding and is passed, possibly null, into the TableCellInfoBase
 * constructors, which resolve font, colors and alignment. Horizontal alignment is converted to the
 * DocIO enum through TypeConverter as soon as a cell is built. Default colors and fonts are read
 * from QuanoLix.AlfaGuiScheme.CurrentScheme when each object is created, so later scheme changes
 * do not reach existing instances.
 */
using System;
using System.Drawing;

namespace AlfaCore.AlfaBinaryExport
{
	/// <summary>
	/// A class to encapsulate the border information of a table.
	/// </summary>
	public class TableBorderInfo
	{
		/// <summary>
		/// Each border field starts as its own BorderInfo in the constructor, so the getters return
		/// non-null values until a setter assigns null.
		/// </summary>
		private BorderInfo outerBorder;
		private BorderInfo innerBorder;
		private BorderInfo headerBorder;
		private BorderInfo headerBottomBorder;
		private BorderInfo tableOuterBorder;

		/// <summary>
		/// Creates five distinct BorderInfo objects, so editing one border through its getter
		/// leaves the other four untouched, unlike after AllBorders has been set.
		/// </summary>
		public TableBorderInfo()
		{
			outerBorder = new BorderInfo();
			innerBorder = new BorderInfo();
			headerBorder = new BorderInfo();
			headerBottomBorder = new BorderInfo();
			tableOuterBorder = new BorderInfo();
		}

		public BorderInfo OuterBorder
		{
			get { return outerBorder; }
			set { outerBorder = value; }
		}

		public BorderInfo InnerBorder
		{
			get { return innerBorder; }
			set { innerBorder = value; }
		}

		public BorderInfo HeaderBorder
		{
			get { return headerBorder; }
			set { headerBorder = value; }
		}

		public BorderInfo HeaderBottomBorder
		{
			get { return headerBottomBorder; }
			set { headerBottomBorder = value; }
		}

		public BorderInfo TableOuterBorder
		{
			get { return tableOuterBorder; }
			set { tableOuterBorder = value; }
		}

		/// <summary>
		/// Write-only, and it stores the same instance in all five fields; editing that BorderInfo
		/// afterwards through any getter changes every border at once. To style one border
		/// differently, assign a new BorderInfo to that property rather than editing the shared
		/// one.
		/// </summary>
		public BorderInfo AllBorders
		{
			set
			{
				innerBorder = value;
				outerBorder = value;
				headerBorder = value;
				headerBottomBorder = value;
				tableOuterBorder = value;
			}
		}

		/// <summary>
		/// Builds one single-line border, 0.5 wide, in the scheme's grid color and shares it across
		/// all five borders via AllBorders. Each call returns new objects, so one table's result
		/// can be edited without affecting another's.
		/// </summary>
		public static TableBorderInfo CreateDefaultBorderInfo()
		{
			BorderInfo bi = new BorderInfo();
			bi.BorderStyle = TableBorderStyle.Single;
			bi.Color = QuanoLix.AlfaGuiScheme.CurrentScheme.DSGridColor;
			bi.LineWidth = 0.5f;
			TableBorderInfo ti = new TableBorderInfo();
			ti.AllBorders = bi;
			return ti;
		}
	}

	/// <summary>
	/// Table-wide settings handed to the cell info constructors; CellSpacing starts at 0 and both
	/// vertical alignments at Center. Borders start as default-constructed BorderInfo objects, not
	/// the styled set from CreateDefaultBorderInfo.
	/// </summary>
	public class TableMetaInfo
	{
		CellPadding cPadding;
		TableBorderInfo borders;
		float cSpacing;
		/// <summary>
		/// The row value is applied by the data-cell constructor and the header value by the column
		/// constructor of TableCellInfoBase.
		/// </summary>
		QuanoLix.VerAlignment verRowAlignment = QuanoLix.VerAlignment.Center;
		QuanoLix.VerAlignment verHeaderAlignment = QuanoLix.VerAlignment.Center;

		public TableMetaInfo()	
		{
			cPadding = new CellPadding();
			borders = new TableBorderInfo();
		}

		public CellPadding CellPadding
		{
			get { return cPadding; }
			set { cPadding = value; }
		}

		public TableBorderInfo Borders
		{
			get { return borders; }
			set { borders = value; }
		}

		public float CellSpacing
		{
			get { return cSpacing; }
			set { cSpacing = value; }
		}

		public QuanoLix.VerAlignment VerticalHeaderAlignment
		{
			get { return verHeaderAlignment; }
			set { verHeaderAlignment = value; }
		}

		public QuanoLix.VerAlignment VerticalRowAlignment
		{
			get { return verRowAlignment; }
			set { verRowAlignment = value; }
		}
	}

	/// <summary>
	/// Padding for the four sides of a cell, each starting at 2.
	/// </summary>
	public class CellPadding
	{
		float top = 2, left = 2, right = 2, bottom = 2;

		public CellPadding()
		{
		}

		/// <summary>
		/// Write-only shortcut for all four sides; for example All = 4 followed by Left = 1 leaves
		/// top 4, left 1, right 4, bottom 4.
		/// </summary>
		public float All
		{
			set
			{
				top = left = right = bottom = value;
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
	}
	
    /// <summary>
    /// Translates between this program's enums and formats and their DocIO counterparts. Most
    /// mappings fall back to a fixed default for any value without a case, so a new enum member
    /// added without a matching case is silently exported as that default.
    /// </summary>
    static class TypeConverter
	{
        /// <summary>
        /// Center, Right and Justify map by name; every other value becomes Left.
        /// </summary>
        internal static Syncfusion.DocIO.DLS.HorizontalAlignment GetWordHorizontalAlignment(AlfaCore.AlfaBinaryExport.HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case HorizontalAlignment.Center:
                    return Syncfusion.DocIO.DLS.HorizontalAlignment.Center;

                case HorizontalAlignment.Right:
                    return Syncfusion.DocIO.DLS.HorizontalAlignment.Right;

                case HorizontalAlignment.Justify:
                    return Syncfusion.DocIO.DLS.HorizontalAlignment.Justify;

                default:
                    return Syncfusion.DocIO.DLS.HorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// Reverse of the mapping above; any DocIO value other than Center, Right or Justify comes
        /// back as Left, so only Left, Center, Right and Justify survive a round trip unchanged.
        /// </summary>
        internal static HorizontalAlignment GetHorizontalAlignment(Syncfusion.DocIO.DLS.HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case Syncfusion.DocIO.DLS.HorizontalAlignment.Center:
                    return HorizontalAlignment.Center;

                case Syncfusion.DocIO.DLS.HorizontalAlignment.Right:
                    return HorizontalAlignment.Right;

                case Syncfusion.DocIO.DLS.HorizontalAlignment.Justify:
                    return HorizontalAlignment.Justify;

                default:
                    return HorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// Center maps to DocIO Middle even though the names differ; any unlisted value falls back
        /// to Top.
        /// </summary>
        internal static Syncfusion.DocIO.DLS.VerticalAlignment GetWordVerticalAlignment(QuanoLix.VerAlignment verAlignment)
        {
            switch (verAlignment)
            {
                case QuanoLix.VerAlignment.Top:
                    return Syncfusion.DocIO.DLS.VerticalAlignment.Top;

                case QuanoLix.VerAlignment.Center:
                    return Syncfusion.DocIO.DLS.VerticalAlignment.Middle;

                case QuanoLix.VerAlignment.Bottom:
                    return Syncfusion.DocIO.DLS.VerticalAlignment.Bottom;

                default:
                    return Syncfusion.DocIO.DLS.VerticalAlignment.Top;
            }
        }

        /// <summary>
        /// Overload for the QuanoLix alignment enum, chosen by argument type; it has no Justify
        /// case, so anything other than Center or Right becomes Left.
        /// </summary>
        internal static Syncfusion.DocIO.DLS.HorizontalAlignment GetWordHorizontalAlignment(QuanoLix.HorizontalAlignment horAlignment)
        {
            switch (horAlignment)
            {
                case QuanoLix.HorizontalAlignment.Center:
                    return Syncfusion.DocIO.DLS.HorizontalAlignment.Center;

                case QuanoLix.HorizontalAlignment.Right:
                    return Syncfusion.DocIO.DLS.HorizontalAlignment.Right;

                default:
                    return Syncfusion.DocIO.DLS.HorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// Null in gives null out; otherwise the four sides are copied one by one into a new DocIO
        /// margins object.
        /// </summary>
        internal static Syncfusion.DocIO.DLS.MarginsF GetWordMargins(PageMargins margins)
        {
            if (margins == null)
                return null;

            Syncfusion.DocIO.DLS.MarginsF wMargins = new Syncfusion.DocIO.DLS.MarginsF();
            wMargins.Bottom = margins.Bottom;
            wMargins.Left = margins.Left;
            wMargins.Right = margins.Right;
            wMargins.Top = margins.Top;

            return wMargins;
        }

        /// <summary>
        /// Inverse of GetWordMargins, with the same null handling and side-by-side copy.
        /// </summary>
        internal static PageMargins GetPageMargins(Syncfusion.DocIO.DLS.MarginsF wMargins)
        {
            if (wMargins == null)
                return null;

            PageMargins margins = new PageMargins();
            margins.Bottom = wMargins.Bottom;
            margins.Left = wMargins.Left;
            margins.Right = wMargins.Right;
            margins.Top = wMargins.Top;

            return margins;
        }

        /// <summary>
        /// Anything that is neither a page break nor a column break is exported as a line break.
        /// </summary>
        internal static Syncfusion.DocIO.DLS.BreakType GetWordBreakType(AlfaCore.AlfaBinaryExport.BreakType breakType)
        {
            switch (breakType)
            {
                case AlfaCore.AlfaBinaryExport.BreakType.PageBreak:
                    return Syncfusion.DocIO.DLS.BreakType.PageBreak;

                case AlfaCore.AlfaBinaryExport.BreakType.ColumnBreak:
                    return Syncfusion.DocIO.DLS.BreakType.ColumnBreak;

                default:
                    return Syncfusion.DocIO.DLS.BreakType.LineBreak;
            }
        }

        /// <summary>
        /// Only Landscape yields Landscape; every other value gives Portrait.
        /// </summary>
        internal static Syncfusion.DocIO.DLS.PageOrientation GetWordPageOrientation(AlfaCore.AlfaBinaryExport.PageOrientation pageOrientation)
        {
            if (pageOrientation == AlfaCore.AlfaBinaryExport.PageOrientation.Landscape)
                return Syncfusion.DocIO.DLS.PageOrientation.Landscape;
            return Syncfusion.DocIO.DLS.PageOrientation.Portrait;
        }

        /// <summary>
        /// The three restricted modes map by name; any other value becomes NoProtection.
        /// </summary>
        internal static Syncfusion.DocIO.ProtectionType GetWordProtectionType(AlfaCore.AlfaBinaryExport.ProtectionType protectionType)
        {
            switch (protectionType)
            {
                case AlfaBinaryExport.ProtectionType.AllowOnlyComments:
                    return Syncfusion.DocIO.ProtectionType.AllowOnlyComments;

                case AlfaBinaryExport.ProtectionType.AllowOnlyFormFields:
                    return Syncfusion.DocIO.ProtectionType.AllowOnlyFormFields;

                case AlfaBinaryExport.ProtectionType.AllowOnlyRevisions:
                    return Syncfusion.DocIO.ProtectionType.AllowOnlyRevisions;

                default:
                    return Syncfusion.DocIO.ProtectionType.NoProtection;
            }
        }

        /// <summary>
        /// Returns null for a null format; otherwise it builds a WCharacterFormat bound to the
        /// given document and copies each property across one by one.
        /// </summary>
        internal static Syncfusion.DocIO.DLS.WCharacterFormat GetWordCharacterFormat(CharacterFormat charFormat, Syncfusion.DocIO.DLS.IWordDocument document)
        {
            if (charFormat == null)
                return null;

            Syncfusion.DocIO.DLS.WCharacterFormat wCharFormat = new Syncfusion.DocIO.DLS.WCharacterFormat(document);

            wCharFormat.AllCaps = charFormat.AllCaps;
            wCharFormat.Bidi = charFormat.Bidi;
            wCharFormat.Bold = charFormat.Bold;
            wCharFormat.BoldBidi = charFormat.BoldBidi;
            wCharFormat.CharacterSpacing = charFormat.CharacterSpacing;
            wCharFormat.DoubleStrike = charFormat.DoubleStrike;
            wCharFormat.Emboss = charFormat.Emboss;
            wCharFormat.Engrave = charFormat.Engrave;
            wCharFormat.Font = charFormat.Font;
            wCharFormat.FontName = charFormat.FontName;
            wCharFormat.FontNameBidi = charFormat.FontNameBidi;
            wCharFormat.FontSize = charFormat.FontSize;
            wCharFormat.FontSizeBidi = charFormat.FontSizeBidi;
            wCharFormat.Hidden = charFormat.Hidden;
            wCharFormat.HighlightColor = charFormat.HighlightColor;
            wCharFormat.Italic = charFormat.Italic;
            wCharFormat.ItalicBidi = charFormat.ItalicBidi;
            wCharFormat.OutLine = charFormat.OutLine;
            wCharFormat.Position = charFormat.Position;
            wCharFormat.Shadow = charFormat.Shadow;
            wCharFormat.SmallCaps = charFormat.SmallCaps;
            wCharFormat.Strikeout = charFormat.Strikeout;
            // This cast and the underline cast convert by numeric value, not by name, so they rely
            // on the local enums having the same underlying numbers as DocIO's.
            wCharFormat.SubSuperScript = (Syncfusion.DocIO.DLS.SubSuperScript)charFormat.SubSuperScript;
            wCharFormat.TextBackgroundColor = charFormat.TextBackgroundColor;
            wCharFormat.TextColor = charFormat.TextColor;
            wCharFormat.UnderlineStyle = (Syncfusion.DocIO.DLS.UnderlineStyle)charFormat.UnderlineStyle;

            return wCharFormat;
        }

        /// <summary>
        /// NumberText and DateText map by name; anything else is regular text.
        /// </summary>
        internal static Syncfusion.DocIO.TextFormFieldType GetWordTextFormFieldType(TextFormFieldType formFieldType)
        {
            switch (formFieldType)
            {
                case TextFormFieldType.NumberText:
                    return Syncfusion.DocIO.TextFormFieldType.NumberText;

                case TextFormFieldType.DateText:
                    return Syncfusion.DocIO.TextFormFieldType.DateText;

                default:
                    return Syncfusion.DocIO.TextFormFieldType.RegularText;
            }
        }

        /// <summary>
        /// Reverse of the mapping above, with the same RegularText fallback.
        /// </summary>
        internal static TextFormFieldType GetTextFormFieldType(Syncfusion.DocIO.TextFormFieldType formFieldType)
        {
            switch (formFieldType)
            {
                case Syncfusion.DocIO.TextFormFieldType.NumberText:
                    return TextFormFieldType.NumberText;

                case Syncfusion.DocIO.TextFormFieldType.DateText:
                    return TextFormFieldType.DateText;

                default:
                    return TextFormFieldType.RegularText;
            }
        }

        /// <summary>
        /// Xml maps to DocIO WordML, and any unlisted value lets DocIO pick the format
        /// automatically.
        /// </summary>
        internal static Syncfusion.DocIO.FormatType GetWordFormatType(AlfaCore.AlfaBinaryExport.WordFormatType formatType)
        {
            switch (formatType)
            {
                case AlfaCore.AlfaBinaryExport.WordFormatType.Doc:
                    return Syncfusion.DocIO.FormatType.Doc;

                case AlfaCore.AlfaBinaryExport.WordFormatType.Dot:
                    return Syncfusion.DocIO.FormatType.Dot;

                case AlfaCore.AlfaBinaryExport.WordFormatType.Dotx:
                    return Syncfusion.DocIO.FormatType.Dotx;

                case AlfaCore.AlfaBinaryExport.WordFormatType.Docx:
                    return Syncfusion.DocIO.FormatType.Docx;

                case AlfaCore.AlfaBinaryExport.WordFormatType.Word2007:
                    return Syncfusion.DocIO.FormatType.Word2007;

                case AlfaCore.AlfaBinaryExport.WordFormatType.Word2010:
                    return Syncfusion.DocIO.FormatType.Word2010;

                case AlfaCore.AlfaBinaryExport.WordFormatType.Xml:
                    return Syncfusion.DocIO.FormatType.WordML;

                case AlfaCore.AlfaBinaryExport.WordFormatType.Txt:
                    return Syncfusion.DocIO.FormatType.Txt;

                case AlfaCore.AlfaBinaryExport.WordFormatType.Html:
                    return Syncfusion.DocIO.FormatType.Html;

                case AlfaCore.AlfaBinaryExport.WordFormatType.Rtf:
                    return Syncfusion.DocIO.FormatType.Rtf;

                default:
                    return Syncfusion.DocIO.FormatType.Automatic;
            }
        }

        /// <summary>
        /// Each listed style maps by name. TableBorderStyle.Single has no case and reaches DocIO
        /// Single through the default, as does any value not listed.
        /// </summary>
        internal static Syncfusion.DocIO.DLS.BorderStyle GetWordBorderStyle(TableBorderStyle borderStyle)
		{
			switch (borderStyle)
			{
                case TableBorderStyle.None:
                    return Syncfusion.DocIO.DLS.BorderStyle.None;

                case TableBorderStyle.Thick:
                    return Syncfusion.DocIO.DLS.BorderStyle.Thick;

                case TableBorderStyle.Double:
                    return Syncfusion.DocIO.DLS.BorderStyle.Double;

                case TableBorderStyle.Hairline:
                    return Syncfusion.DocIO.DLS.BorderStyle.Hairline;

                case TableBorderStyle.Dot:
                    return Syncfusion.DocIO.DLS.BorderStyle.Dot;

                case TableBorderStyle.DashLargeGap:
                    return Syncfusion.DocIO.DLS.BorderStyle.DashLargeGap;

                case TableBorderStyle.DotDash:
                    return Syncfusion.DocIO.DLS.BorderStyle.DotDash;

                case TableBorderStyle.DotDotDash:
                    return Syncfusion.DocIO.DLS.BorderStyle.DotDotDash;

                case TableBorderStyle.Triple:
                    return Syncfusion.DocIO.DLS.BorderStyle.Triple;

                case TableBorderStyle.ThinThickSmallGap:
                    return Syncfusion.DocIO.DLS.BorderStyle.ThinThickSmallGap;

                case TableBorderStyle.ThinThinSmallGap:
                    return Syncfusion.DocIO.DLS.BorderStyle.ThinThinSmallGap;

                case TableBorderStyle.ThinThickThinSmallGap:
                    return Syncfusion.DocIO.DLS.BorderStyle.ThinThickThinSmallGap;

                case TableBorderStyle.ThinThickMediumGap:
                    return Syncfusion.DocIO.DLS.BorderStyle.ThinThickMediumGap;

                case TableBorderStyle.ThickThinMediumGap:
                    return Syncfusion.DocIO.DLS.BorderStyle.ThickThinMediumGap;

                case TableBorderStyle.ThickThickThinMediumGap:
                    return Syncfusion.DocIO.DLS.BorderStyle.ThickThickThinMediumGap;

                case TableBorderStyle.ThinThickLargeGap:
                    return Syncfusion.DocIO.DLS.BorderStyle.ThinThickLargeGap;

                case TableBorderStyle.ThickThinLargeGap:
                    return Syncfusion.DocIO.DLS.BorderStyle.ThickThinLargeGap;

                case TableBorderStyle.ThinThickThinLargeGap:
                    return Syncfusion.DocIO.DLS.BorderStyle.ThinThickThinLargeGap;

                case TableBorderStyle.Wave:
                    return Syncfusion.DocIO.DLS.BorderStyle.Wave;

                case TableBorderStyle.DoubleWave:
                    return Syncfusion.DocIO.DLS.BorderStyle.DoubleWave;

                case TableBorderStyle.DashSmallGap:
                    return Syncfusion.DocIO.DLS.BorderStyle.DashSmallGap;

                case TableBorderStyle.DashDotStroker:
                    return Syncfusion.DocIO.DLS.BorderStyle.DashDotStroker;

                case TableBorderStyle.Emboss3D:
                    return Syncfusion.DocIO.DLS.BorderStyle.Emboss3D;

                case TableBorderStyle.Engrave3D:
                    return Syncfusion.DocIO.DLS.BorderStyle.Engrave3D;

                case TableBorderStyle.Outset:
                    return Syncfusion.DocIO.DLS.BorderStyle.Outset;

                case TableBorderStyle.Inset:
                    return Syncfusion.DocIO.DLS.BorderStyle.Inset;

                case TableBorderStyle.TwistedLines1:
                    return Syncfusion.DocIO.DLS.BorderStyle.TwistedLines1;

                case TableBorderStyle.Cleared:
                    return Syncfusion.DocIO.DLS.BorderStyle.Cleared;

                default:
                    return Syncfusion.DocIO.DLS.BorderStyle.Single;
            }
        }

        /// <summary>
        /// BottomToTop and TopToBottom both become Vertical, so the reading direction is lost here;
        /// PdfTableCellInfo.GetTextDirection returns the raw orientation instead.
        /// </summary>
        internal static Syncfusion.DocIO.DLS.TextDirection GetTextDirection(QuanoLix.TextOrientation aTextOrientation)
        {
            Syncfusion.DocIO.DLS.TextDirection wTextOrientation = Syncfusion.DocIO.DLS.TextDirection.Horizontal;
            if (aTextOrientation == QuanoLix.TextOrientation.BottomToTop || aTextOrientation == QuanoLix.TextOrientation.TopToBottom)
                wTextOrientation = Syncfusion.DocIO.DLS.TextDirection.Vertical;
            return wTextOrientation;
        }
    }

    /// <summary>
    /// Display data for one table cell, built either from a data cell or from a column header.
    /// bColumn records which constructor was used and changes how defHeaderHeight and the vertical
    /// alignment are set.
    /// </summary>
    abstract class TableCellInfoBase
	{
		protected Font font;
		/// <summary>
		/// A data cell keeps this empty default unless Datum is set; the header constructor fills
		/// it from the caption.
		/// </summary>
		protected string datum = "";
		protected byte[] icon;
		protected bool bIcon;
		bool bColorOnly;
		/// <summary>
		/// These initializers run before any constructor body; the two data constructors overwrite
		/// both colors in SetInfoData, while the parameterless constructor keeps the scheme values.
		/// </summary>
		protected Color fgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSForeColor;
		protected Color bgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSBackColor1;
		protected bool bColumn;
		protected float height, width;
		/// <summary>
		/// Stays 18 for headers; data cells replace it with their font size (see SetInfoData).
		/// </summary>
		protected float defHeaderHeight = 18;
		protected float charWidth;
		protected AlfaDataSet valRange;
		protected QuanoLix.VerAlignment verAlignment;
		protected Syncfusion.DocIO.DLS.HorizontalAlignment alignment;
		protected QuanoLix.TextOrientation textOrient;

		public TableCellInfoBase()
		{
		}

		/// <summary>
		/// A null metaInfo is accepted; verAlignment then keeps its enum default rather than the
		/// Center used on the header path.
		/// </summary>
		public TableCellInfoBase(AlfaDataSetCellInfo cellInfo, TableMetaInfo metaInfo)
		{
			SetInfoData(cellInfo.Alignment, cellInfo.Font, cellInfo.BgColor, cellInfo.FgColor, metaInfo);

			if (metaInfo != null)
				verAlignment = metaInfo.VerticalRowAlignment;
		}

		/// <summary>
		/// Builds a header cell from column info, falling back to scheme colors and Center
		/// alignment where the inputs leave them open.
		/// </summary>
		public TableCellInfoBase(AlfaDataSetColInfo colInfo, TableMetaInfo metaInfo)
		{
			// charWidth is half the line height of the scheme font, for example a line height of
			// 16 gives 8. The temporary font is disposed once it has been measured.
			Font dsHeaderFont = QuanoLix.AlfaGuiScheme.CurrentScheme.DSFont.CreateFont();
			charWidth = dsHeaderFont.GetHeight() * 0.5f;
			dsHeaderFont.Dispose();

			// Transparent header colors are replaced by the scheme's header colors, and the result
			// is written back into colInfo before it is used.
			if (colInfo.BgColor == Color.Transparent)
				colInfo.BgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSHeaderBackColor1;

			if (colInfo.FgColor == Color.Transparent)
				colInfo.FgColor = QuanoLix.AlfaGuiScheme.CurrentScheme.DSHeaderForeColor1;

			datum = colInfo.ShowName;

			// A caption with no characters becomes a single space, so the header cell always
			// carries some text.
			if (datum == "")
				datum = " ";

			// Must be set before SetInfoData runs, otherwise defHeaderHeight would be overwritten
			// with the font size.
			bColumn = true;

			SetInfoData(colInfo.CaptionAlignment, colInfo.CaptionFont, colInfo.BgColor, colInfo.FgColor, metaInfo);

			if (metaInfo != null)
				verAlignment = metaInfo.VerticalHeaderAlignment;
			else
				verAlignment = QuanoLix.VerAlignment.Center;

			SetTextOrientation(colInfo.CaptionOrientation);
		}

		/// <summary>
		/// Shared by both data constructors to store colors, resolve the font and convert the
		/// alignment.
		/// </summary>
		void SetInfoData(QuanoLix.HorizontalAlignment alignment, Font font, Color bgColor, Color fgColor, TableMetaInfo metaInfo)
		{
			this.bgColor = bgColor;
			this.fgColor = fgColor;

			// A null font is replaced by a new font from the scheme, so font is never null after
			// construction through this path.
			if (font == null)
				this.font = QuanoLix.AlfaGuiScheme.CurrentScheme.DSFont.CreateFont();
			else
				this.font = font;

			// Only data cells take the font size as their default height; headers keep 18 because
			// bColumn is already true here.
			if (!bColumn)
				defHeaderHeight = this.font.Size;

            // Stored directly as the DocIO value; this overload has no Justify case, so a cell
            // built here can never be justified.
            this.alignment = TypeConverter.GetWordHorizontalAlignment(alignment);
		}

		public string Datum
		{
			get { return datum; }
			set { datum = value; }
		}

		public Font Font
		{
			get { return font; }
			set 
			{
				// A null assignment is replaced by a fresh scheme font, so the getter does not
				// return null after any assignment.
				if (value == null)
					font = QuanoLix.AlfaGuiScheme.CurrentScheme.DSFont.CreateFont();
				else
					font = value; 
			}
		}

		public Color BackgroundColor
		{
			get { return bgColor; }
			set { bgColor = value; }
		}

		public Color ForegroundColor
		{
			get { return fgColor; }
			set { fgColor = value; }
		}

		/// <summary>
		/// Setting Icon always marks the cell as an icon, even when the value is null; IsDatumIcon
		/// can clear the flag again.
		/// </summary>
		public byte[] Icon
		{
			get { return icon; }
			set
			{
				icon = value;
				bIcon = true;
			}
		}

		public bool IsDatumIcon
		{
			get { return bIcon; }
			set { bIcon = value; }
		}

		public bool IsColorOnly
		{
			get { return bColorOnly; }
			set { bColorOnly = value; }
		}

		/// <summary>
		/// Height and Width are virtual; PdfTableCellInfo overrides Width with the same plain get
		/// and set.
		/// </summary>
		public virtual float Height
		{
			get { return height; }
			set { height = value; }
		}

		public virtual float Width
		{
			get { return width; }
			set { width = value; }
		}

		public bool IsColumn
		{
			get { return bColumn; }
		}

		public AlfaDataSet ValueRange
		{
			get { return valRange; }
			set { valRange = value; }
		}

        /// <summary>
        /// Overwrites the alignment chosen at construction, using the same QuanoLix-to-DocIO
        /// conversion as SetInfoData.
        /// </summary>
        public void SetHorizontalAlignment(QuanoLix.HorizontalAlignment alignment)
        {
            this.alignment = TypeConverter.GetWordHorizontalAlignment(alignment);
        }

        /// <summary>
        /// Stores the orientation unconverted; conversion to DocIO happens separately in
        /// TypeConverter.GetTextDirection.
        /// </summary>
        public void SetTextOrientation(QuanoLix.TextOrientation aTextOrientation)
        {
            textOrient = aTextOrientation;
        }
	}

	/// <summary>
	/// Cell info used for PDF output; headers take their size from the column rectangle.
	/// </summary>
	class PdfTableCellInfo : TableCellInfoBase
	{
		public PdfTableCellInfo()
		{
		}

		public PdfTableCellInfo(AlfaDataSetCellInfo cellInfo, TableMetaInfo metaInfo)
			: base(cellInfo, metaInfo)
		{
		}

		/// <summary>
		/// Width and height come from the column's rectangle; the data-cell constructor leaves both
		/// at 0 until they are set.
		/// </summary>
		public PdfTableCellInfo(AlfaDataSetColInfo colInfo, TableMetaInfo metaInfo)
			: base(colInfo, metaInfo)
		{
			width = colInfo.Rectangle.Width;
			height = colInfo.Rectangle.Height;
		}

		public override float Width
		{
			get { return width; }
			set { width = value; }
		}

		/// <summary>
		/// Returns the raw orientation, keeping the BottomToTop and TopToBottom distinction that
		/// the DocIO conversion would merge.
		/// </summary>
		internal QuanoLix.TextOrientation GetTextDirection()
		{
			return textOrient;
		}
	}
}
