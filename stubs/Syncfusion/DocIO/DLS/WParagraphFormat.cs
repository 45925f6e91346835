// Stand-in for Syncfusion DocIO's WParagraphFormat (not served by NuGet): only the members this product calls.
using Syncfusion.DocIO;

namespace Syncfusion.DocIO.DLS
{
    public class WParagraphFormat
    {
        public HorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>Line spacing in points; 12 is single spacing under LineSpacingRule.Multiple.</summary>
        public float LineSpacing { get; set; } = 12f;

        public LineSpacingRule LineSpacingRule { get; set; } = LineSpacingRule.Multiple;

        public float BeforeSpacing { get; set; }

        public float AfterSpacing { get; set; } = 8f;

        public float LeftIndent { get; set; }

        public float RightIndent { get; set; }

        /// <summary>When true the content after this paragraph starts on a new page.</summary>
        public bool PageBreakAfter { get; set; }

        /// <summary>Sets every property back to its default.</summary>
        public void ClearFormatting()
        {
            var defaults = new WParagraphFormat();
            HorizontalAlignment = defaults.HorizontalAlignment;
            LineSpacing = defaults.LineSpacing;
            LineSpacingRule = defaults.LineSpacingRule;
            BeforeSpacing = defaults.BeforeSpacing;
            AfterSpacing = defaults.AfterSpacing;
            LeftIndent = defaults.LeftIndent;
            RightIndent = defaults.RightIndent;
            PageBreakAfter = defaults.PageBreakAfter;
        }

        internal WParagraphFormat Clone()
        {
            return (WParagraphFormat)MemberwiseClone();
        }
    }
}
