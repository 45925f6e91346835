/*
 * Turns drawing calls into SVG markup. Each shape, text or image call writes one element, or a
 * small nested group, through a fragment XmlWriter into the current content builder. Gradients and
 * filters that the paint needs go once each into a shared definitions builder. Brushes and pens
 * are reduced to fill, stroke, opacity and dash attributes, GDI+ paths become path data, and text
 * is wrapped with a hidden 1×1 bitmap graphics that Dispose releases. Every number is formatted by
 * F, so the output does not depend on the current culture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace QuanoLix
{
    /// <summary>
    /// A drawing target that writes SVG markup for an HTML5 page instead of painting pixels. The
    /// drawing calls mirror those of System.Drawing.Graphics and take device coordinates. The
    /// elements are written as text between StartElementContent and EndElementContent;
    /// CreateFullSvgContent then wraps that text in the svg root together with the definitions
    /// (gradients, filters) the drawing needed. Shapes may add attributes to the element just
    /// started with WriteStartElement (or StartSemElement) through WriteAttributeString.
    /// Images are referenced by the URL name ImageRenderInfo gives them; without render info
    /// they are embedded as PNG data.
    /// </summary>
    public class Html5SvgGraphics : IDisposable
    {
        private const string SvgNamespace = "http://www.w3.org/2000/svg";
        /// <summary>
        /// A fixed id, so all shadows of a target share the one blur filter that WriteShadowPaint
        /// writes.
        /// </summary>
        private const string ShadowFilterId = "alfaShadowBlur";

        private readonly int width;
        private readonly int height;
        /// <summary>
        /// Definition markup for gradients and filters. It outlives StartElementContent, so
        /// CreateFullSvgContent emits every definition made since construction, whichever content
        /// used it.
        /// </summary>
        private readonly StringBuilder defs = new StringBuilder();
        /// <summary>
        /// Maps a definition's key to its id: the shadow filter id to itself, a colour matrix to
        /// "cm:" plus its values, and a gradient to its markup template. Its Count numbers new ids,
        /// so ids stay distinct across all prefixes.
        /// </summary>
        private readonly Dictionary<string, string> defIds = new Dictionary<string, string>();
        /// <summary>
        /// Together with writer, this is null from EndElementContent until the next Writer access.
        /// </summary>
        private StringBuilder content;
        private XmlWriter writer;
        /// <summary>
        /// Not reset by StartElementContent, so ids stay unique over all contents of the target.
        /// </summary>
        private int elementCounter;
        private int shadowSize;
        private int devShadowSize;
        /// <summary>
        /// Made on first use by MeasureGraphics, for text measuring only; released in Dispose.
        /// </summary>
        private Bitmap measureBitmap;
        private Graphics measureGraphics;
        private bool disposed;

        /// <summary>
        /// A target of the size (device pixels) of the picture to write.
        /// </summary>
        public Html5SvgGraphics(int aWidth, int aHeight)
        {
            width = aWidth;
            height = aHeight;
            // Filters are on unless the caller turns them off.
            SupportFilters = true;
        }

        /// <summary>
        /// Whether SVG filters may be used (blurred shadows, colour matrices of images). Without
        /// them shadows are plain semi-transparent shapes.
        /// </summary>
        public bool SupportFilters { get; set; }

        /// <summary>
        /// Gives the images their URL names; null embeds the images as data.
        /// </summary>
        public NodeImageRenderInfo ImageRenderInfo { get; set; }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        /// <summary>
        /// The shadow offset in logical units (for GetShadowRectangle) and in device pixels (for
        /// the blur of the shadow).
        /// </summary>
        public void SetShadowSize(int aShadowSize, int aDevShadowSize)
        {
            shadowSize = aShadowSize;
            devShadowSize = aDevShadowSize;
        }

        #region Content

        /// <summary>
        /// Starts a new element content; what was written before and not taken with
        /// EndElementContent is dropped.
        /// </summary>
        public void StartElementContent()
        {
            CloseWriter();
            content = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            // Fragment conformance lets the content hold several top-level elements with no root,
            // since the root comes from CreateFullSvgContent.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.OmitXmlDeclaration = true;
            settings.Indent = false;
            writer = XmlWriter.Create(content, settings);
        }

        /// <summary>
        /// Closes the elements still open and returns the markup written since
        /// StartElementContent ("" when none was started).
        /// </summary>
        public string EndElementContent()
        {
            // No writer means nothing was drawn since the last EndElementContent.
            if (writer == null) return "";
            // Closing before reading moves buffered text into the builder and adds end tags for
            // groups still open, such as an unpaired StartSemElement.
            CloseWriter();
            string result = content.ToString();
            // The next Writer access then starts a fresh content.
            content = null;
            return result;
        }

        /// <summary>
        /// The whole SVG document: the svg root of the target's size, the definitions and the
        /// element content.
        /// </summary>
        public string CreateFullSvgContent(string anElementContent)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<svg xmlns=\"").Append(SvgNamespace).Append("\"");
            sb.Append(" width=\"").Append(width.ToString(CultureInfo.InvariantCulture)).Append('"');
            sb.Append(" height=\"").Append(height.ToString(CultureInfo.InvariantCulture)).Append('"');
            // A viewBox equal to the size makes one user unit one device pixel, so the device
            // coordinates of the drawing calls map directly.
            sb.Append(" viewBox=\"0 0 ").Append(width.ToString(CultureInfo.InvariantCulture)).Append(' ')
                .Append(height.ToString(CultureInfo.InvariantCulture)).Append("\">");
            if (defs.Length > 0)
            {
                sb.Append("<defs>").Append(defs).Append("</defs>");
            }
            // The content is inserted as is, with no escaping, so it has to be markup such as
            // EndElementContent returns; null adds nothing.
            sb.Append(anElementContent ?? "");
            sb.Append("</svg>");
            return sb.ToString();
        }

        private void CloseWriter()
        {
            if (writer == null) return;
            // Closing a fragment writer ends every element still open.
            writer.Flush();
            writer.Close();
            // Null makes the next Writer access start a new content.
            writer = null;
        }

        private XmlWriter Writer
        {
            get
            {
                // A lazy start: shape calls made before StartElementContent still get a writer,
                // and their markup is returned by the next EndElementContent.
                if (writer == null) StartElementContent();
                return writer;
            }
        }

        public void WriteStartElement(string aName)
        {
            Writer.WriteStartElement(aName);
        }

        public void WriteEndElement()
        {
            Writer.WriteEndElement();
        }

        /// <summary>
        /// Adds an attribute to the element started last (before any of its content).
        /// </summary>
        public void WriteAttributeString(string aName, string aValue)
        {
            Writer.WriteAttributeString(aName, aValue ?? "");
        }

        /// <summary>
        /// A new id, unique within this target.
        /// </summary>
        public string GetElementId()
        {
            // The pre-increment makes the first id alfa_e1, then alfa_e2 and so on.
            elementCounter++;
            return "alfa_e" + elementCounter.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Starts a group for the drawing of one object: the group carries the object's reference,
        /// its bounds and its hint. EndSemElement closes it.
        /// </summary>
        public void StartSemElement(AlfaReference aRef, Rectangle aShape, string aHint)
        {
            XmlWriter w = Writer;
            // The g stays open, so shapes drawn until EndSemElement become its children; callers
            // have to pair the two calls.
            w.WriteStartElement("g");
            w.WriteAttributeString("class", "semElement");
            if (aRef != null && !aRef.IsEmpty)
            {
                // An empty or null reference adds no alfaref attribute.
                w.WriteAttributeString("alfaref", aRef.ToRefString());
            }
            // Example: a shape (10, 20, 100, 50) gives bounds="10,20,100,50".
            w.WriteAttributeString("bounds", string.Join(",", new string[] { F(aShape.X), F(aShape.Y), F(aShape.Width), F(aShape.Height) }));
            if (!string.IsNullOrEmpty(aHint))
            {
                w.WriteAttributeString("tooltip", aHint);
            }
        }

        public void EndSemElement()
        {
            // Ends the element opened last; when every shape closes its own elements, that is the
            // group from StartSemElement.
            Writer.WriteEndElement();
        }

        #endregion

        #region Shadows

        /// <summary>
        /// The shadow of a logical rectangle: its left and top edges moved right and down by the
        /// shadow size (the right and bottom edges stay), as the screen drawing does it.
        /// </summary>
        public AlfaDRect GetShadowRectangle(AlfaDRect aRect)
        {
            // Example: with shadow size 4, a rect from (10, 20) to (110, 70) becomes (14, 24) to
            // (110, 70).
            AlfaDRect result = new AlfaDRect(aRect);
            result.Left += shadowSize;
            result.Top += shadowSize;
            return result;
        }

        /// <summary>
        /// The shadow as a (rounded) rectangle; aRoundSize is the corner ellipse box.
        /// </summary>
        public void DrawShadowRectangle(Rectangle aRect, Size aRoundSize)
        {
            XmlWriter w = Writer;
            w.WriteStartElement("rect");
            WriteRectAttributes(aRect.X, aRect.Y, aRect.Width, aRect.Height);
            WriteRoundAttributes(aRoundSize);
            WriteShadowPaint();
            w.WriteEndElement();
        }

        public void DrawShadowEllipse(Rectangle aRect)
        {
            XmlWriter w = Writer;
            w.WriteStartElement("ellipse");
            WriteEllipseAttributes(aRect.X, aRect.Y, aRect.Width, aRect.Height);
            WriteShadowPaint();
            w.WriteEndElement();
        }

        public void DrawShadowPath(GraphicsPath aPath)
        {
            // An empty path writes nothing rather than a path element without data.
            if (aPath == null || aPath.PointCount == 0) return;
            XmlWriter w = Writer;
            w.WriteStartElement("path");
            w.WriteAttributeString("d", CreatePathData(aPath));
            WriteShadowPaint();
            w.WriteEndElement();
        }

        // Dim grey at 70 % opacity, as the screen shadow; blurred when filters may be used.
        private void WriteShadowPaint()
        {
            XmlWriter w = Writer;
            w.WriteAttributeString("fill", "#696969");
            w.WriteAttributeString("fill-opacity", "0.7");
            w.WriteAttributeString("stroke", "none");
            // With filters off, or a device shadow size of 0, the shadow stays a sharp
            // semi-transparent shape.
            if (SupportFilters && devShadowSize > 0)
            {
                // The filter definition is written once per target; later shadows only reference
                // it.
                if (!defIds.ContainsKey(ShadowFilterId))
                {
                    defIds[ShadowFilterId] = ShadowFilterId;
                    // The filter region grows by 20 % on each side, so the blur that spreads past
                    // the shape's box is not cut off.
                    defs.Append("<filter id=\"").Append(ShadowFilterId).Append("\" x=\"-20%\" y=\"-20%\" width=\"140%\" height=\"140%\">");
                    // Example: a device shadow size of 6 gives stdDeviation 3, and a size of 1
                    // gives 0.5, which is raised to 1.
                    defs.Append("<feGaussianBlur stdDeviation=\"").Append(F(Math.Max(1, devShadowSize / 2.0))).Append("\"/>");
                    defs.Append("</filter>");
                }
                w.WriteAttributeString("filter", "url(#" + ShadowFilterId + ")");
            }
        }

        #endregion

        /// <summary>
        /// Whether outlines drawn with the pen should be moved by half a pixel to lie on pixel
        /// centres: true for pens of an odd whole width (1, 3 ...).
        /// </summary>
        public bool CheckHalfPixelOffset(Pen aPen)
        {
            if (aPen == null) return false;
            // Example: width 0.4 rounds to 0, is raised to 1 and counts as odd. Width 2.5 rounds
            // to 2, because Math.Round rounds halves to even, and gives false. Width 3.5 rounds to
            // 4.
            int w = (int)Math.Round(aPen.Width);
            if (w < 1) w = 1;
            return w % 2 == 1;
        }

        #region Rectangles

        /// <summary>
        /// The overloads differ only in what they pass to WriteRect: a null pen for fills, a null
        /// brush for outlines, and Size.Empty for square corners.
        /// </summary>
        public void DrawRectangle(Pen aPen, int x, int y, int aWidth, int aHeight)
        {
            WriteRect(aPen, null, x, y, aWidth, aHeight, Size.Empty);
        }

        public void DrawRectangle(Pen aPen, float x, float y, float aWidth, float aHeight)
        {
            WriteRect(aPen, null, x, y, aWidth, aHeight, Size.Empty);
        }

        public void DrawRectangle(Pen aPen, Brush aBrush, Rectangle aRect)
        {
            WriteRect(aPen, aBrush, aRect.X, aRect.Y, aRect.Width, aRect.Height, Size.Empty);
        }

        /// <summary>
        /// A rectangle with rounded corners; aRoundSize is the corner ellipse box (not a radius).
        /// </summary>
        public void DrawRectangle(Pen aPen, Rectangle aRect, Size aRoundSize)
        {
            WriteRect(aPen, null, aRect.X, aRect.Y, aRect.Width, aRect.Height, aRoundSize);
        }

        public void DrawRectangle(Pen aPen, Brush aBrush, Rectangle aRect, Size aRoundSize)
        {
            WriteRect(aPen, aBrush, aRect.X, aRect.Y, aRect.Width, aRect.Height, aRoundSize);
        }

        public void FillRectangle(Brush aBrush, int x, int y, int aWidth, int aHeight)
        {
            WriteRect(null, aBrush, x, y, aWidth, aHeight, Size.Empty);
        }

        public void FillRectangle(Brush aBrush, float x, float y, float aWidth, float aHeight)
        {
            WriteRect(null, aBrush, x, y, aWidth, aHeight, Size.Empty);
        }

        public void FillRectangle(Brush aBrush, Rectangle aRect, Size aRoundSize)
        {
            WriteRect(null, aBrush, aRect.X, aRect.Y, aRect.Width, aRect.Height, aRoundSize);
        }

        private void WriteRect(Pen aPen, Brush aBrush, double x, double y, double w, double h, Size aRoundSize)
        {
            XmlWriter xw = Writer;
            xw.WriteStartElement("rect");
            WriteRectAttributes(x, y, w, h);
            WriteRoundAttributes(aRoundSize);
            WritePaint(aPen, aBrush);
            xw.WriteEndElement();
        }

        private void WriteRectAttributes(double x, double y, double w, double h)
        {
            XmlWriter xw = Writer;
            xw.WriteAttributeString("x", F(x));
            xw.WriteAttributeString("y", F(y));
            // Negative sizes become 0, since SVG accepts no negative width or height; the shape
            // then draws nothing.
            xw.WriteAttributeString("width", F(Math.Max(0, w)));
            xw.WriteAttributeString("height", F(Math.Max(0, h)));
        }

        private void WriteRoundAttributes(Size aRoundSize)
        {
            // Both sides of the corner box must be positive. Example: a box of 10×6 gives rx 5 and
            // ry 3, while a 0 in either keeps square corners.
            if (aRoundSize.Width > 0 && aRoundSize.Height > 0)
            {
                Writer.WriteAttributeString("rx", F(aRoundSize.Width / 2.0));
                Writer.WriteAttributeString("ry", F(aRoundSize.Height / 2.0));
            }
        }

        #endregion

        #region Ellipses, lines, polygons and paths

        public void DrawEllipse(Pen aPen, Rectangle aRect)
        {
            WriteEllipse(aPen, null, aRect);
        }

        public void DrawEllipse(Pen aPen, Brush aBrush, Rectangle aRect)
        {
            WriteEllipse(aPen, aBrush, aRect);
        }

        public void FillEllipse(Brush aBrush, Rectangle aRect)
        {
            WriteEllipse(null, aBrush, aRect);
        }

        private void WriteEllipse(Pen aPen, Brush aBrush, Rectangle aRect)
        {
            XmlWriter w = Writer;
            w.WriteStartElement("ellipse");
            WriteEllipseAttributes(aRect.X, aRect.Y, aRect.Width, aRect.Height);
            WritePaint(aPen, aBrush);
            w.WriteEndElement();
        }

        private void WriteEllipseAttributes(double x, double y, double w, double h)
        {
            XmlWriter xw = Writer;
            // Turns the bounding box into centre and radii. Example: (10, 20, 40, 30) gives cx 30,
            // cy 35, rx 20, ry 15.
            xw.WriteAttributeString("cx", F(x + w / 2.0));
            xw.WriteAttributeString("cy", F(y + h / 2.0));
            xw.WriteAttributeString("rx", F(Math.Max(0, w / 2.0)));
            xw.WriteAttributeString("ry", F(Math.Max(0, h / 2.0)));
        }

        public void DrawLine(Pen aPen, Point pt1, Point pt2)
        {
            XmlWriter w = Writer;
            // Lines are stroke only; the null brush writes fill none.
            w.WriteStartElement("line");
            w.WriteAttributeString("x1", F(pt1.X));
            w.WriteAttributeString("y1", F(pt1.Y));
            w.WriteAttributeString("x2", F(pt2.X));
            w.WriteAttributeString("y2", F(pt2.Y));
            WritePaint(aPen, null);
            w.WriteEndElement();
        }

        public void DrawLines(Pen aPen, Point[] aPoints)
        {
            // A polyline stays open, while the polygon overloads close back to the first point.
            WritePoly("polyline", aPen, null, aPoints);
        }

        public void DrawPolygon(Pen aPen, Point[] aPoints)
        {
            WritePoly("polygon", aPen, null, aPoints);
        }

        public void DrawPolygon(Pen aPen, Brush aBrush, Point[] aPoints)
        {
            WritePoly("polygon", aPen, aBrush, aPoints);
        }

        public void FillPolygon(Brush aBrush, Point[] aPoints)
        {
            WritePoly("polygon", null, aBrush, aPoints);
        }

        private void WritePoly(string anElement, Pen aPen, Brush aBrush, Point[] aPoints)
        {
            // Null or empty point arrays write nothing.
            if (aPoints == null || aPoints.Length == 0) return;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < aPoints.Length; i++)
            {
                if (i > 0) sb.Append(' ');
                // Example: the points (0, 0) and (10, 5) give points="0,0 10,5".
                sb.Append(F(aPoints[i].X)).Append(',').Append(F(aPoints[i].Y));
            }
            XmlWriter w = Writer;
            w.WriteStartElement(anElement);
            w.WriteAttributeString("points", sb.ToString());
            WritePaint(aPen, aBrush);
            w.WriteEndElement();
        }

        public void DrawPath(Pen aPen, GraphicsPath aPath)
        {
            WritePath(aPen, null, aPath);
        }

        public void DrawPath(Pen aPen, Brush aBrush, GraphicsPath aPath)
        {
            WritePath(aPen, aBrush, aPath);
        }

        public void FillPath(Brush aBrush, GraphicsPath aPath)
        {
            WritePath(null, aBrush, aPath);
        }

        private void WritePath(Pen aPen, Brush aBrush, GraphicsPath aPath)
        {
            if (aPath == null || aPath.PointCount == 0) return;
            XmlWriter w = Writer;
            w.WriteStartElement("path");
            w.WriteAttributeString("d", CreatePathData(aPath));
            WritePaint(aPen, aBrush);
            // The fill rule matters only for filled paths: Winding maps to nonzero and Alternate
            // to evenodd.
            if (aBrush != null)
            {
                w.WriteAttributeString("fill-rule", aPath.FillMode == FillMode.Winding ? "nonzero" : "evenodd");
            }
            w.WriteEndElement();
        }

        /// <summary>
        /// The SVG path data of a GDI+ path: its figures as move, line and cubic Bézier segments,
        /// closed where the path closes them.
        /// </summary>
        private static string CreatePathData(GraphicsPath aPath)
        {
            // PathPoints and PathTypes run in parallel, with one type byte per point.
            PointF[] points = aPath.PathPoints;
            byte[] types = aPath.PathTypes;
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < points.Length)
            {
                // The mask keeps the point kind (Start, Line or Bezier) and drops flag bits such
                // as CloseSubpath, which is checked separately below.
                int type = types[i] & (int)PathPointType.PathTypeMask;
                if (type == (int)PathPointType.Start)
                {
                    sb.Append('M').Append(F(points[i].X)).Append(',').Append(F(points[i].Y)).Append(' ');
                    i++;
                }
                else if (type == (int)PathPointType.Bezier && i + 2 < points.Length)
                {
                    sb.Append('C');
                    for (int k = 0; k < 3; k++)
                    {
                        sb.Append(F(points[i + k].X)).Append(',').Append(F(points[i + k].Y)).Append(' ');
                    }
                    i += 3;
                }
                else
                {
                    sb.Append('L').Append(F(points[i].X)).Append(',').Append(F(points[i].Y)).Append(' ');
                    i++;
                }
                // types[i - 1] is the last point just consumed, where GDI+ sets the close flag.
                // Example: a rectangle figure at (0,0) (10,0) (10,5) (0,5) with types Start, Line,
                // Line, Line|Close gives "M0,0 L10,0 L10,5 L0,5 Z".
                if ((types[i - 1] & (int)PathPointType.CloseSubpath) != 0)
                {
                    sb.Append("Z ");
                }
            }
            // TrimEnd drops the space that each segment leaves behind.
            return sb.ToString().TrimEnd();
        }

        #endregion

        #region Images

        public void DrawImage(NodeImage anImage, Rectangle aDestRect, Rectangle aSrcRect, GraphicsUnit aSrcUnit)
        {
            WriteImage(anImage, aDestRect, aSrcRect, null);
        }

        /// <summary>
        /// The colour matrix becomes an feColorMatrix filter when filters may be used; otherwise
        /// only its alpha factor is kept (as the image's opacity).
        /// </summary>
        public void DrawImage(NodeImage anImage, Rectangle aDestRect, RectangleF aSrcRect, GraphicsUnit aSrcUnit, ImageAttributes anImageAttrs, ColorMatrix aMatrix)
        {
            WriteImage(anImage, aDestRect, aSrcRect, aMatrix);
        }

        private void WriteImage(NodeImage anImage, Rectangle aDestRect, RectangleF aSrcRect, ColorMatrix aMatrix)
        {
            // Nothing is drawn for a null image, or for one that yields no href (no URL name and
            // no bitmap).
            if (anImage == null) return;
            string href = GetImageHref(anImage);
            if (string.IsNullOrEmpty(href)) return;

            XmlWriter w = Writer;
            Image img = anImage.Image;
            // A part of the image is shown through a nested viewport whose view box is that part.
            bool partial = img != null && !aSrcRect.IsEmpty &&
                (aSrcRect.X != 0 || aSrcRect.Y != 0 || aSrcRect.Width != img.Width || aSrcRect.Height != img.Height);
            // Example: a 100×50 image with source (50, 0, 50, 50) and destination (10, 10, 20, 20)
            // gives a nested svg at 10,10 sized 20×20. Its viewBox "50 0 50 50" shows the right
            // half of the full-size image, scaled to 20×20.
            if (partial)
            {
                w.WriteStartElement("svg");
                WriteRectAttributes(aDestRect.X, aDestRect.Y, aDestRect.Width, aDestRect.Height);
                w.WriteAttributeString("viewBox", F(aSrcRect.X) + " " + F(aSrcRect.Y) + " " + F(aSrcRect.Width) + " " + F(aSrcRect.Height));
                w.WriteAttributeString("preserveAspectRatio", "none");
                w.WriteStartElement("image");
                // Inside the viewport the image keeps its own size, so the view box does the
                // cropping, not the image.
                WriteRectAttributes(0, 0, img.Width, img.Height);
            }
            else
            {
                w.WriteStartElement("image");
                WriteRectAttributes(aDestRect.X, aDestRect.Y, aDestRect.Width, aDestRect.Height);
            }
            // preserveAspectRatio none stretches the picture to the destination rectangle.
            w.WriteAttributeString("preserveAspectRatio", "none");
            w.WriteAttributeString("href", href);
            if (aMatrix != null)
            {
                if (SupportFilters)
                {
                    w.WriteAttributeString("filter", "url(#" + GetColorMatrixFilterId(aMatrix) + ")");
                }
                else if (aMatrix.Matrix33 != 1f)
                {
                    // Example: Matrix33 0.5 gives opacity 0.5. Values outside 0..1 are clamped,
                    // and 1 writes nothing.
                    w.WriteAttributeString("opacity", F(Math.Max(0, Math.Min(1, aMatrix.Matrix33))));
                }
            }
            w.WriteEndElement();
            // Closes the nested svg opened for a partial image.
            if (partial) w.WriteEndElement();
        }

        private string GetImageHref(NodeImage anImage)
        {
            if (ImageRenderInfo != null)
            {
                // The render info's registered copy wins when it has a URL name. Otherwise the
                // image's own URL name is used, and only then embedded data.
                NodeImage registered = ImageRenderInfo.AdjoinImage(anImage);
                if (registered != null && !string.IsNullOrEmpty(registered.UrlName))
                    return registered.UrlName;
            }
            if (!string.IsNullOrEmpty(anImage.UrlName)) return anImage.UrlName;
            if (anImage.Image == null) return null;
            using (MemoryStream ms = new MemoryStream())
            {
                // Locks the Image object, so other code that locks the same image does not use it
                // while Save runs.
                lock (anImage.Image)
                {
                    anImage.Image.Save(ms, ImageFormat.Png);
                }
                // The PNG is embedded inline as a data URI, so the markup grows with the image
                // size.
                return "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
            }
        }

        // GDI+ multiplies the row vector (r g b a 1) by the matrix; SVG rows give one output
        // channel each, so SVG row i is GDI+ column i.
        private string GetColorMatrixFilterId(ColorMatrix aMatrix)
        {
            StringBuilder values = new StringBuilder();
            // The loop order gives SVG's four rows of five values. Row i takes GDI+ rows 0 to 4 of
            // column i, and the fifth value is the translation.
            for (int col = 0; col < 4; col++)
            {
                for (int row = 0; row < 5; row++)
                {
                    if (values.Length > 0) values.Append(' ');
                    values.Append(F(aMatrix[row, col]));
                }
            }
            // The "cm:" prefix keeps matrix keys apart from gradient templates in the shared
            // defIds, and equal matrices reuse one filter.
            string key = "cm:" + values;
            string id;
            if (!defIds.TryGetValue(key, out id))
            {
                // Example: with the shadow filter and one gradient already in defIds, the next
                // matrix gets alfaCm2.
                id = "alfaCm" + defIds.Count.ToString(CultureInfo.InvariantCulture);
                defIds[key] = id;
                defs.Append("<filter id=\"").Append(id).Append("\"><feColorMatrix type=\"matrix\" values=\"")
                    .Append(values).Append("\"/></filter>");
            }
            return id;
        }

        #endregion

        #region Text

        /// <summary>
        /// The size of the text in the font, measured as on the screen.
        /// </summary>
        public SizeF MeasureString(string aText, Font aFont)
        {
            // Null or empty text, or a missing font, measures as empty instead of reaching GDI+.
            if (string.IsNullOrEmpty(aText) || aFont == null) return SizeF.Empty;
            return MeasureGraphics.MeasureString(aText, aFont);
        }

        /// <summary>
        /// Writes the text into the layout rectangle: wrapped at word boundaries to its width
        /// (unless the format says NoWrap), aligned as the format says, transformed by the matrix
        /// when one is given.
        /// </summary>
        public void DrawString(string aText, Font aFont, Brush aBrush, RectangleF aLayoutRect, StringFormat aFormat, Matrix aMatrix)
        {
            if (string.IsNullOrEmpty(aText) || aFont == null) return;
            // Without a format the generic default applies, with wrapping allowed and near
            // alignment on both axes.
            StringFormat format = aFormat ?? StringFormat.GenericDefault;

            // Wrapping needs both the NoWrap flag off and a positive width; otherwise only line
            // breaks split the text.
            bool wrap = (format.FormatFlags & StringFormatFlags.NoWrap) == 0 && aLayoutRect.Width > 0;
            List<string> lines = SplitLines(aText, aFont, wrap ? aLayoutRect.Width : 0);

            // Converts points to CSS pixels at 96 per inch: 9 pt gives 12 px.
            float fontPx = aFont.SizeInPoints * 96f / 72f;
            FontFamily family = aFont.FontFamily;
            float emHeight = family.GetEmHeight(aFont.Style);
            // Ascent and line spacing scale the family's design units by the em height. Example:
            // 12 px with an ascent of 1600 out of 2000 gives 9.6 px. The fixed factors 0.8 and 1.2
            // apply when the em height is 0.
            float ascent = emHeight > 0 ? fontPx * family.GetCellAscent(aFont.Style) / emHeight : fontPx * 0.8f;
            float lineHeight = emHeight > 0 ? fontPx * family.GetLineSpacing(aFont.Style) / emHeight : fontPx * 1.2f;
            float textHeight = lineHeight * lines.Count;

            float top = aLayoutRect.Y;
            // Vertical alignment needs a layout height. Example: height 40 with two lines of 15 px
            // gives textHeight 30, so Center moves the top down by 5 and Far by 10.
            if (aLayoutRect.Height > 0)
            {
                if (format.LineAlignment == StringAlignment.Center) top += (aLayoutRect.Height - textHeight) / 2f;
                else if (format.LineAlignment == StringAlignment.Far) top += aLayoutRect.Height - textHeight;
            }
            // Horizontal alignment moves the anchor point, and text-anchor aligns each line on
            // that point.
            float x = aLayoutRect.X;
            string anchor = "start";
            if (format.Alignment == StringAlignment.Center)
            {
                x += aLayoutRect.Width / 2f;
                anchor = "middle";
            }
            else if (format.Alignment == StringAlignment.Far)
            {
                x += aLayoutRect.Width;
                anchor = "end";
            }

            XmlWriter w = Writer;
            bool transformed = aMatrix != null && !aMatrix.IsIdentity;
            if (transformed)
            {
                // Elements holds m11, m12, m21, m22, dx and dy, the same order as SVG's matrix(a b
                // c d e f).
                float[] m = aMatrix.Elements;
                w.WriteStartElement("g");
                w.WriteAttributeString("transform", "matrix(" + F(m[0]) + " " + F(m[1]) + " " + F(m[2]) + " " + F(m[3]) + " " + F(m[4]) + " " + F(m[5]) + ")");
            }
            w.WriteStartElement("text");
            w.WriteAttributeString("x", F(x));
            // The y attribute is the first baseline, so the ascent is added to the top.
            w.WriteAttributeString("y", F(top + ascent));
            w.WriteAttributeString("font-family", family.Name);
            w.WriteAttributeString("font-size", F(fontPx) + "px");
            if (aFont.Bold) w.WriteAttributeString("font-weight", "bold");
            if (aFont.Italic) w.WriteAttributeString("font-style", "italic");
            if (aFont.Underline || aFont.Strikeout)
            {
                // When both underline and strikeout are set, only underline is written.
                w.WriteAttributeString("text-decoration", aFont.Underline ? "underline" : "line-through");
            }
            w.WriteAttributeString("text-anchor", anchor);
            // xml:space preserve keeps runs of spaces that SVG would otherwise collapse.
            w.WriteAttributeString("xml", "space", null, "preserve");
            // Text without a brush is painted black.
            WritePaint(null, aBrush ?? Brushes.Black);
            for (int i = 0; i < lines.Count; i++)
            {
                w.WriteStartElement("tspan");
                w.WriteAttributeString("x", F(x));
                // Each tspan restarts at x, and every line after the first drops by one line
                // height.
                if (i > 0) w.WriteAttributeString("dy", F(lineHeight));
                w.WriteString(lines[i]);
                w.WriteEndElement();
            }
            w.WriteEndElement();
            if (transformed) w.WriteEndElement();
        }

        // The text's lines, each wrapped at spaces to the width when the width is positive.
        private List<string> SplitLines(string aText, Font aFont, float aWidth)
        {
            List<string> result = new List<string>();
            // CRLF and lone CR both become LF, so every line-break style splits paragraphs the
            // same way.
            string[] paragraphs = aText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            foreach (string paragraph in paragraphs)
            {
                // Empty paragraphs stay as empty lines, so blank lines count toward the text
                // height.
                if (aWidth <= 0 || paragraph.Length == 0)
                {
                    result.Add(paragraph);
                    continue;
                }
                // Splitting on single spaces keeps doubled spaces as empty words, and joining the
                // words restores the same spaces.
                string[] words = paragraph.Split(' ');
                string line = "";
                foreach (string word in words)
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    // A word goes on the current line unless the line would then be wider than the
                    // width. The first word of a line always goes on it, so a word wider than the
                    // width still gets its own line. Example: width 50, with "ab cd" measuring 45
                    // px, keeps both words on one line.
                    if (line.Length > 0 && MeasureGraphics.MeasureString(candidate, aFont).Width > aWidth)
                    {
                        result.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
                result.Add(line);
            }
            return result;
        }

        private Graphics MeasureGraphics
        {
            get
            {
                // Made on first use, so targets that draw no text never create the bitmap.
                if (measureGraphics == null)
                {
                    measureBitmap = new Bitmap(1, 1);
                    measureGraphics = Graphics.FromImage(measureBitmap);
                }
                return measureGraphics;
            }
        }

        #endregion

        #region Paint

        // Writes stroke and fill; a missing or transparent pen or brush gives "none".
        private void WritePaint(Pen aPen, Brush aBrush)
        {
            XmlWriter w = Writer;
            // The fill is written before the stroke; a missing brush means no fill at all.
            if (aBrush == null)
            {
                w.WriteAttributeString("fill", "none");
            }
            else
            {
                WriteFill(aBrush);
            }

            Color penColor = aPen == null ? Color.Empty : GetPenColor(aPen);
            // A null pen, or one whose colour has zero alpha, writes stroke none and skips width
            // and dashes.
            if (aPen == null || penColor.A == 0)
            {
                w.WriteAttributeString("stroke", "none");
                return;
            }
            w.WriteAttributeString("stroke", ToHtmlColor(penColor));
            // Example: alpha 128 gives stroke-opacity 0.5.
            if (penColor.A < 255) w.WriteAttributeString("stroke-opacity", F(penColor.A / 255.0));
            // A zero or negative width draws as 1, and the dash lengths scale with this width.
            float penWidth = aPen.Width > 0 ? aPen.Width : 1f;
            w.WriteAttributeString("stroke-width", F(penWidth));
            string dashes = GetDashArray(aPen, penWidth);
            if (dashes != null) w.WriteAttributeString("stroke-dasharray", dashes);
        }

        private static Color GetPenColor(Pen aPen)
        {
            // Pens of other types take their brush's single colour, so gradient or hatch pens
            // stroke in one colour.
            if (aPen.PenType == PenType.SolidColor) return aPen.Color;
            return GetBrushColor(aPen.Brush);
        }

        private void WriteFill(Brush aBrush)
        {
            XmlWriter w = Writer;
            // Gradient brushes fill by reference to a definition; every other brush fills with its
            // single colour.
            LinearGradientBrush linear = aBrush as LinearGradientBrush;
            if (linear != null)
            {
                w.WriteAttributeString("fill", "url(#" + GetLinearGradientId(linear) + ")");
                return;
            }
            PathGradientBrush radial = aBrush as PathGradientBrush;
            if (radial != null)
            {
                w.WriteAttributeString("fill", "url(#" + GetRadialGradientId(radial) + ")");
                return;
            }
            Color color = GetBrushColor(aBrush);
            // A transparent colour writes fill none rather than an invisible fill.
            if (color.A == 0)
            {
                w.WriteAttributeString("fill", "none");
                return;
            }
            w.WriteAttributeString("fill", ToHtmlColor(color));
            if (color.A < 255) w.WriteAttributeString("fill-opacity", F(color.A / 255.0));
        }

        // The one colour that stands for a brush: solid colour, hatch foreground, gradient start.
        private static Color GetBrushColor(Brush aBrush)
        {
            SolidBrush solid = aBrush as SolidBrush;
            if (solid != null) return solid.Color;
            HatchBrush hatch = aBrush as HatchBrush;
            if (hatch != null) return hatch.ForegroundColor;
            LinearGradientBrush linear = aBrush as LinearGradientBrush;
            if (linear != null) return linear.LinearColors[0];
            PathGradientBrush path = aBrush as PathGradientBrush;
            if (path != null) return path.CenterColor;
            return Color.Black;
        }

        // The gradient runs along the brush rectangle's horizontal middle line, transformed as the
        // brush is (that carries its angle).
        private string GetLinearGradientId(LinearGradientBrush aBrush)
        {
            RectangleF r = aBrush.Rectangle;
            // Example: a brush rectangle (0, 0, 100, 20) with an identity transform runs from (0,
            // 10) to (100, 10).
            PointF[] ends = new PointF[] { new PointF(r.Left, r.Top + r.Height / 2f), new PointF(r.Right, r.Top + r.Height / 2f) };
            // The using disposes the Matrix that the Transform getter returns, once it has
            // transformed the end points.
            using (Matrix m = aBrush.Transform)
            {
                m.TransformPoints(ends);
            }
            StringBuilder sb = new StringBuilder();
            // userSpaceOnUse puts the gradient in the same device coordinates as the shapes rather
            // than in the shape's own box. The {0} is left for AddGradient to fill in.
            sb.Append("<linearGradient id=\"{0}\" gradientUnits=\"userSpaceOnUse\"");
            sb.Append(" x1=\"").Append(F(ends[0].X)).Append("\" y1=\"").Append(F(ends[0].Y)).Append('"');
            sb.Append(" x2=\"").Append(F(ends[1].X)).Append("\" y2=\"").Append(F(ends[1].Y)).Append("\">");
            AppendStops(sb, GetBlend(aBrush), aBrush.LinearColors);
            sb.Append("</linearGradient>");
            return AddGradient(sb.ToString(), "alfaLg");
        }

        // Centre colour at the centre point, surround colour at the farthest corner.
        private string GetRadialGradientId(PathGradientBrush aBrush)
        {
            RectangleF r = aBrush.Rectangle;
            PointF c = aBrush.CenterPoint;
            double radius = 0;
            PointF[] corners = new PointF[] { new PointF(r.Left, r.Top), new PointF(r.Right, r.Top), new PointF(r.Left, r.Bottom), new PointF(r.Right, r.Bottom) };
            foreach (PointF p in corners)
            {
                // Example: rectangle (0, 0, 30, 40) with centre (0, 0) gives radius 50, the
                // distance to (30, 40).
                radius = Math.Max(radius, Math.Sqrt((p.X - c.X) * (p.X - c.X) + (p.Y - c.Y) * (p.Y - c.Y)));
            }
            Color[] surround = aBrush.SurroundColors;
            // Only the first surround colour is used; with none, the gradient is the centre colour
            // throughout.
            Color outer = surround != null && surround.Length > 0 ? surround[0] : aBrush.CenterColor;
            StringBuilder sb = new StringBuilder();
            sb.Append("<radialGradient id=\"{0}\" gradientUnits=\"userSpaceOnUse\"");
            sb.Append(" cx=\"").Append(F(c.X)).Append("\" cy=\"").Append(F(c.Y)).Append("\" r=\"").Append(F(radius)).Append("\">");
            // A path gradient's blend positions run from the boundary (0) to the centre (1).
            AppendStop(sb, 0, aBrush.CenterColor);
            AppendStop(sb, 1, outer);
            sb.Append("</radialGradient>");
            return AddGradient(sb.ToString(), "alfaRg");
        }

        private static ColorBlend GetBlend(LinearGradientBrush aBrush)
        {
            try
            {
                ColorBlend blend = aBrush.InterpolationColors;
                // Fewer than two colours count as no blend.
                if (blend != null && blend.Colors != null && blend.Colors.Length > 1) return blend;
            }
            catch (ArgumentException)
            {
                // No interpolation colours are set: the two linear colours apply.
            }
            return null;
        }

        private static void AppendStops(StringBuilder sb, ColorBlend aBlend, Color[] aLinearColors)
        {
            if (aBlend != null)
            {
                // Blend positions from 0 to 1 become stop offsets directly; when the arrays differ
                // in length, the loop stops at the shorter one.
                for (int i = 0; i < aBlend.Colors.Length && i < aBlend.Positions.Length; i++)
                {
                    AppendStop(sb, aBlend.Positions[i], aBlend.Colors[i]);
                }
                return;
            }
            // Without a blend, the first and last linear colours mark the two ends.
            AppendStop(sb, 0, aLinearColors[0]);
            AppendStop(sb, 1, aLinearColors[aLinearColors.Length - 1]);
        }

        private static void AppendStop(StringBuilder sb, double anOffset, Color aColor)
        {
            sb.Append("<stop offset=\"").Append(F(anOffset)).Append("\" stop-color=\"").Append(ToHtmlColor(aColor)).Append('"');
            // The colour's alpha goes to stop-opacity, since ToHtmlColor drops it.
            if (aColor.A < 255) sb.Append(" stop-opacity=\"").Append(F(aColor.A / 255.0)).Append('"');
            sb.Append("/>");
        }

        // Equal gradients share one definition.
        private string AddGradient(string aTemplate, string aPrefix)
        {
            string id;
            // The template, still holding {0}, is the key, so equal gradients map to one id.
            if (!defIds.TryGetValue(aTemplate, out id))
            {
                // Example: the first gradient made after the shadow filter gets alfaLg1.
                id = aPrefix + defIds.Count.ToString(CultureInfo.InvariantCulture);
                defIds[aTemplate] = id;
                defs.Append(aTemplate.Replace("{0}", id));
            }
            return id;
        }

        private static string GetDashArray(Pen aPen, float aWidth)
        {
            float[] pattern;
            switch (aPen.DashStyle)
            {
                // The built-in styles give dash and gap lengths in pen widths. Solid and any other
                // style return null, so no dasharray is written.
                case DashStyle.Dash: pattern = new float[] { 3, 1 }; break;
                case DashStyle.Dot: pattern = new float[] { 1, 1 }; break;
                case DashStyle.DashDot: pattern = new float[] { 3, 1, 1, 1 }; break;
                case DashStyle.DashDotDot: pattern = new float[] { 3, 1, 1, 1, 1, 1 }; break;
                case DashStyle.Custom: pattern = aPen.DashPattern; break;
                default: return null;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < pattern.Length; i++)
            {
                if (i > 0) sb.Append(',');
                // GDI+ dash lengths are multiples of the pen width.
                sb.Append(F(pattern[i] * aWidth));
            }
            // Example: Dash with a pen width of 2 gives "6,2".
            return sb.ToString();
        }

        private static string ToHtmlColor(Color aColor)
        {
            // Alpha is dropped, and callers write it as a separate opacity. Example: (255, 128, 0)
            // gives #ff8000.
            return "#" + aColor.R.ToString("x2") + aColor.G.ToString("x2") + aColor.B.ToString("x2");
        }

        // Numbers in the invariant culture with at most two decimals.
        private static string F(double aValue)
        {
            // Example: 2.0 / 3 gives 0.67 and 10 gives 10. Integer arguments reach here by
            // implicit conversion.
            return Math.Round(aValue, 2).ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        public void Dispose()
        {
            // The flag makes repeated Dispose calls do nothing.
            if (disposed) return;
            disposed = true;
            // A writer of an unfinished content is closed, and its markup is not returned.
            if (writer != null)
            {
                writer.Close();
                writer = null;
            }
            if (measureGraphics != null)
            {
                measureGraphics.Dispose();
                measureGraphics = null;
            }
            if (measureBitmap != null)
            {
                measureBitmap.Dispose();
                measureBitmap = null;
            }
        }
    }
}
