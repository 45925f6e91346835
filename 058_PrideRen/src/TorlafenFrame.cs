/*
 * Turns a connector line definition into SVG markup and then into HTML controls. MakeLine shortens
 * both endpoints by the length of each arrow cap at the line width. It then builds a nameless
 * grouping element holding the start cap, the end cap and a line element. FromAlfaSvgElement
 * copies that element tree under a given parent control. The line element stores its coordinates
 * and stroke twice, plainly and with an 'o' prefix, plus the two cap offsets.
 * AlfaSvgConnectorLineDef carries the width, arrow styles, dash style, colour and caption data
 * that drive the drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.Html;
using yWorks.Algorithms;

namespace PrideRen
{
    public class AlfaSvgConnectionLines
    {
        /// <summary>
        /// Builds the SVG tree for the line and appends it under aParent; nothing is added when the
        /// builder returns null.
        /// </summary>
        public static void MakeLine(AlfaDPoint from, AlfaDPoint to, HtmlGenericControl aParent, AlfaSvgConnectorLineDef aConnectionLine)
        {
            AlfaSvgElement aSvgElement = MakeLine(from, to, aConnectionLine);
            if (aSvgElement != null)
            {
                FromAlfaSvgElement(aParent, aSvgElement);
            }
        }
        
        /// <summary>
        /// Returns a grouping root whose children are the optional start cap, the optional end cap
        /// and the line itself, in that order, so the caps precede the line in the output.
        /// </summary>
        protected static AlfaSvgElement MakeLine(AlfaDPoint from, AlfaDPoint to, AlfaSvgConnectorLineDef aConnectionLine)
        {
            double dx_i = 0;
            double dy_i = 0;

            double dx = to.X - from.X;
            double dy = to.Y - from.Y;
            double l = Math.Sqrt(dx * dx + dy * dy);
            // Guards the division when both points coincide; the direction then stays (0, 0), so
            // neither end is shifted and both cap transforms get a cosine and sine of 0.
            if (l > 0)
            {
                dy_i = dy / l;
                dx_i = dx / l;
            }

            // Moves the start point toward 'to' by the cap's length for this line width; e.g. from
            // (0,0) to (10,0) with a start offset of 3, the unit direction is (1,0) and x1 becomes
            // 3.
            ILineCap startCap = SvgLineCaps.GetStartLineCap(aConnectionLine.StartLineArrowStyle);
            double startOffset = startCap.GetLength(aConnectionLine.LineWidth);
            double startOffsetX = (startOffset) * dx_i;
            double startOffsetY = (startOffset) * dy_i;
            double x1 = from.X + startOffsetX;
            double y1 = from.Y + startOffsetY;

            // The end point moves back toward 'from' in the same way; with 'to' at (10,0) and an
            // end offset of 3, x2 becomes 7.
            ILineCap endCap = SvgLineCaps.GetEndLineCap(aConnectionLine.EndLineArrowStyle);
            double endOffset = endCap.GetLength(aConnectionLine.LineWidth);
            double endOffsetX = (endOffset) * dx_i;
            double endOffsetY = (endOffset) * dy_i;
            double x2 = to.X - endOffsetX;
            double y2 = to.Y - endOffsetY;

            // When the two offsets together exceed the length, the shortened ends have passed each
            // other and are swapped; e.g. l = 4 with offsets 3 and 3 gives x1 = 3 and x2 = 1,
            // swapped to 1 and 3. The swap happens before the cap transforms are built, so the
            // caps are placed at the swapped points too.
            if ((l - startOffset - endOffset) < 0)
            {
                double t = x1; x1 = x2; x2 = t;
                t = y1; y1 = y2; y2 = t;
            }

            // Each cap is rotated to the line direction, scaled by the line width and moved to its
            // own shortened endpoint; the two transforms differ only in their offset.
            SvgPathTransformData startLineTransform = new SvgPathTransformData
            {
                cosAngle = dx_i,
                sinAngle = dy_i,
                scaleX = aConnectionLine.LineWidth,
                scaleY = aConnectionLine.LineWidth,
                offsetX = x1,
                offsetY = y1,
            };
            SvgPathTransformData endLineTransform = new SvgPathTransformData
            {
                cosAngle = dx_i,
                sinAngle = dy_i,
                scaleY = aConnectionLine.LineWidth,
                scaleX = aConnectionLine.LineWidth,
                offsetX = x2,
                offsetY = y2,
            };

            // An empty name makes this a grouping node: FromTorlafenSvgElement adds its children
            // straight to the parent without creating an element.
            AlfaSvgElement root = new AlfaSvgElement(string.Empty);
            // BuildCap may return null; that end then gets no cap element, but the offset computed
            // above still shortens the line.
            var startLine = startCap.BuildCap(startLineTransform, aConnectionLine.LineColor);
            if (startLine != null)
            {
                startLine.AddAttribute("class", "start_cap");
                root.Children.Add(startLine);
            }
            var endLine = endCap.BuildCap(endLineTransform, aConnectionLine.LineColor);
            if (endLine != null)
            {
                endLine.AddAttribute("class", "end_cap");
                root.Children.Add(endLine);
            }

            AlfaSvgElement connection = root.CreateChild("line");
            SvgLineStyleManager.SetDashStyle(connection, aConnectionLine.LineStyle);
            AlfaNameValueCollection attributes = connection.Attributes;
            // Each value is written twice, as the live attribute and as an 'o'-prefixed copy with
            // the same value; invariant culture keeps a period as the decimal separator whatever
            // the server locale.
            attributes["x1"] = attributes["ox1"] = x1.ToString(System.Globalization.CultureInfo.InvariantCulture);
            attributes["y1"] = attributes["oy1"] = y1.ToString(System.Globalization.CultureInfo.InvariantCulture);
            attributes["x2"] = attributes["ox2"] = x2.ToString(System.Globalization.CultureInfo.InvariantCulture);
            attributes["y2"] = attributes["oy2"] = y2.ToString(System.Globalization.CultureInfo.InvariantCulture);
            attributes["stroke"] = attributes["ostroke"] = AlfaColorTranslator.ToHtml(aConnectionLine.LineColor);
            attributes["stroke-width"] = attributes["ostroke-width"] = aConnectionLine.LineWidth.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The cap offsets are kept on the line element; from (0,0) to (10,0) with offsets 3
            // and 3 this yields x1 = 3, x2 = 7, start_offset = 3 and end_offset = 3.
            attributes["start_offset"] = startOffset.ToString(System.Globalization.CultureInfo.InvariantCulture);
            attributes["end_offset"] = endOffset.ToString(System.Globalization.CultureInfo.InvariantCulture);

            return root;
        }

        /// <summary>
        /// Recursively mirrors the SVG element tree into HTML controls. A named element becomes a
        /// new control under aParent; a nameless one creates nothing, and its children attach
        /// directly to aParent. Returns the created control, aParent for a nameless element, or
        /// null for a null element.
        /// </summary>
        protected static HtmlGenericControl FromAlfaSvgElement(HtmlGenericControl aParent, AlfaSvgElement aSvgElement)
        {
            if (aSvgElement == null) return null;
            HtmlGenericControl ret = null;
            if (aSvgElement.Name.HasContent())
            {
                ret = aParent.CreateControl(aSvgElement.Name);
                AlfaNameValueCollection attributes = aSvgElement.Attributes;
                AlfaHtmlAttributesCollection attributes2 = ret.Attributes;
                foreach (String key in attributes.AllKeys)
                {
                    switch (key)
                    {
                        // The style text is split on ';' and each trimmed declaration becomes a
                        // separate style entry split at its first ':'; e.g.
                        // 'visibility:hidden;fill:red' gives visibility = hidden and fill = red.
                        // Declarations with no colon or a leading colon are skipped.
                        case "style":
                            AlfaCssStylesCollection styles = ret.Style;
                            foreach (String styleDef in attributes[key].Split(';').Select(e => e.Trim()).Where(e => e.HasContent()))
                            {
                                int delimiterPos = styleDef.IndexOf(':');
                                if (delimiterPos > 0)
                                {
                                    styles[styleDef.Substring(0, delimiterPos)] = styleDef.Substring(delimiterPos + 1);
                                }
                            }
                            break;
                        // The id goes to the control's ID property rather than the attribute
                        // collection; every other attribute is copied under its own name.
                        case "id":
                            ret.ID = attributes[key];
                            break;
                        default:
                            attributes2[key] = attributes[key];
                            break;
                    }
                }
                if (aSvgElement.Text.HasContent())
                {
                    ret.InnerText = aSvgElement.Text;
                }
            }
            else
            {
                ret = aParent;
            }
            // Children are converted in order under ret, so the children of a grouping root land
            // directly under aParent.
            foreach (AlfaSvgElement child in aSvgElement.Children)
            {
                FromAlfaSvgElement(ret, child);
            }
            return ret;
        }
    }

    /// <summary>
    /// LineColor and Caption read and write the inherited color and text fields rather than storage
    /// of their own.
    /// </summary>
    public class AlfaSvgConnectorLineDef : AlfaSvgBusinessGraphicItem
    {
        /// <summary>
        /// Sets stroke-width and also scales both cap lengths and cap transforms in MakeLine;
        /// defaults to 1.
        /// </summary>
        public double LineWidth { get; set; } = 1;

        public AlfaSvgLinkArrowStyle EndLineArrowStyle { get; set; }
        public AlfaSvgLinkArrowStyle StartLineArrowStyle { get; set; }
        public System.Drawing.Drawing2D.DashStyle LineStyle { get; set; }
        public System.Drawing.Color LineColor 
        {
            get => color;
            set => color = value;
        }

        /// <summary>
        /// Color.Empty leaves the caption colours unset; the caption rectangle starts empty and the
        /// layout list starts empty.
        /// </summary>
        public System.Drawing.Color CaptionForeColor { get; set; } = System.Drawing.Color.Empty;
        public System.Drawing.Color CaptionBackColor { get; set; } = System.Drawing.Color.Empty;
        public System.Drawing.Color CaptionBorderColor { get; set; } = System.Drawing.Color.Empty;
        public AlfaDRect CaptionRectangle { get; set; } = AlfaDRect.Empty;
        public List<QuanoLix.TextMeasuring.StringRectangleObject> CaptionLayout { get; set; } = new();
        public String LegendGroup { get; set; }
        public String LegendText { get; set; }
        public String Caption { get => text; set => text = value; }
    }
}
