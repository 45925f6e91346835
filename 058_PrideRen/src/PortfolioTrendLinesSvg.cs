/*
 * Draws connector lines between portfolio item shapes as SVG markup and places optional captions
 * beside them. The constructor keeps only lines that have both ends. Init collects the items those
 * lines need, and AddPortfolioItem then records a shape for each such item.
 * GenerateTrendLinesMarkup emits a group for each line whose two ends both have shapes, and stores
 * caption geometry on the trend line itself. It then drops the item maps and disposes the text
 * tools. MakeLabels reads that stored geometry afterwards, while GenerateLinkRefs needs the shape
 * map and so has to run before markup generation clears it.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.Html;
using PrideRen.PortfolioElements;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PrideRen
{
    public class PortfolioTrendLinesSvg : AlfaSvgConnectionLines
    {
        private readonly ICollection<AlfaPortfolioTrendLine> _trendLines;
        private IDictionary<AlfaPortfolioItem, PortfolioItemShape> _connectedItemShapes;
        private HashSet<AlfaPortfolioItem> _connectedItems;
        private TextMeasuringInBox _tm;
        private Font _font;
        private StringFormat _stringFormat;
        private readonly TextAttributes _textAttr;
        private readonly bool _isRightToLeftCulture;

        /// <summary>
        /// Собственно, конструктор
        /// </summary>
        /// <param name="aTextAttributes">Атрибуты текста для подписей ТЛ. Может быть null, в этом случае подписей не будет</param>
        public PortfolioTrendLinesSvg(ICollection<AlfaPortfolioTrendLine> aTrendLines, TextAttributes aTextAttributes, bool bIsRightToLeftCulture=false)
        {
            _textAttr = aTextAttributes;
            _isRightToLeftCulture = bIsRightToLeftCulture;
            // Lines missing either end are filtered once here, and the result is materialised so
            // later passes see the same set.
            _trendLines = aTrendLines.Where(tl => tl.StartItem != null && tl.EndItem != null).ToArray();
        }

        private void CreateTextMeasuringTools()
        {
            if (_textAttr == null)
                return;
            // The tools are created lazily on the first caption and reused for every later caption
            // until they are disposed.
            if (_tm != null)
                return;
            _tm = new TextMeasuringInBox
            {
                CenterForSmallOnly = true,
                EllipsisLayout = true,
                BaseLinePosition = true,
                ExtendLastLine = true,
                UseFontHeight = true
            };
            // The font is created in pixel units, matching the "px" font-size that MakeLabels
            // writes into the SVG.
            _font = _textAttr.CreateFont(GraphicsUnit.Pixel);
            _stringFormat = _textAttr.CreateStringFormat();
        }

        /// <summary>
        /// Called from a finally block so the font, string format and measurer are released even if
        /// markup building throws. The fields are nulled so a later CreateTextMeasuringTools would
        /// rebuild them.
        /// </summary>
        private void DisposeTextMeasuringTools()
        {
            if (_textAttr == null)
                return;
            if (_tm != null)
            {
                _tm.Dispose();
                _tm = null;
            }
            if (_font != null)
            {
                _font.Dispose();
                _font = null;
            }
            if (_stringFormat != null)
            {
                _stringFormat.Dispose();
                _stringFormat = null;
            }
        }
        
        /// <summary>
        /// Has to run before AddPortfolioItem, GenerateLinkRefs or GenerateTrendLinesMarkup,
        /// because the item sets start out null.
        /// </summary>
        public void Init(){
			ResetItemsData();
        }

        private void ResetItemsData()
        {
            _connectedItemShapes = new Dictionary<AlfaPortfolioItem, PortfolioItemShape>();
            // Each shared item appears once; for example, lines A–B and B–C give {A, B, C}.
            _connectedItems = new HashSet<AlfaPortfolioItem>(_trendLines.SelectMany(tl=>new[]{tl.StartItem,tl.EndItem}).Distinct());
        }

        public void AddPortfolioItem(AlfaPortfolioItem it, PortfolioItemShape aShape)
        {
            // Items no line refers to are ignored. Removing an item from the pending set turns a
            // repeated call for it into a no-op rather than a duplicate-key exception on the
            // dictionary.
            if (_connectedItems.Contains(it))
            {
                _connectedItems.Remove(it);
                _connectedItemShapes.Add(it, aShape);
            }
        }

        public void GenerateTrendLinesMarkup(HtmlGenericControl aParent)
        {
            try{
				foreach (var tl in _trendLines)
					MakeTrendLine(aParent, tl);
				// The maps are cleared only after every line is drawn, so Init is needed again
				// before AddPortfolioItem or GenerateLinkRefs.
				DestroyTempData();
			}
            finally{
                DisposeTextMeasuringTools();
            }
        }

        public void GenerateLinkRefs(AlfaSvgChartBusinessGraphics g)
        {
            
            // Uses the same both-ends test as MakeTrendLine, so link items are created only for
            // lines that are actually drawn.
            foreach (var tl in _trendLines.Where(tl=>_connectedItemShapes.ContainsKey(tl.StartItem)&&_connectedItemShapes.ContainsKey(tl.EndItem)))
            {
                g.CreateLinkItem(tl);
            }
        }

        private void DestroyTempData()
        {
            _connectedItemShapes = null;
            _connectedItems = null;
        }

        private void MakeTrendLine(HtmlGenericControl aParent, AlfaPortfolioTrendLine aTrendLine)
        {
            // Lines whose items never received a shape produce no markup and no caption.
            if (!_connectedItemShapes.ContainsKey(aTrendLine.StartItem) || !_connectedItemShapes.ContainsKey(aTrendLine.EndItem))
                return;
            PortfolioItemShape startShape = _connectedItemShapes[aTrendLine.StartItem];
            PortfolioItemShape endShape = _connectedItemShapes[aTrendLine.EndItem];

            // Each endpoint comes from its own shape, aimed at the other shape's centre.
            AlfaDPoint startPoint = startShape.GetCenterLineIntersectionPoint(endShape.CenterPoint);
            AlfaDPoint endPoint = endShape.GetCenterLineIntersectionPoint(startShape.CenterPoint);

            HtmlGenericControl ctrl = aParent.CreateControl("g");
            if (aTrendLine.ToolTip.HasContent())
            	ctrl.CreateControl("title").InnerText=aTrendLine.ToolTip;
            MakeLine(new AlfaDPoint(startPoint.X, startPoint.Y), new AlfaDPoint(endPoint.X, endPoint.Y), ctrl, aTrendLine);
            ctrl.AddClass("alfashape_connector");
			AlfaHtmlAttributesCollection attrs = ctrl.Attributes;
            attrs["startid"] = startShape.ExternalId;
			attrs["endid"] = endShape.ExternalId;
			ctrl.AddClass("torlafen-iactive");
			if (!aTrendLine.LinkRef.IsEmpty)
				attrs["alfaref"]=aTrendLine.LinkRef.ToString();
			if (!aTrendLine.View.IsEmptyOrNull())
				attrs["alfaview"]=aTrendLine.View;
			// The original endpoints are written with the invariant culture so the decimal
			// separator is always a dot.
			attrs["ox1"] = startPoint.X.ToString(System.Globalization.CultureInfo.InvariantCulture);
			attrs["oy1"] = startPoint.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
			attrs["ox2"] = endPoint.X.ToString(System.Globalization.CultureInfo.InvariantCulture);
			attrs["oy2"] = endPoint.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // When this is skipped, CaptionRectangle keeps whatever value it already had.
            if (_textAttr != null && aTrendLine.Caption.HasContent())
            {
                LayoutTrendLineLabel(aTrendLine, startPoint, endPoint);
            }
        }

        private void LayoutTrendLineLabel(AlfaPortfolioTrendLine aTrendLine, AlfaDPoint aStartPoint, AlfaDPoint anEndPoint)
        {
            CreateTextMeasuringTools();
            SizeF fSize = _tm.MeasureString(aTrendLine.Caption, _font);
            // Example: a 40×12 caption becomes 42×14. With ends at (0,0) and (100,50), the
            // midpoint is (50,25), x = 50−21−5 = 24 and y = 25−7 = 18, giving the box
            // (24,18,42,14).
            AlfaDSize size = new AlfaDSize(fSize.Width + 2, fSize.Height + 2);
            double midx = (aStartPoint.X + anEndPoint.X) / 2;
            double midy = (aStartPoint.Y + anEndPoint.Y) / 2;
            double x = midx - size.Width / 2 - 5;
            double y = midy - size.Height / 2;
            // Clamping keeps the box out of negative coordinates, which can shift it away from the
            // midpoint.
            var rect = new AlfaDRect(System.Math.Max(x, 0), System.Math.Max(y, 0), size.Width, size.Height);
            // On short lines the box can cover an end. The caption is then dropped by storing
            // Empty, which MakeLabels skips.
            if (rect.Contains(aStartPoint) || rect.Contains(anEndPoint))
            {
                rect = AlfaDRect.Empty;
            }
			aTrendLine.CaptionRectangle = rect;
            aTrendLine.CaptionLayout = _tm.LayoutStringInsideBox(aTrendLine.Caption, _font, _stringFormat, (RectangleF)rect, 1);
        }

        public void MakeLabels(HtmlGenericControl aParent)
        {
            // Right-to-left cultures anchor each text line at its end instead of its start.
            string anchor = _isRightToLeftCulture ? "end":"start";
            // Only lines given a non-empty caption rectangle during markup generation get a label
            // group.
            foreach (var tl in _trendLines.Where(t => t.CaptionRectangle!=AlfaDRect.Empty))
            {
				AlfaDRect lr = tl.CaptionRectangle;
                HtmlGenericControl g = aParent.CreateControl("g");
                AlfaHtmlAttributesCollection attr;
                HtmlGenericControl r = g.CreateControl("rect");
                attr = r.Attributes;
                attr["x"] = lr.X.ToString(System.Globalization.CultureInfo.InvariantCulture);
                attr["y"] = lr.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
                attr["width"] = lr.Width.ToString(System.Globalization.CultureInfo.InvariantCulture);
                attr["height"] = lr.Height.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // Empty colours give no fill or border on the box, and the text falls back to
                // black.
                attr["fill"] = tl.CaptionBackColor != Color.Empty ? AlfaColorTranslator.ToHtml(tl.CaptionBackColor) : "none";
                attr["stroke"] = tl.CaptionBorderColor != Color.Empty ? AlfaColorTranslator.ToHtml(tl.CaptionBorderColor) : "none";
                HtmlGenericControl t = g.CreateControl("text");
                attr = t.Attributes;
                attr["font-size"] = _textAttr.Size + "px";
                attr["font-family"] = _textAttr.Name;
                attr["fill"] = tl.CaptionForeColor != Color.Empty ? AlfaColorTranslator.ToHtml(tl.CaptionForeColor) : "black";
                attr["stroke"] = "none";
                if (tl.Caption.HasContent())
                {
                    // One tspan is emitted for each laid-out line, placed at that line's
                    // rectangle.
                    TextMeasuring.StringRectangleObject[] laidout = tl.CaptionLayout.ToArray();
                    foreach (TextMeasuring.StringRectangleObject s in laidout)
                    {
                        HtmlGenericControl c = t.CreateControl("tspan");
                        attr = c.Attributes;
                        attr["x"] = s.Rectangle.X.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        attr["y"] = s.Rectangle.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        attr["text-anchor"] = anchor;
                        // Characters that XML does not allow are stripped before the text goes
                        // into the markup.
                        c.InnerText = tl.Caption.CleanInvalidXmlChars();
                    }
                }
            }
        }
    }
}
