// Stand-in for Aspose.Slides ITextFrame and ITextFrameFormat (paid licence, not to use): paragraphs of text with margins, wrapping and autofit.
using System.Linq;

namespace Aspose.Slides
{
    public interface ITextFrameFormat
    {
        TextAutofitType AutofitType { get; set; }

        NullableBool WrapText { get; set; }

        double MarginLeft { get; set; }

        double MarginRight { get; set; }

        double MarginTop { get; set; }

        double MarginBottom { get; set; }

        TextVerticalType TextVerticalType { get; set; }

        TextAnchorType AnchoringType { get; set; }
    }

    public class TextFrameFormat : ITextFrameFormat
    {
        public TextAutofitType AutofitType { get; set; } = TextAutofitType.None;

        public NullableBool WrapText { get; set; } = NullableBool.True;

        public double MarginLeft { get; set; } = 7.2;

        public double MarginRight { get; set; } = 7.2;

        public double MarginTop { get; set; } = 3.6;

        public double MarginBottom { get; set; } = 3.6;

        public TextVerticalType TextVerticalType { get; set; } = TextVerticalType.Horizontal;

        public TextAnchorType AnchoringType { get; set; } = TextAnchorType.Top;
    }

    public interface ITextFrame
    {
        string Text { get; set; }

        IParagraphCollection Paragraphs { get; }

        ITextFrameFormat TextFrameFormat { get; }
    }

    public class TextFrame : ITextFrame
    {
        public TextFrame(string text = "")
        {
            Text = text;
        }

        /// <summary>Lines joined by '\r'; setting it keeps the format of the first paragraph and portion.</summary>
        public string Text
        {
            get => string.Join("\r", Paragraphs.Select(p => p.Text));
            set
            {
                var lines = (value ?? string.Empty).Replace("\r\n", "\r").Replace('\n', '\r').Split('\r');
                var first = Paragraphs.Count > 0 ? Paragraphs[0] : new Paragraph();
                Paragraphs.Clear();
                for (int i = 0; i < lines.Length; i++)
                {
                    var p = i == 0 ? first : CopyFormat(first);
                    p.Text = lines[i];
                    Paragraphs.Add(p);
                }
            }
        }

        private static IParagraph CopyFormat(IParagraph from)
        {
            var p = new Paragraph();
            p.ParagraphFormat.Alignment = from.ParagraphFormat.Alignment;
            if (from.Portions.Count > 0)
            {
                var src = from.Portions[0].PortionFormat;
                var dst = p.Portions[0].PortionFormat;
                dst.FontHeight = src.FontHeight;
                dst.FontBold = src.FontBold;
                dst.FontItalic = src.FontItalic;
                dst.LatinFont = src.LatinFont;
                dst.FillFormat.FillType = src.FillFormat.FillType;
                dst.FillFormat.SolidFillColor.Color = src.FillFormat.SolidFillColor.Color;
            }
            return p;
        }

        public IParagraphCollection Paragraphs { get; } = new ParagraphCollection();

        public ITextFrameFormat TextFrameFormat { get; } = new TextFrameFormat();
    }
}
