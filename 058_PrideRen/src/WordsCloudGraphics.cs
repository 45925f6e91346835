/*
 * Holds the data for a words-cloud graphic built on the portfolio graphic base, with SVG export
 * enabled. Items exposes the base's portfolio entries as WordsCloudItem, each carrying font size,
 * rotation and legend fields. IsEmpty treats the graphic as empty unless it has a positive size
 * and at least one visible item. SaveSvgExportData stores the SVG markup sent with an export event
 * and adds the SVG namespace declaration to the root tag when it is missing; ClearSvgExportData
 * drops that markup, and PreRender does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Drawing;
using QuanoLix;
using QuanoLix.Utilities;

namespace PrideRen
{
    public class WordsCloudGraphics : AlfaPortfolioGraphics
    {
        public class WordsCloudItem : AlfaPortfolioItem
        {
            public int WordFontSizePx { get; set; } = -1;
            public double WordRotationDegr { get; set;} = double.MinValue;
            public string WordLegendGroup { get; set;} = string.Empty;
            public string WordLegendCaption { get;set; } = string.Empty;

            public WordsCloudItem() : base() { }
        }
    
        public WordsCloudGraphics() : base()
        {
            bSupportSvgExport = true;
        }

        public Color BackgroundColor { get; set; } = Color.White;

        public Color BorderColor { get; set; } = Color.Empty;

        public const double DefaultBorderThickness = 1.0;
        public const int DefaultPadding = 2;

        public string Title { get; set; }

        public string SvgExportData { get; private set; } = string.Empty;

        public const string SvgExportDataAttributeName = "svg_content";
        private static Regex svgTagExpr = new Regex(@"<svg\s+", RegexOptions.IgnoreCase);
        private static string svgNsAttr = @"xmlns=""http://www.w3.org/2000/svg"" ";

        public double BorderThickness { get; set; } = DefaultBorderThickness;
        public double Padding { get; set; } = DefaultPadding;

        /// <summary>
        /// Cast is lazy: an entry that is not a WordsCloudItem throws InvalidCastException only
        /// when enumeration reaches it.
        /// </summary>
        public IEnumerable<WordsCloudItem> Items => portfolioData.Cast<WordsCloudItem>();
        public override bool IsEmpty
        {
            get
            {
                // A zero or negative width or height counts as empty, whatever the items.
                if (Width > 0 && Height > 0)
                    return !Items.Any(item => item.Visible);

                return true;
            }
        }

        protected override Size GetPreferredSizeForWebExport()
        {
            // Thickness plus two paddings, rounded up, is added once per dimension: the defaults
            // 1.0 + 2 + 2 give 5, so a 300 × 200 graphic reports 305 × 205.
            int border = (int)Math.Ceiling(BorderThickness + Padding + Padding);
            return new Size(width + border, height + border);
        }

        public void SaveSvgExportData(PresentationEvent anExportEvent)
        {
            string svgCont = anExportEvent.XmlAttributes[SvgExportDataAttributeName];
            // Missing or empty markup clears any earlier export data.
            if (svgCont.IsEmptyOrNull())
            {
                SvgExportData = string.Empty;
                return;
            }

            // Matches the first "<svg" followed by whitespace, ignoring case; without a match the
            // markup is stored unchanged.
            Match m = svgTagExpr.Match(svgCont);
            if (m.Success)
            {
                int nsStartPos = m.Index + m.Length;
                int nsEndPos = svgCont.IndexOf('>', nsStartPos);
                if (nsEndPos >= 0)
                {
                    // Searches only inside the opening tag, from the whitespace after "<svg" up to
                    // the first '>'. If the namespace URI appears anywhere there, nothing is
                    // inserted; otherwise "<svg width='10'>" becomes "<svg xmlns=… width='10'>".
                    // With no '>' at all, the markup is stored unchanged.
                    int nsIndex = svgCont.IndexOf("http://www.w3.org/2000/svg", nsStartPos, nsEndPos - nsStartPos);
                    if (nsIndex < 0)
                    {
                        StringBuilder sbSvgCont = new StringBuilder(svgCont);
                        sbSvgCont.Insert(nsStartPos, svgNsAttr);
                        svgCont = sbSvgCont.ToString();
                    }
                }
            }

            SvgExportData = svgCont;
        }

        public void ClearSvgExportData()
        {
            SvgExportData = string.Empty;
        }

        public override void PreRender()
        {
        }
    }
}
