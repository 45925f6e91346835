// Stand-in for Syncfusion DocIO's WCharacterFormat (not served by NuGet): the formatting of a text
// range; only the members this product calls.
using System.Drawing;

namespace Syncfusion.DocIO.DLS
{
    public class WCharacterFormat
    {
        private Font font;

        public WCharacterFormat(IWordDocument document)
        {
            Document = (WordDocument)document;
            FontName = "Times New Roman";
            FontNameBidi = "Times New Roman";
            FontSize = 10f;
            FontSizeBidi = 10f;
            TextColor = Color.Empty;
            TextBackgroundColor = Color.Empty;
            HighlightColor = Color.Empty;
        }

        public WordDocument Document { get; }

        /// <summary>
        /// Setting a font sets name, size, bold, italic, underline and strike-out; reading gives a
        /// font built from those values.
        /// </summary>
        public Font Font
        {
            get
            {
                if (font != null && font.Name == FontName && font.SizeInPoints == FontSize && font.Style == Style)
                {
                    return font;
                }
                font = new Font(FontName, FontSize > 0 ? FontSize : 10f, Style, GraphicsUnit.Point);
                return font;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                font = value;
                FontName = value.Name;
                FontSize = value.SizeInPoints;
                Bold = value.Bold;
                Italic = value.Italic;
                Strikeout = value.Strikeout;
                UnderlineStyle = value.Underline ? UnderlineStyle.Single : UnderlineStyle.None;
            }
        }

        public string FontName { get; set; }

        public string FontNameBidi { get; set; }

        public float FontSize { get; set; }

        public float FontSizeBidi { get; set; }

        public bool AllCaps { get; set; }

        public bool Bidi { get; set; }

        public bool Bold { get; set; }

        public bool BoldBidi { get; set; }

        public bool Italic { get; set; }

        public bool ItalicBidi { get; set; }

        public float CharacterSpacing { get; set; }

        public bool DoubleStrike { get; set; }

        public bool Strikeout { get; set; }

        public bool Emboss { get; set; }

        public bool Engrave { get; set; }

        public bool Hidden { get; set; }

        public bool OutLine { get; set; }

        public bool Shadow { get; set; }

        public bool SmallCaps { get; set; }

        public float Position { get; set; }

        public SubSuperScript SubSuperScript { get; set; }

        public UnderlineStyle UnderlineStyle { get; set; }

        public Color HighlightColor { get; set; }

        public Color TextBackgroundColor { get; set; }

        public Color TextColor { get; set; }

        internal FontStyle Style =>
            (Bold ? FontStyle.Bold : FontStyle.Regular)
            | (Italic ? FontStyle.Italic : FontStyle.Regular)
            | (UnderlineStyle != UnderlineStyle.None ? FontStyle.Underline : FontStyle.Regular)
            | (Strikeout ? FontStyle.Strikeout : FontStyle.Regular);

        internal WCharacterFormat Clone()
        {
            return (WCharacterFormat)MemberwiseClone();
        }
    }
}
