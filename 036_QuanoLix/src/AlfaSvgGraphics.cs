/*
 * Stands in for a GDI+ Graphics and records each drawing call as an SVG element instead of pixels.
 * Every shape call goes through a private Write helper into AddShape, which sets fill, stroke,
 * transform and clip attributes, computes the covered bounds and hands the element to
 * AppendElement. AppendElement puts it into the innermost open group on the containers stack, or
 * into the top-level list when no group is open. The world transform, the clip region with its
 * lazily built clip definition, and one id counter used for both semantic elements and gradients
 * are shared by all calls. Start calls must be paired with their End calls, StartUsingCurrentClip
 * must come before the drawing it should clip, and Dispose releases the GDI+ objects this instance
 * owns.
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
using Newtonsoft.Json.Linq;

namespace QuanoLix
{
    /// <summary>
    /// A drawing target that builds an SVG document tree (AlfaSvgElement) instead of painting
    /// pixels. The drawing calls mirror those of System.Drawing.Graphics and take device
    /// coordinates; the current Transform is written as the transform attribute of each drawn
    /// element. Between StartUsingCurrentClip and StopUsingCurrentClip the drawn elements are
    /// clipped by the current Clip; StartClipGroup/EndClipGroup clip a whole group. Semantic
    /// elements (StartSemElement/EndSemElement) group what is drawn for one diagram object.
    /// GetSvgText writes the whole document: the clip and gradient definitions, the scripts
    /// added with AddJavaScript and the elements.
    /// </summary>
    public class AlfaSvgGraphics : IDisposable
    {
        private const string SvgNamespace = "http://www.w3.org/2000/svg";
        private const string XLinkNamespace = "http://www.w3.org/1999/xlink";

        /// <summary>
        /// Used only for the width and height attributes of the root in GetSvgText and
        /// GetSvgShellAsJson; shapes drawn outside this size are still recorded.
        /// </summary>
        private readonly int width;
        private readonly int height;
        /// <summary>
        /// Receives an element only while no group is open; otherwise the element goes into the
        /// open group at the top of containers.
        /// </summary>
        private readonly AlfaSvgElementArray elements = new AlfaSvgElementArray();
        /// <summary>
        /// A flat list of every semantic element in start order, however deeply they are nested in
        /// the tree.
        /// </summary>
        private readonly AlfaSvgSemElementArray semElements = new AlfaSvgSemElementArray();
        private readonly List<AlfaClip> clips = new List<AlfaClip>();
        /// <summary>
        /// Gradient definitions built by CreateLinearGradient; GetSvgText writes them into defs
        /// after the clip paths.
        /// </summary>
        private readonly List<AlfaSvgElement> defs = new List<AlfaSvgElement>();
        private readonly List<string> scripts = new List<string>();
        /// <summary>
        /// Open groups, innermost on top, mixing semantic elements and clip groups in the order
        /// they were opened.
        /// </summary>
        private readonly Stack<AlfaSvgElement> containers = new Stack<AlfaSvgElement>();
        /// <summary>
        /// Only the open clip groups, so EndClipGroup can find the innermost one even when semantic
        /// elements were opened above it.
        /// </summary>
        private readonly Stack<AlfaSvgElement> clipGroups = new Stack<AlfaSvgElement>();
        /// <summary>
        /// Owned by this instance: it is disposed when replaced and in Dispose, and callers only
        /// ever get clones of it.
        /// </summary>
        private Matrix transform = new Matrix();
        /// <summary>
        /// Null means no clip (unlimited drawing area).
        /// </summary>
        private Region clip;
        /// <summary>
        /// Definition of the current clip, built on first use and then reused, so every element
        /// clipped by the same region refers to one clipPath; it is reset whenever the clip
        /// changes.
        /// </summary>
        private AlfaClip currentClipDef;
        private bool useCurrentClip;
        /// <summary>
        /// One counter for the "sem" and "grad" prefixes, so ids stay unique across both kinds,
        /// e.g. sem1, grad2, sem3.
        /// </summary>
        private int idCounter;
        /// <summary>
        /// Created on first text measurement by MeasureGraphics and released in Dispose.
        /// </summary>
        private Bitmap measureBitmap;
        private Graphics measureGraphics;
        private bool disposed;

        /// <summary>
        /// A target of the size (device pixels) of the picture to write.
        /// </summary>
        public AlfaSvgGraphics(int aWidth, int aHeight)
        {
            width = aWidth;
            height = aHeight;
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        /// <summary>
        /// The top-level elements drawn so far (a semantic element or clip group holds what was
        /// drawn inside it).
        /// </summary>
        public AlfaSvgElementArray Elements
        {
            get { return elements; }
        }

        /// <summary>
        /// The clip paths the elements refer to; they belong into the defs of the document.
        /// </summary>
        public IList<AlfaClip> Clips
        {
            get { return clips; }
        }

        #region Document

        /// <summary>
        /// Adds a script, written into the document in its own script element.
        /// </summary>
        public void AddJavaScript(string aScript)
        {
            // Null or empty scripts are ignored, so no empty script element is written.
            if (!string.IsNullOrEmpty(aScript)) scripts.Add(aScript);
        }

        /// <summary>
        /// Removes all drawn elements and semantic elements and closes every open group, so the
        /// next element drawn is the first top-level one. Clip and gradient definitions stay.
        /// </summary>
        public void ClearSvgElements()
        {
            elements.Clear();
            semElements.Clear();
            // Emptying both stacks closes all open groups at once, so a later EndClipGroup or
            // EndSemElement has nothing left to pop.
            containers.Clear();
            clipGroups.Clear();
        }

        /// <summary>
        /// Creates an element without paint attributes (a "title", "desc" ...) in the current
        /// group and returns it.
        /// </summary>
        public AlfaSvgElement CreateNewElement(string aName)
        {
            AlfaSvgElement e = new AlfaSvgElement(aName);
            AppendElement(e);
            return e;
        }

        /// <summary>
        /// The whole document as SVG text (without XML declaration).
        /// </summary>
        public string GetSvgText()
        {
            StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
            XmlTextWriter w = new XmlTextWriter(sw);
            // Adds no indentation or line breaks between elements.
            w.Formatting = Formatting.None;
            // Nested elements are written without a namespace argument, so they come out
            // unprefixed under this default namespace.
            w.WriteStartElement("svg", SvgNamespace);
            // Declaring the xlink prefix on the root lets WriteElement write image attributes as
            // xlink:href without repeating the declaration.
            w.WriteAttributeString("xmlns", "xlink", null, XLinkNamespace);
            w.WriteAttributeString("version", "1.1");
            w.WriteAttributeString("width", width.ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("height", height.ToString(CultureInfo.InvariantCulture));
            // The defs element is only written when there are clip paths or gradients to put in
            // it.
            if (clips.Count > 0 || defs.Count > 0)
            {
                w.WriteStartElement("defs");
                foreach (AlfaClip c in clips)
                {
                    c.WriteToXml(w);
                }
                foreach (AlfaSvgElement d in defs)
                {
                    WriteElement(w, d);
                }
                w.WriteEndElement();
            }
            // Each script gets its own element, and CDATA spares the script text from escaping
            // characters such as < and &.
            foreach (string script in scripts)
            {
                w.WriteStartElement("script");
                w.WriteAttributeString("type", "text/ecmascript");
                w.WriteCData(script);
                w.WriteEndElement();
            }
            // Elements are written in drawing order, so in the rendered SVG a later element covers
            // an earlier one.
            for (int i = 0; i < elements.Count; i++)
            {
                WriteElement(w, elements[i]);
            }
            w.WriteEndElement();
            w.Flush();
            return sw.ToString();
        }

        /// <summary>
        /// The document without its elements, in the JSON form of AlfaClip.ToJson: the svg root
        /// { tagName, attributes as [name, value] pairs, children } whose only child is the defs
        /// element with the clip paths.
        /// </summary>
        public JObject GetSvgShellAsJson()
        {
            JObject svg = new JObject();
            svg.Add("tagName", new JValue("svg"));
            svg.Add("attributes", new JArray()
            {
                new JArray() { new JValue("xmlns"), new JValue(SvgNamespace) },
                new JArray() { new JValue("xmlns:xlink"), new JValue(XLinkNamespace) },
                new JArray() { new JValue("width"), new JValue(width.ToString(CultureInfo.InvariantCulture)) },
                new JArray() { new JValue("height"), new JValue(height.ToString(CultureInfo.InvariantCulture)) }
            });
            JObject jDefs = new JObject();
            jDefs.Add("tagName", new JValue("defs"));
            jDefs.Add("attributes", new JArray());
            // Only clip paths go into the shell; gradient definitions and scripts are left out of
            // the JSON.
            JArray defChildren = new JArray();
            foreach (AlfaClip c in clips)
            {
                // Clips without a region are skipped here, while GetSvgText passes every clip to
                // WriteToXml.
                if (c.ClipRegion != null) defChildren.Add(c.ToJson());
            }
            jDefs.Add("children", defChildren);
            svg.Add("children", new JArray() { jDefs });
            return svg;
        }

        private static void WriteElement(XmlTextWriter w, AlfaSvgElement e)
        {
            // An element without a name only groups its children.
            if (e.Name.Length == 0)
            {
                // The nameless node's own attributes and text are dropped; its children are
                // written in its place, one level up.
                for (int i = 0; i < e.Children.Count; i++) WriteElement(w, e.Children[i]);
                return;
            }
            w.WriteStartElement(e.Name);
            foreach (string key in e.Attributes.AllKeys)
            {
                if (key == null) continue;
                string value = e.Attributes[key] ?? "";
                // The prefix is mapped to its namespace and only the local part is kept:
                // "xlink:href" becomes href in the xlink namespace, and "xml:space" becomes space
                // in the xml namespace.
                if (key.StartsWith("xlink:", StringComparison.Ordinal))
                    w.WriteAttributeString("xlink", key.Substring(6), XLinkNamespace, value);
                else if (key.StartsWith("xml:", StringComparison.Ordinal))
                    w.WriteAttributeString("xml", key.Substring(4), "http://www.w3.org/XML/1998/namespace", value);
                else if (key == "xmlns" || key.StartsWith("xmlns:", StringComparison.Ordinal))
                    continue;
                else
                    w.WriteAttributeString(key, value);
            }
            // Text is written before the children, and WriteString escapes markup characters in
            // it.
            if (e.Text.Length > 0) w.WriteString(e.Text);
            for (int i = 0; i < e.Children.Count; i++) WriteElement(w, e.Children[i]);
            w.WriteEndElement();
        }

        #endregion

        #region Semantic elements and groups

        /// <summary>
        /// Opens a group for one object; what is drawn until EndSemElement goes into it.
        /// </summary>
        public AlfaSvgSemElement StartSemElement(AlfaReference aRef, PointF[] aShape, string aHint)
        {
            // The outline is stored already mapped through the current transform; drawn shapes
            // instead keep local coordinates plus a transform attribute. A null outline stays
            // null.
            AlfaSvgSemElement se = new AlfaSvgSemElement(NewId("sem"), aRef, TransformPoints(aShape), aHint);
            // The semantic element is added to the current group before it is pushed, so semantic
            // elements nest inside one another and inside clip groups.
            AppendElement(se);
            containers.Push(se);
            semElements.Add(se);
            return se;
        }

        /// <summary>
        /// Opens a group for one object without outline and hint.
        /// </summary>
        public AlfaSvgSemElement StartSemElement(AlfaReference aRef)
        {
            return StartSemElement(aRef, null, "");
        }

        /// <summary>
        /// Closes the innermost open semantic element (and any group left open inside it).
        /// </summary>
        public void EndSemElement()
        {
            // Pops until a semantic element has been removed, so clip groups left open inside it
            // close as well; with no semantic element open, every group is closed.
            while (containers.Count > 0)
            {
                AlfaSvgElement top = containers.Pop();
                // Clip groups popped here stay on clipGroups, and EndClipGroup later sees that
                // they are no longer open.
                if (top is AlfaSvgSemElement) break;
            }
        }

        /// <summary>
        /// The semantic elements in the order they were started.
        /// </summary>
        public AlfaSvgSemElementArray GetSemElements()
        {
            return semElements;
        }

        /// <summary>
        /// Opens a group clipped to the rectangle; what is drawn until EndClipGroup goes into it.
        /// </summary>
        public void StartClipGroup(Rectangle aShape)
        {
            // The rectangle is mapped through the current transform, and the group gets no
            // transform attribute, so its clip path is in the same coordinates as the group's user
            // space.
            Region r = new Region(aShape);
            r.Transform(transform);
            AlfaClip c = new AlfaClip(r);
            r.Dispose();
            clips.Add(c);
            AlfaSvgElement g = new AlfaSvgElement("g");
            // Every clip group gets its own clip definition, even when the rectangle is the same
            // as an earlier one.
            g.AddAttribute("clip-path", "url(#" + c.id + ")");
            AppendElement(g);
            containers.Push(g);
            clipGroups.Push(g);
        }

        /// <summary>
        /// Closes the innermost open clip group (and anything left open inside it).
        /// </summary>
        public void EndClipGroup()
        {
            // Does nothing when no clip group is open.
            if (clipGroups.Count == 0) return;
            AlfaSvgElement g = clipGroups.Pop();
            // The group may already have been closed by EndSemElement; it is then only dropped
            // from clipGroups.
            if (!containers.Contains(g)) return;
            // Pops down to and including the group, which also closes any semantic element left
            // open inside it.
            while (containers.Count > 0 && containers.Pop() != g) { }
        }

        /// <summary>
        /// SVG path data of a closed polygon through the points; "" for fewer than two points.
        /// </summary>
        public string CreatePathData(PointF[] aShape)
        {
            // Three points (0,0), (10,0), (10,5) give "M0,0 L10,0 L10,5 Z".
            if (aShape == null || aShape.Length < 2) return "";
            StringBuilder sb = new StringBuilder();
            sb.Append('M').Append(F(aShape[0].X)).Append(',').Append(F(aShape[0].Y));
            for (int i = 1; i < aShape.Length; i++)
            {
                sb.Append(" L").Append(F(aShape[i].X)).Append(',').Append(F(aShape[i].Y));
            }
            sb.Append(" Z");
            return sb.ToString();
        }

        #endregion

        #region Transform and clip

        /// <summary>
        /// A copy of the current world transform; setting it copies the given matrix.
        /// </summary>
        public Matrix Transform
        {
            // Returns a clone, so changing the result has no effect here; the caller owns and
            // disposes it.
            get { return transform.Clone(); }
            set
            {
                // Null resets to identity; the value is cloned, so the caller keeps ownership of
                // its own matrix.
                Matrix m = value == null ? new Matrix() : value.Clone();
                transform.Dispose();
                transform = m;
            }
        }

        public void RotateTransform(float angle)
        {
            // Prepend applies the rotation before the existing transform, in the local coordinates
            // of what is drawn next.
            transform.Rotate(angle, MatrixOrder.Prepend);
        }

        public void TranslateTransform(float dx, float dy, MatrixOrder order)
        {
            transform.Translate(dx, dy, order);
        }

        public void ResetTransform()
        {
            transform.Reset();
        }

        /// <summary>
        /// A copy of the current clip region (infinite when none is set); setting it copies the
        /// region, null removes the clip.
        /// </summary>
        public Region Clip
        {
            // Returns a clone owned by the caller; with no clip this is a new infinite Region.
            get { return clip == null ? new Region() : clip.Clone(); }
            // Stores a clone, so the caller may dispose its region; null removes the clip.
            set { SetClipRegion(value == null ? null : value.Clone()); }
        }

        public void IntersectClip(Rectangle rect)
        {
            IntersectClip((RectangleF)rect);
        }

        public void IntersectClip(RectangleF rect)
        {
            // The temporary region is only read by SetClip, so it can be disposed right after the
            // call.
            using (Region r = new Region(rect))
            {
                IntersectClip(r);
            }
        }

        public void IntersectClip(Region aRegion)
        {
            SetClip(aRegion, CombineMode.Intersect);
        }

        public void SetClip(Region region, CombineMode combineMode)
        {
            // A null region leaves the clip unchanged, whatever the combine mode.
            if (region == null) return;
            if (combineMode == CombineMode.Replace)
            {
                SetClipRegion(region.Clone());
                return;
            }
            // No clip counts as an infinite region: Intersect then gives exactly the given region,
            // while Union leaves the clip infinite.
            Region r = clip == null ? new Region() : clip.Clone();
            switch (combineMode)
            {
                case CombineMode.Intersect: r.Intersect(region); break;
                case CombineMode.Union: r.Union(region); break;
                case CombineMode.Xor: r.Xor(region); break;
                case CombineMode.Exclude: r.Exclude(region); break;
                // Complement keeps the part of the given region that lies outside the current
                // clip.
                case CombineMode.Complement: r.Complement(region); break;
            }
            // SetClipRegion takes ownership of r, which is why r is not disposed here.
            SetClipRegion(r);
        }

        /// <summary>
        /// From now on the drawn elements are clipped by the current clip.
        /// </summary>
        public void StartUsingCurrentClip()
        {
            // Only elements drawn afterwards get a clip-path; elements already drawn keep what
            // they have.
            useCurrentClip = true;
        }

        public void StopUsingCurrentClip()
        {
            useCurrentClip = false;
        }

        private void SetClipRegion(Region aRegion)
        {
            // Takes ownership of aRegion and disposes the region it replaces.
            if (clip != null) clip.Dispose();
            clip = aRegion;
            // The definition of the old clip stays in Clips: elements drawn before refer to it.
            currentClipDef = null;
        }

        private string GetCurrentClipId()
        {
            // No clip gives null, and AddShape then writes no clip-path attribute.
            if (clip == null) return null;
            if (currentClipDef == null)
            {
                // The definition is created on first use after each clip change and added to
                // Clips, so GetSvgText writes it into defs.
                currentClipDef = new AlfaClip(clip);
                clips.Add(currentClipDef);
            }
            return currentClipDef.id;
        }

        #endregion

        #region Shapes

        public AlfaSvgElement DrawRectangle(Pen pen, int x, int y, int width, int height)
        {
            return WriteRect(pen, null, x, y, width, height);
        }

        public AlfaSvgElement DrawRectangle(Pen pen, float x, float y, float width, float height)
        {
            return WriteRect(pen, null, x, y, width, height);
        }

        public AlfaSvgElement FillRectangle(Brush brush, int x, int y, int width, int height)
        {
            return WriteRect(null, brush, x, y, width, height);
        }

        public AlfaSvgElement FillRectangle(Brush brush, float x, float y, float width, float height)
        {
            return WriteRect(null, brush, x, y, width, height);
        }

        private AlfaSvgElement WriteRect(Pen aPen, Brush aBrush, float x, float y, float w, float h)
        {
            AlfaSvgElement e = new AlfaSvgElement("rect");
            e.AddAttribute("x", F(x));
            e.AddAttribute("y", F(y));
            e.AddAttribute("width", F(w));
            e.AddAttribute("height", F(h));
            return AddShape(e, aPen, aBrush, new RectangleF(x, y, w, h));
        }

        public AlfaSvgElement DrawEllipse(Pen pen, Rectangle rect)
        {
            return WriteEllipse(pen, null, rect);
        }

        public AlfaSvgElement FillEllipse(Brush brush, Rectangle rect)
        {
            return WriteEllipse(null, brush, rect);
        }

        private AlfaSvgElement WriteEllipse(Pen aPen, Brush aBrush, Rectangle aRect)
        {
            AlfaSvgElement e = new AlfaSvgElement("ellipse");
            // The centre and radii come from the bounding rectangle: (10,20,30,40) gives cx 25, cy
            // 40, rx 15, ry 20.
            e.AddAttribute("cx", F(aRect.X + aRect.Width / 2.0));
            e.AddAttribute("cy", F(aRect.Y + aRect.Height / 2.0));
            e.AddAttribute("rx", F(aRect.Width / 2.0));
            e.AddAttribute("ry", F(aRect.Height / 2.0));
            return AddShape(e, aPen, aBrush, aRect);
        }

        public AlfaSvgElement DrawLine(Pen pen, Point pt1, Point pt2)
        {
            AlfaSvgElement e = new AlfaSvgElement("line");
            e.AddAttribute("x1", F(pt1.X));
            e.AddAttribute("y1", F(pt1.Y));
            e.AddAttribute("x2", F(pt2.X));
            e.AddAttribute("y2", F(pt2.Y));
            // The bounds are the box of the two end points; AddShape widens them by half the pen
            // width.
            return AddShape(e, pen, null, BoundsOf(new PointF[] { pt1, pt2 }));
        }

        public AlfaSvgElement DrawLines(Pen pen, Point[] points)
        {
            return WritePoly("polyline", pen, null, points);
        }

        public AlfaSvgElement DrawPolygon(Pen pen, Point[] points)
        {
            return WritePoly("polygon", pen, null, points);
        }

        public AlfaSvgElement FillPolygon(Brush brush, Point[] points)
        {
            return WritePoly("polygon", null, brush, points);
        }

        private AlfaSvgElement WritePoly(string aName, Pen aPen, Brush aBrush, Point[] aPoints)
        {
            // Null or empty point lists draw nothing and return null, as the other draw calls do
            // when nothing can be drawn.
            if (aPoints == null || aPoints.Length == 0) return null;
            StringBuilder sb = new StringBuilder();
            PointF[] pts = new PointF[aPoints.Length];
            for (int i = 0; i < aPoints.Length; i++)
            {
                if (i > 0) sb.Append(' ');
                // Points are written as "x,y" pairs separated by blanks, e.g. "0,0 10,0 10,5".
                sb.Append(F(aPoints[i].X)).Append(',').Append(F(aPoints[i].Y));
                pts[i] = aPoints[i];
            }
            AlfaSvgElement e = new AlfaSvgElement(aName);
            e.AddAttribute("points", sb.ToString());
            return AddShape(e, aPen, aBrush, BoundsOf(pts));
        }

        public AlfaSvgElement DrawPath(Pen pen, GraphicsPath path)
        {
            return WritePath(pen, null, path);
        }

        public AlfaSvgElement FillPath(Brush brush, GraphicsPath path)
        {
            return WritePath(null, brush, path);
        }

        public AlfaSvgElement FillPie(Brush brush, int x, int y, int width, int height, int startAngle, int sweepAngle)
        {
            return FillPie(brush, (float)x, (float)y, (float)width, (float)height, (float)startAngle, (float)sweepAngle);
        }

        public AlfaSvgElement FillPie(Brush brush, float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            // A non-positive width or height draws nothing; the sweep angle is not checked.
            if (width <= 0 || height <= 0) return null;
            // The path is only used to compute the path data and bounds, so it is disposed once
            // WritePath returns.
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddPie(x, y, width, height, startAngle, sweepAngle);
                return WritePath(null, brush, path);
            }
        }

        public AlfaSvgElement DrawBezier(Pen pen, PointF sp, PointF cp1, PointF cp2, PointF ep)
        {
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddBezier(sp, cp1, cp2, ep);
                return WritePath(pen, null, path);
            }
        }

        private AlfaSvgElement WritePath(Pen aPen, Brush aBrush, GraphicsPath aPath)
        {
            if (aPath == null || aPath.PointCount == 0) return null;
            AlfaSvgElement e = new AlfaSvgElement("path");
            e.AddAttribute("d", CreatePathData(aPath));
            if (aBrush != null)
            {
                // The fill rule follows the path's fill mode: Winding becomes nonzero and
                // Alternate becomes evenodd. It is only set when there is a brush, because only
                // fills use it.
                e.AddAttribute("fill-rule", aPath.FillMode == FillMode.Winding ? "nonzero" : "evenodd");
            }
            // The bounds are the path's local bounds; AddShape maps them through the transform.
            return AddShape(e, aPen, aBrush, aPath.GetBounds());
        }

        /// <summary>
        /// The SVG path data of a GDI+ path: its figures as move, line and cubic Bézier segments,
        /// closed where the path closes them.
        /// </summary>
        private static string CreatePathData(GraphicsPath aPath)
        {
            // PathPoints and PathTypes are parallel arrays: types[i] describes points[i].
            PointF[] points = aPath.PathPoints;
            byte[] types = aPath.PathTypes;
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < points.Length)
            {
                // The mask keeps only the kind of point; flags such as CloseSubpath are tested
                // separately below.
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
                // The close flag sits on the last point the step consumed, hence types[i - 1]; a
                // rectangle path gives "M0,0 L10,0 L10,5 L0,5 Z".
                if ((types[i - 1] & (int)PathPointType.CloseSubpath) != 0)
                {
                    sb.Append("Z ");
                }
            }
            // Removes the blank left after the last command.
            return sb.ToString().TrimEnd();
        }

        #endregion

        #region Images

        public AlfaSvgElement DrawImage(Image image, Rectangle destRect, Rectangle srcRect, GraphicsUnit srcUnit)
        {
            // The source unit is ignored; the source rectangle is always read as pixels.
            return WriteImage(image, destRect, srcRect);
        }

        /// <summary>
        /// The image attributes (colour matrices, remapping) cannot be read back from GDI+, so
        /// the image is written with its own colours.
        /// </summary>
        public AlfaSvgElement DrawImage(Image image, Rectangle destRect, float srcX, float srcY, float srcWidth, float srcHeight, GraphicsUnit srcUnit, ImageAttributes imageAttrs)
        {
            return WriteImage(image, destRect, new RectangleF(srcX, srcY, srcWidth, srcHeight));
        }

        public AlfaSvgElement DrawImage(Image image, RectangleF destRect, RectangleF srcRect, GraphicsUnit srcUnit, ImageAttributes imageAttrs)
        {
            return WriteImage(image, destRect, srcRect);
        }

        /// <summary>
        /// Embeds the source part of the image as PNG data, stretched over the destination.
        /// </summary>
        private AlfaSvgElement WriteImage(Image anImage, RectangleF aDestRect, RectangleF aSrcRect)
        {
            // A null image or an empty destination draws nothing and returns null.
            if (anImage == null || aDestRect.Width <= 0 || aDestRect.Height <= 0) return null;
            string data;
            // Locking on the image keeps out other code that locks the same image object while it
            // is read.
            lock (anImage)
            {
                // The source size is rounded and at least one pixel, so a width of 0.4 still gives
                // a 1-pixel bitmap.
                int sw = Math.Max(1, (int)Math.Round(aSrcRect.Width));
                int sh = Math.Max(1, (int)Math.Round(aSrcRect.Height));
                using (Bitmap part = new Bitmap(sw, sh, PixelFormat.Format32bppArgb))
                {
                    using (Graphics g = Graphics.FromImage(part))
                    {
                        g.Clear(Color.Transparent);
                        // Only the source part is copied, scaled to exactly sw×sh pixels; the
                        // transparent background keeps uncovered pixels transparent in the PNG.
                        g.DrawImage(anImage, new RectangleF(0, 0, sw, sh), aSrcRect, GraphicsUnit.Pixel);
                    }
                    using (MemoryStream ms = new MemoryStream())
                    {
                        part.Save(ms, ImageFormat.Png);
                        // The PNG is embedded as a base64 data URI, so the SVG does not depend on
                        // a separate image file.
                        data = "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            AlfaSvgElement e = new AlfaSvgElement("image");
            e.AddAttribute("x", F(aDestRect.X));
            e.AddAttribute("y", F(aDestRect.Y));
            e.AddAttribute("width", F(aDestRect.Width));
            e.AddAttribute("height", F(aDestRect.Height));
            // "none" stretches the image over the destination rectangle, as GDI+ DrawImage does,
            // instead of keeping its aspect ratio.
            e.AddAttribute("preserveAspectRatio", "none");
            e.AddAttribute("xlink:href", data);
            return AddShape(e, null, null, aDestRect);
        }

        #endregion

        #region Text

        public SizeF MeasureString(string aStr, Font aFont)
        {
            // Null or empty text and a null font measure as SizeF.Empty.
            if (string.IsNullOrEmpty(aStr) || aFont == null) return SizeF.Empty;
            // Widths come from GDI+ measuring on a 1×1 bitmap with anti-aliased text.
            return MeasureGraphics.MeasureString(aStr, aFont);
        }

        /// <summary>
        /// Writes the text in the layout rectangle: one tspan per line (explicit line breaks, and
        /// word wrap at the rectangle's width unless the format says NoWrap), aligned as the
        /// format's Alignment and LineAlignment say.
        /// </summary>
        public AlfaSvgElement DrawString(string s, Font font, Brush brush, RectangleF layoutRectangle, StringFormat format)
        {
            if (string.IsNullOrEmpty(s) || font == null) return null;
            StringAlignment align = format != null ? format.Alignment : StringAlignment.Near;
            StringAlignment lineAlign = format != null ? format.LineAlignment : StringAlignment.Near;
            // Wrapping needs a positive layout width and no NoWrap flag; otherwise 0 is passed and
            // SplitLines breaks only at explicit line breaks.
            bool wrap = layoutRectangle.Width > 0 && (format == null || (format.FormatFlags & StringFormatFlags.NoWrap) == 0);
            List<string> lines = SplitLines(s, font, wrap ? layoutRectangle.Width : 0);

            // Points are converted to CSS pixels at 96 per inch: 12 pt gives 16 px.
            float fontPx = font.SizeInPoints * 96f / 72f;
            FontFamily family = font.FontFamily;
            // Line spacing from the family's design units, scaled to the pixel size: em height
            // 2048 and line spacing 2400 at 16 px give 18.75 px.
            float lineHeight = fontPx * family.GetLineSpacing(font.Style) / family.GetEmHeight(font.Style);
            // SVG text is placed at its baseline, so the first baseline sits one ascent below the
            // top of the text block.
            float ascent = fontPx * family.GetCellAscent(font.Style) / family.GetEmHeight(font.Style);
            float textHeight = lineHeight * lines.Count;

            float x = layoutRectangle.X;
            string anchor = "start";
            // The horizontal alignment chooses both the anchor and the x it refers to: the left
            // edge, the centre or the right edge of the layout rectangle.
            if (align == StringAlignment.Center)
            {
                x = layoutRectangle.X + layoutRectangle.Width / 2;
                anchor = "middle";
            }
            else if (align == StringAlignment.Far)
            {
                x = layoutRectangle.Right;
                anchor = "end";
            }
            float top = layoutRectangle.Y;
            // Centre example: height 100 and two lines of 18.75 px give textHeight 37.5 and top =
            // Y + 31.25. Text taller than the rectangle starts above it.
            if (lineAlign == StringAlignment.Center) top = layoutRectangle.Y + (layoutRectangle.Height - textHeight) / 2;
            else if (lineAlign == StringAlignment.Far) top = layoutRectangle.Bottom - textHeight;

            AlfaSvgElement e = new AlfaSvgElement("text");
            e.AddAttribute("x", F(x));
            e.AddAttribute("y", F(top + ascent));
            e.AddAttribute("font-family", family.Name);
            e.AddAttribute("font-size", F(fontPx) + "px");
            if (font.Bold) e.AddAttribute("font-weight", "bold");
            if (font.Italic) e.AddAttribute("font-style", "italic");
            // Only one decoration is written; underline wins when the font has both.
            if (font.Underline || font.Strikeout) e.AddAttribute("text-decoration", font.Underline ? "underline" : "line-through");
            e.AddAttribute("text-anchor", anchor);
            // Keeps runs of blanks in the text; WriteElement writes this in the xml namespace.
            e.AddAttribute("xml:space", "preserve");
            // A single line goes straight into the text element. Otherwise each tspan resets x to
            // the anchor, and every span after the first moves down one line height from the one
            // before.
            if (lines.Count == 1)
            {
                e.Text = lines[0];
            }
            else
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    AlfaSvgElement span = e.CreateChild("tspan");
                    span.AddAttribute("x", F(x));
                    if (i > 0) span.AddAttribute("dy", F(lineHeight));
                    span.Text = lines[i];
                }
            }

            // The recorded bounds are as wide as the widest measured line, placed left of, around
            // or right of x according to the anchor.
            float textWidth = 0;
            foreach (string line in lines) textWidth = Math.Max(textWidth, MeasureString(line, font).Width);
            float left = anchor == "start" ? x : anchor == "middle" ? x - textWidth / 2 : x - textWidth;
            // The brush becomes the fill, and a null brush gives fill "none"; the bounds are not
            // cut to the layout rectangle.
            return AddShape(e, null, brush, new RectangleF(left, top, textWidth, textHeight));
        }

        private List<string> SplitLines(string aText, Font aFont, float aWidth)
        {
            List<string> result = new List<string>();
            // CRLF and lone CR become LF so that each break counts once: "a\r\nb" gives two
            // paragraphs.
            string[] paragraphs = aText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            foreach (string paragraph in paragraphs)
            {
                // A paragraph that fits, or any paragraph when not wrapping, is kept as one line.
                if (aWidth <= 0 || MeasureString(paragraph, aFont).Width <= aWidth)
                {
                    result.Add(paragraph);
                    continue;
                }
                // Greedy wrap at single blanks: a word starts a new line once adding it makes the
                // line wider than aWidth. A word wider than aWidth on its own stays on a line by
                // itself, and repeated blanks give empty words that are kept.
                string[] words = paragraph.Split(' ');
                string line = "";
                foreach (string word in words)
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && MeasureString(candidate, aFont).Width > aWidth)
                    {
                        result.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
                // Adds the last, partly filled line of the paragraph.
                result.Add(line);
            }
            return result;
        }

        private Graphics MeasureGraphics
        {
            get
            {
                // The 1×1 bitmap exists only to give GDI+ a surface to measure text on.
                if (measureGraphics == null)
                {
                    measureBitmap = new Bitmap(1, 1);
                    measureGraphics = Graphics.FromImage(measureBitmap);
                    measureGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                }
                return measureGraphics;
            }
        }

        #endregion

        #region Elements and paint

        /// <summary>
        /// Adds the paint, transform and clip attributes, records the covered area (the local
        /// bounds widened by half the pen, through the transform) and appends the element to the
        /// current group.
        /// </summary>
        private AlfaSvgElement AddShape(AlfaSvgElement e, Pen aPen, Brush aBrush, RectangleF aBounds)
        {
            // No brush gives "none", because SVG would otherwise fill the shape black. GetPaint
            // may add fill-opacity to the element.
            string fill = aBrush != null ? GetPaint(aBrush, e) : "none";
            e.AddAttribute("fill", fill);
            if (aPen != null)
            {
                WriteStroke(e, aPen);
                // The bounds grow by half the pen width on each side: a pen of 4 turns
                // (10,10,20,20) into (8,8,24,24).
                float half = PenWidth(aPen) / 2;
                aBounds.Inflate(half, half);
            }
            if (!transform.IsIdentity)
            {
                // Matrix.Elements is ordered m11, m12, m21, m22, dx, dy, the same order as SVG's
                // matrix(a b c d e f).
                float[] m = transform.Elements;
                e.AddAttribute("transform", "matrix(" + F(m[0]) + " " + F(m[1]) + " " + F(m[2]) + " " + F(m[3]) + " " + F(m[4]) + " " + F(m[5]) + ")");
            }
            if (useCurrentClip)
            {
                // AddAttribute replaces a clip-path already on the element, so the current clip
                // wins.
                string clipId = GetCurrentClipId();
                if (clipId != null) e.AddAttribute("clip-path", "url(#" + clipId + ")");
            }
            // The four corners are mapped and then boxed, so a rotated shape gets the axis-aligned
            // box around its rotated corners.
            e.Bounds = BoundsOf(TransformPoints(new PointF[]
            {
                new PointF(aBounds.Left, aBounds.Top), new PointF(aBounds.Right, aBounds.Top),
                new PointF(aBounds.Right, aBounds.Bottom), new PointF(aBounds.Left, aBounds.Bottom)
            }));
            AppendElement(e);
            return e;
        }

        private void AppendElement(AlfaSvgElement e)
        {
            // The element goes into the innermost open group, or to the top level when none is
            // open.
            if (containers.Count > 0) containers.Peek().Children.Add(e);
            else elements.Add(e);
        }

        private static float PenWidth(Pen aPen)
        {
            // GDI+ draws a pen of width 0 one pixel wide.
            return aPen.Width <= 0 ? 1 : aPen.Width;
        }

        private void WriteStroke(AlfaSvgElement e, Pen aPen)
        {
            // A pen that is not solid is drawn in its brush's representative colour (see
            // BrushColor).
            Color c = aPen.PenType == PenType.SolidColor ? aPen.Color : BrushColor(aPen.Brush);
            e.AddAttribute("stroke", ColorText(c));
            // Alpha becomes a separate opacity value: A = 128 gives 0.502.
            if (c.A < 255) e.AddAttribute("stroke-opacity", F(c.A / 255.0));
            float w = PenWidth(aPen);
            e.AddAttribute("stroke-width", F(w));
            string dash = null;
            // Dash lengths are multiples of the pen width: a width-2 pen with DashStyle.Dash gives
            // "6,2". Solid pens get no dash array.
            switch (aPen.DashStyle)
            {
                case DashStyle.Dash: dash = Dashes(w, 3, 1); break;
                case DashStyle.Dot: dash = Dashes(w, 1, 1); break;
                case DashStyle.DashDot: dash = Dashes(w, 3, 1, 1, 1); break;
                case DashStyle.DashDotDot: dash = Dashes(w, 3, 1, 1, 1, 1, 1); break;
                case DashStyle.Custom: dash = Dashes(w, aPen.DashPattern); break;
            }
            if (dash != null) e.AddAttribute("stroke-dasharray", dash);
        }

        private static string Dashes(float aWidth, params float[] aPattern)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < aPattern.Length; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(F(aPattern[i] * aWidth));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The fill value of a brush: its colour, or for a linear gradient a reference to a
        /// gradient definition. Sets fill-opacity on the element for a translucent colour.
        /// </summary>
        private string GetPaint(Brush aBrush, AlfaSvgElement e)
        {
            LinearGradientBrush lgb = aBrush as LinearGradientBrush;
            if (lgb != null)
            {
                return "url(#" + CreateLinearGradient(lgb) + ")";
            }
            Color c = BrushColor(aBrush);
            // A fully transparent colour, and any brush type BrushColor does not know, gives no
            // fill.
            if (c.A == 0) return "none";
            if (c.A < 255) e.AddAttribute("fill-opacity", F(c.A / 255.0));
            return ColorText(c);
        }

        private string CreateLinearGradient(LinearGradientBrush aBrush)
        {
            // The gradient runs horizontally across the brush rectangle at its top edge; any other
            // direction comes from the brush transform written below.
            RectangleF r = aBrush.Rectangle;
            AlfaSvgElement grad = new AlfaSvgElement("linearGradient");
            string id = NewId("grad");
            grad.AddAttribute("id", id);
            grad.AddAttribute("gradientUnits", "userSpaceOnUse");
            grad.AddAttribute("x1", F(r.Left));
            grad.AddAttribute("y1", F(r.Top));
            grad.AddAttribute("x2", F(r.Right));
            grad.AddAttribute("y2", F(r.Top));
            using (Matrix m = aBrush.Transform)
            {
                if (!m.IsIdentity)
                {
                    float[] el = m.Elements;
                    grad.AddAttribute("gradientTransform", "matrix(" + F(el[0]) + " " + F(el[1]) + " " + F(el[2]) + " " + F(el[3]) + " " + F(el[4]) + " " + F(el[5]) + ")");
                }
            }
            // Stops are evenly spaced: two colours give offsets 0 and 1, three give 0, 0.5 and 1.
            Color[] colors = aBrush.LinearColors;
            for (int i = 0; i < colors.Length; i++)
            {
                AlfaSvgElement stop = grad.CreateChild("stop");
                stop.AddAttribute("offset", colors.Length > 1 ? F((double)i / (colors.Length - 1)) : "0");
                stop.AddAttribute("stop-color", ColorText(colors[i]));
                if (colors[i].A < 255) stop.AddAttribute("stop-opacity", F(colors[i].A / 255.0));
            }
            // Every call adds a new definition with a new id, even for a brush already used.
            defs.Add(grad);
            return id;
        }

        private static Color BrushColor(Brush aBrush)
        {
            // Each brush type is reduced to one colour: the foreground of a hatch, the centre of a
            // path gradient, the first colour of a linear gradient; other brushes give
            // Transparent.
            if (aBrush is SolidBrush) return ((SolidBrush)aBrush).Color;
            if (aBrush is HatchBrush) return ((HatchBrush)aBrush).ForegroundColor;
            if (aBrush is PathGradientBrush) return ((PathGradientBrush)aBrush).CenterColor;
            if (aBrush is LinearGradientBrush) return ((LinearGradientBrush)aBrush).LinearColors[0];
            return Color.Transparent;
        }

        private static string ColorText(Color c)
        {
            // Alpha is left out here; callers write it as a separate opacity attribute.
            return "rgb(" + c.R.ToString(CultureInfo.InvariantCulture) + "," + c.G.ToString(CultureInfo.InvariantCulture) + "," + c.B.ToString(CultureInfo.InvariantCulture) + ")";
        }

        private PointF[] TransformPoints(PointF[] aPoints)
        {
            if (aPoints == null) return null;
            // The clone keeps the caller's array unchanged.
            PointF[] pts = (PointF[])aPoints.Clone();
            if (!transform.IsIdentity) transform.TransformPoints(pts);
            return pts;
        }

        private static RectangleF BoundsOf(PointF[] aPoints)
        {
            if (aPoints == null || aPoints.Length == 0) return RectangleF.Empty;
            float minX = aPoints[0].X, minY = aPoints[0].Y, maxX = minX, maxY = minY;
            for (int i = 1; i < aPoints.Length; i++)
            {
                minX = Math.Min(minX, aPoints[i].X);
                minY = Math.Min(minY, aPoints[i].Y);
                maxX = Math.Max(maxX, aPoints[i].X);
                maxY = Math.Max(maxY, aPoints[i].Y);
            }
            return RectangleF.FromLTRB(minX, minY, maxX, maxY);
        }

        private string NewId(string aPrefix)
        {
            // Incremented first, so the first id ends in 1.
            idCounter++;
            return aPrefix + idCounter.ToString(CultureInfo.InvariantCulture);
        }

        private static string F(double aValue)
        {
            // At most three decimals in invariant culture: 1.23456 gives "1.235", 2.0 gives "2",
            // 0.5 gives "0.5".
            return aValue.ToString("0.###", CultureInfo.InvariantCulture);
        }

        #endregion

        public void Dispose()
        {
            // Calling Dispose a second time does nothing.
            if (disposed) return;
            disposed = true;
            if (measureGraphics != null) measureGraphics.Dispose();
            if (measureBitmap != null) measureBitmap.Dispose();
            if (clip != null) clip.Dispose();
            transform.Dispose();
            // The clip definitions are not disposed: callers may still read Clips after drawing.
        }
    }
}
