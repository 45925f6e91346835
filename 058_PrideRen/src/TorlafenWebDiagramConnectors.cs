/*
 * Turns diagram connector links into one SVG layer for a web page. CreateSvgConnectorsLayer walks
 * the links and draws each one into the shared AlfaSvgGraphics `_g` as its own semantic element:
 * an optional title, the line, then its attached text boxes. It hands that element to the caller's
 * callback. Text boxes with shadows pull drop shadow filters from a per-size cache in `_filters`.
 * ToHtmlControl then writes the cached filters and clip regions into `defs`, followed by every
 * element drawn into `_g`. Dispose releases `_g` and drops the cache, so it must come after the
 * layer is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen.Html;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PrideRen
{
    public class AlfaWebDiagramConnectors : AlfaSvgConnectionLines, IDisposable
    {
        #region class SvgDropShadowFilter

        private class SvgDropShadowFilter
        {
            /// <summary>
            /// Static and incremented with Interlocked, so filter ids stay unique across every
            /// instance and thread in the process (dropshadow1, dropshadow2, ...). Two layers on
            /// the same page therefore cannot collide on an id.
            /// </summary>
            private static int _idCounter = 0;
            private readonly int dx;
            private readonly int dy;
            private AlfaSvgElement _svgElement = null;

            // properties

            internal int ShadowSize { get; private set; }
            internal string id { get; private set; }
            /// <summary>
            /// The offset is converted to device units once, with the draw state's scale at
            /// construction time. A cached filter keeps those dx/dy values even if the scale
            /// changes later.
            /// </summary>
            internal SvgDropShadowFilter(AlfaDiagramDrawState aDrawState, int aShadowSize)
            {
                ShadowSize = aShadowSize;
                id = "dropshadow" + Interlocked.Increment(ref _idCounter).ToString(CultureInfo.InvariantCulture);
                dx = aDrawState.ToDevXSize(aShadowSize);
                dy = aDrawState.ToDevYSize(aShadowSize);
            }
            /// <summary>
            /// This method creates a chain of elements, similar to the following example. A bug[1] does not
            /// allow Chrome to correctly do the resize, because the scale of the dropshadow filter is based
            /// on the total diagram size, instead of the element size, therefore no filterUnits attribute is set.
            /// <![CDATA[
            /// <filter id="dropshadow8">
            ///     <feGaussianBlur />
            ///     <feOffset dx="8" dy="8" result="offsetblur" />
            ///     <feFlood />
            ///     <feComposite in2="offsetblur" operator="in" />
            ///     <feMerge>
            ///         <feMergeNode />
            ///         <feMergeNode />
            ///     </feMerge>
            /// </filter>
            /// ]]>
            /// [1] https://issues.chromium.org/issues/41497933
            /// </summary>
            internal AlfaSvgElement AsSvgElement
            {
                get
                {
                    // Built lazily on first read and cached, so every later read returns the same
                    // element instance.
                    if (_svgElement is not null)
                        return _svgElement;

                    var chromeBugWrapper = new AlfaSvgElement("filter");
                    chromeBugWrapper.AddAttribute("id", id);

                    // The blur primitive gets no attributes here.
                    chromeBugWrapper.CreateChild("feGaussianBlur");
                    var feOffset = chromeBugWrapper.CreateChild("feOffset");
                    feOffset.AddAttribute("dx", dx.ToString(CultureInfo.InvariantCulture));
                    feOffset.AddAttribute("dy", dy.ToString(CultureInfo.InvariantCulture));
                    // The name "offsetblur" is what feComposite's in2 refers to, so both strings
                    // must change together.
                    feOffset.AddAttribute("result", "offsetblur");

                    // The flood and composite are important to make Safari work, I've discovered no reason for that
                    // but the awnsers in this SO issue may provide a hint if this is removed in the future:
                    // https://stackoverflow.com/questions/24295043/svg-filter-with-shadow-applied-to-fill-but-not-stroke
                    chromeBugWrapper.CreateChild("feFlood"); // <-- CRITICAL
                    var feComposite = chromeBugWrapper.CreateChild("feComposite"); // <-- CRITICAL
                    feComposite.AddAttribute("in2", "offsetblur"); // <-- CRITICAL
                    feComposite.AddAttribute("operator", "in"); // <-- CRITICAL

                    var feMerge = chromeBugWrapper.CreateChild("feMerge");
                    // Neither merge node gets an `in` attribute.
                    feMerge.CreateChild("feMergeNode");
                    feMerge.CreateChild("feMergeNode");

                    _svgElement = chromeBugWrapper;
                    return _svgElement;
                }
            }

        }

        #endregion

        private readonly AlfaDiagramDrawState _drawState;

        private readonly AlfaSvgGraphics _g;
        private readonly Size _size;
        /// <summary>
        /// Holds one filter per distinct shadow size. It is filled by FindOrCreateDropShadowFilter
        /// and read by ToHtmlControl.
        /// </summary>
        private List<SvgDropShadowFilter> _filters = new List<SvgDropShadowFilter>();

        public AlfaWebDiagramConnectors(AlfaDiagramDrawState aDrawState, Size aDiagramSize)
        {
            _drawState = aDrawState;
            _size = aDiagramSize;
            // The canvas is sized to the whole diagram. Everything drawn in any call accumulates
            // here until Dispose.
            _g = new AlfaSvgGraphics(aDiagramSize.Width, aDiagramSize.Height);
        }

        /// <summary>
        /// CreateSvgConnectorsLayer
        /// </summary>
        /// <param name="aConnectors"></param>
        /// <param name="aParent"></param>
        /// <param name="anOnConnectorCreated">
        /// A callback to handle mapping the SVG element to the original diagram item.
        /// </param>
        public HtmlGenericControl CreateSvgConnectorsLayer(
            IEnumerable<AlfaDiagramUserLink> aConnectors,
            HtmlGenericControl aParent,
            Action<AlfaDiagramUserLink, AlfaSvgElement> anOnConnectorCreated)
        {
            foreach (AlfaDiagramUserLink dulink in aConnectors)
            {
                // The start here is paired with EndSemElement in the finally block. This keeps the
                // element nesting balanced even when a cast or a callback below throws; the
                // exception still propagates.
                var node = _g.StartSemElement(AlfaReference.Empty);
                try
                {
                    if (dulink.ToolTip.HasContent())
                        _g.CreateNewElement("title").Text = dulink.ToolTip;

                    // Hard cast: a link whose shape is not a line shape throws
                    // InvalidCastException here.
                    var line = (AlfaDiagramLineShape)dulink.Shape;
                    var aUsrP = line.GetStartPoint(false);
                    // Start and end points are taken in user coordinates and mapped to device
                    // coordinates as doubles, so no rounding happens before MakeLine.
                    aUsrP = _drawState.ToDevDoublePoint(aUsrP);

                    var aUsrP2 = line.GetEndPoint(false);
                    aUsrP2 = _drawState.ToDevDoublePoint(aUsrP2);

                    var penAttr = dulink.PenAttr;
                    // The width comes from the pen the shape actually creates, not from the stored
                    // attributes. The pen is disposed right after its width is read.
                    using (var pen = dulink.Shape.CreatePen())
                    {
                        penAttr.Width = pen.Width;
                    }

                    // Arrow styles are translated from the bitmap arrow styles into SVG arrow
                    // styles. Color, width and dash style are copied from penAttr.
                    var lineDef = new AlfaSvgConnectorLineDef()
                    {
                        StartLineArrowStyle = SvgLineCaps.GetSvgArrowStylrFromBitmapArrowStyle(dulink.StartArrow.Style),
                        EndLineArrowStyle = SvgLineCaps.GetSvgArrowStylrFromBitmapArrowStyle(dulink.EndArrow.Style),
                        LineColor = penAttr.Color,
                        LineWidth = penAttr.Width,
                        LineStyle = penAttr.Style
                    };

                    var lineElement = MakeLine(aUsrP, aUsrP2, lineDef);
                    node.AddChild(lineElement);
                    // Attached text boxes are drawn through `_g` while this link's semantic
                    // element is still open.
                    foreach (AlfaDiagramTextBox textBox in dulink.AttachedBoxes)
                        MakeAttachedTextBox(textBox);

                    // Called after the link's content is complete but before the element is
                    // closed. The callback receives the semantic node, not the bare line element.
                    anOnConnectorCreated(dulink, node);
                }
                finally
                {
                    _g.EndSemElement();
                }
            }
            // `_g` accumulates across calls, so calling this method a second time on the same
            // instance would also emit the links from the first call.
            return ToHtmlControl(aParent);
        }

        protected HtmlGenericControl ToHtmlControl(HtmlGenericControl aParent)
        {
            var svgParent = aParent.CreateAttributedSVGControl();

            var svgAttributes = svgParent.Attributes;
            // Invariant culture keeps the numbers free of locale-specific separators.
            svgAttributes["width"] = this._size.Width.ToString(CultureInfo.InvariantCulture);
            svgAttributes["height"] = this._size.Height.ToString(CultureInfo.InvariantCulture);
            svgAttributes["xmlns"] = "http://www.w3.org/2000/svg";
            svgAttributes["xmlns:xlink"] = "http://www.w3.org/1999/xlink";

            // Definitions are written before the drawn elements so that `filter:url(#...)` and
            // clip references point to ids already present. Only clips with a non-null region are
            // emitted.
            var defs = svgParent.CreateControl("defs");
            foreach (SvgDropShadowFilter aShadowFilter in _filters)
            {
                FromAlfaSvgElement(defs, aShadowFilter.AsSvgElement);
            }
            foreach (AlfaClip clip in _g.Clips.Where(c => c.ClipRegion is not null))
            {
                FromAlfaSvgElement(defs, clip.AsSvgElement);
            }

            foreach (AlfaSvgElement e in _g.Elements)
            {
                FromAlfaSvgElement(svgParent, e);
            }
            return svgParent;
        }

        private SvgDropShadowFilter FindOrCreateDropShadowFilter(int aShadowSize)
        {
            // Filters are shared by shadow size. All shadows in one layer use
            // `_drawState.ShadowSize`, so in practice this list usually holds a single filter.
            var existing = _filters.FirstOrDefault(f => f.ShadowSize == aShadowSize);
            if (existing != null)
                return existing;

            var newFilter = new SvgDropShadowFilter(_drawState, aShadowSize);
            _filters.Add(newFilter);
            return newFilter;
        }

        private void MakeAttachedTextBox(
            AlfaDiagramTextBox aTextBox)
        {
            // Hard cast: a text box whose consistent shape is not a node shape throws here.
            var shape = (AlfaDiagramNodeShape)aTextBox.GetConsistentShape();
            AlfaDRect usrR = new AlfaDRect(aTextBox.Box);
            Rectangle aDevR = _drawState.ToDevRect(usrR);

            Color nbcolr = shape.BackColor;
            Color charcolr = shape.GetBorderColor();

            if (nbcolr.IsEmpty && charcolr.IsEmpty &&
                nbcolr == Color.Transparent && charcolr == Color.Transparent)
                return;

            AlfaDRect ur2 = AlfaDRect.Empty;
            double roundSize2 = 0;
            // Computes the inner rectangle and round size for a double border, and may adjust
            // usrR. aDevR was already computed from the unadjusted box.
            shape.GetDoubleBorderRectangleAndRoundSize(ref usrR, ref ur2, ref roundSize2);


            using (Pen hatchPen = shape.CreatePen())
            {
                var tag = _g.DrawRectangle(hatchPen, aDevR.X, aDevR.Y, aDevR.Width, aDevR.Height);
                if (hatchPen.DashStyle != DashStyle.Solid)
                {
                    SvgLineStyleManager.SetDashStyle(tag, hatchPen.DashStyle);
                }

                var attrs = tag.Attributes;
                // Empty or transparent backgrounds give "none"; any other color gives its HTML
                // form, for example Color.Red gives "Red". The same fill is reused for the inner
                // border rectangle.
                string fill = nbcolr.IsEmpty || nbcolr == Color.Transparent
                    ? "none" : ColorTranslator.ToHtml(nbcolr);
                attrs["fill"] = fill;

                if (shape.BoxRounded && aTextBox.RoundSize > 0)
                {
                    // to DevSize + limitation
                    double rds = Math.Min(aTextBox.RoundSize, Math.Min(usrR.Width, usrR.Height));
                    // The radius is first limited to the box's smaller side, then converted and
                    // clamped to 0..size-1. Example: RoundSize 20 on a 10x30 box gives rds 10; if
                    // that maps to 40 device units on a 40-wide rect, rx becomes 39.
                    int aRoundX = Math.Max(0, Math.Min(_drawState.ToDevXSize(rds), aDevR.Width - 1));
                    int aRoundY = Math.Max(0, Math.Min(_drawState.ToDevYSize(rds), aDevR.Height - 1));
                    attrs["rx"] = aRoundX.ToString(CultureInfo.InvariantCulture);
                    attrs["ry"] = aRoundY.ToString(CultureInfo.InvariantCulture);
                }
                if (aTextBox.Shadow && _drawState.ShadowSize > 0)
                {
                    // style="filter:url(#dropshadow8)"
                    var dropshadowFilter = FindOrCreateDropShadowFilter(_drawState.ShadowSize);
                    // This overwrites any earlier style attribute. The referenced filter id is
                    // emitted into defs by ToHtmlControl.
                    attrs["style"] = $"filter:url(#{dropshadowFilter.id})";
                }
                if (shape.BoxDoubleBorder && shape.DoubleBorderSize > 0)
                {
                    // to device values and draw
                    Rectangle aDevR2 = _drawState.ToDevRect(ur2);
                    // The inner rectangle uses the same pen and fill but gets no shadow filter and
                    // no dash style.
                    var tag2 = _g.DrawRectangle(hatchPen, aDevR2.X, aDevR2.Y, aDevR2.Width, aDevR2.Height);
                    if (shape.BoxRounded && roundSize2 > 0)
                    {
                        // to DevSize + limitation
                        double rds = Math.Min(roundSize2, Math.Min(ur2.Width, ur2.Height));
                        int aRoundX = Math.Max(0, Math.Min(_drawState.ToDevXSize(rds), aDevR2.Width - 1));
                        int aRoundY = Math.Max(0, Math.Min(_drawState.ToDevYSize(rds), aDevR2.Height - 1));
                        tag2.AddAttribute("rx", aRoundX.ToString(CultureInfo.InvariantCulture));
                        tag2.AddAttribute("ry", aRoundY.ToString(CultureInfo.InvariantCulture));
                    }
                    tag2.Attributes["fill"] = fill;
                }
            }

            AlfaDRect rt = AlfaDRect.Empty;
            // Text is drawn only when the shape yields a text rectangle.
            if (shape.GetTextRectangle(usrR, ref rt))
            {
                AlfaDRect drt = _drawState.ToDevDoubleRect(rt);

                RectangleF textRectangle = RectangleF.Empty;     // intial infinite
                // A clone lets GetTextRectangleInfo fold in rotation without altering the
                // graphics' live transform.
                Matrix clonedTransform = _g.Transform.Clone();

                TextAttributes ta = shape.TextAttr;
                shape.GetTextRectangleInfo(ta, ref drt, ref textRectangle, ref clonedTransform);

                // set rotation transform
                Matrix aSaveTransform = _g.Transform;
                // The rotated transform applies only to this DrawString. The saved transform is
                // restored right after, otherwise later boxes and lines would be drawn rotated
                // too.
                _g.Transform = clonedTransform;

                using (var format = _drawState.CreateStringFormat(ta))
                using (var cnFont = shape.CreateFont(ta))
                using (var cnBrush = shape.CreateTextBrush(ta))
                    _g.DrawString(shape.Text, cnFont, cnBrush, textRectangle, format);

                //reset transform
                _g.Transform = aSaveTransform;
            }
        }


        /// <summary>
        /// The disposedValue guard makes repeated calls no-ops. `_filters` is nulled even when
        /// `disposing` is false, so FindOrCreateDropShadowFilter would fail after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing && _g is not null)
                    _g.Dispose();

                _filters = null;
                disposedValue = true;
            }
        }

        private bool disposedValue;

        /// <summary>
        /// Call this only after ToHtmlControl has produced its output, because the graphics that
        /// hold the drawn elements are disposed here.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
