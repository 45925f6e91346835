/*
 * Routes drawing, clipping, transform, measuring and semantic-markup calls from rendering code to
 * whichever target an AlfaGraphics instance holds, so the same drawing code can paint a GDI+
 * surface or feed either SVG exporter. The three target fields are the only state, and every
 * method re-tests them on each call, so a target assigned through a setter takes effect on the
 * next call. Combined fill-and-outline calls fill first and stroke second on GDI+ and
 * AlfaSvgGraphics, while Html5SvgGraphics gets one combined call. Transform, clip, pie, Bezier and
 * plain-Image calls never reach Html5SvgGraphics, and the semantic-element and clip-group calls
 * never reach the screen surface.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace QuanoLix
{
    /// <summary>
    /// Wraps one of three drawing targets. Each call goes to the first one set, checked in the
    /// order screen Graphics, TorlafenSvgGraphics, Html5SvgGraphics, so setting a second target
    /// does not redirect output. Calls a target does not handle are silently dropped.
    /// </summary>
    public class AlfaGraphics : IDisposable
    {
        /// <summary>
        /// The possible targets; only the constructors and the Graphics and SvgGraphics setters
        /// assign them, and nothing here clears one, so a target set through a setter sits
        /// alongside any earlier one.
        /// </summary>
        AlfaSvgGraphics svgGraphics = null;
        Graphics graphics = null;
        Html5SvgGraphics html5SvgGraphics = null;

        /// <summary>
        /// Leaves every target null: drawing calls then do nothing, MeasureString returns a zero
        /// size, and Transform and Clip hand back new identity and infinite objects.
        /// </summary>
        public AlfaGraphics() { }

        public AlfaGraphics(Graphics aGraphics)
        {
            graphics = aGraphics;
            // The Graphics property setter does not apply these settings, so only a surface passed
            // here gets them.
            SetQualityOptions(aGraphics);
        }

        public AlfaGraphics(AlfaSvgGraphics aGraphics)
        {
            svgGraphics = aGraphics;
        }

        public AlfaGraphics(Html5SvgGraphics aGraphics)
        {
            html5SvgGraphics = aGraphics;
        }

        /// <summary>
        /// A surface assigned here wins every dispatch, even on an instance built around
        /// AlfaSvgGraphics, because the screen target is tested first in each method.
        /// </summary>
        public Graphics Graphics
        {
            get { return graphics; }
            set { graphics = value; }
        }

        /// <summary>
        /// Read-only, so an HTML5 target can only be supplied through its constructor.
        /// </summary>
        public Html5SvgGraphics Html5SvgGraphics
        {
            get { return html5SvgGraphics; }
        }

        public AlfaSvgGraphics SvgGraphics
        {
            get { return svgGraphics; }
            set { svgGraphics = value; }
        }

        /// <summary>
        /// Only the GDI+ surface has a smoothing mode; on the SVG targets this call is ignored.
        /// </summary>
        public void SetSmoothingMode(SmoothingMode aMode)
        {
            if (graphics != null)
            {
                graphics.SmoothingMode = aMode;
            }
        }

        public void DrawEllipse(Pen pen, Rectangle rect)
        {
            if (graphics != null)
            {
                graphics.DrawEllipse(pen, rect);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.DrawEllipse(pen, rect);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.DrawEllipse(pen, rect);
            }
        }

        /// <summary>
        /// Fills before outlining so the pen stroke lands on top of the fill and stays fully
        /// visible.
        /// </summary>
        public void DrawEllipse(Pen aPen, Brush aBrush, Rectangle rect)
        {
            if (graphics != null)
            {
                graphics.FillEllipse(aBrush, rect);
                graphics.DrawEllipse(aPen, rect);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.FillEllipse(aBrush, rect);
                svgGraphics.DrawEllipse(aPen, rect);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.DrawEllipse(aPen, aBrush, rect);
            }
        }

        /// <summary>
        /// With only Html5SvgGraphics set, these plain Image overloads draw nothing.
        /// </summary>
        public void DrawImage(Image image, Rectangle destRect, float srcX, float srcY, float srcWidth, float srcHeight, GraphicsUnit srcUnit, ImageAttributes imageAttrs)
        {
            if (graphics != null)
            {
                // Locking the Image serializes this draw with any other code that locks the same
                // instance, as a GDI+ Image must not be used from two threads at once.
                lock (image)
                {
                    graphics.DrawImage(image, destRect, srcX, srcY, srcWidth, srcHeight, srcUnit, imageAttrs);
                }
            }
            else if (svgGraphics != null)
            {
                svgGraphics.DrawImage(image, destRect, srcX, srcY, srcWidth, srcHeight, srcUnit, imageAttrs);
            }
        }

        public void DrawImage(Image image, Rectangle destRect, float srcX, float srcY, float srcWidth, float srcHeight, GraphicsUnit srcUnit, ImageAttributes imageAttrs, ColorMatrix aMatrix)
        {
            if (graphics != null)
            {
                lock (image)
                {
                    graphics.DrawImage(image, destRect, srcX, srcY, srcWidth, srcHeight, srcUnit, imageAttrs);
                }
            }
            else if (svgGraphics != null)
            {
                svgGraphics.DrawImage(image, destRect, srcX, srcY, srcWidth, srcHeight, srcUnit, imageAttrs);
            }
        }

        public void DrawImage(Image image, Rectangle destRect, Rectangle srcRect, GraphicsUnit srcUnit)
        {
            if (graphics != null)
            {
                lock (image)
                {
                    graphics.DrawImage(image, destRect, srcRect, srcUnit);
                }
            }
            else if (svgGraphics != null)
            {
                svgGraphics.DrawImage(image, destRect, srcRect, srcUnit);
            }
        }

        public void DrawImage(Image image, RectangleF destRect, RectangleF srcRect, GraphicsUnit srcUnit)
        {
            if (graphics != null)
            {
                lock (image)
                {
                    graphics.DrawImage(image, destRect, srcRect, srcUnit);
                }
            }
            else if (svgGraphics != null)
            {
                // The RectangleF form of AlfaSvgGraphics.DrawImage takes one more argument than
                // the GDI+ call, given null here.
                svgGraphics.DrawImage(image, destRect, srcRect, srcUnit, null);
            }
        }

        /// <summary>
        /// On the screen and AlfaSvgGraphics paths nothing is drawn when the NodeImage or its Image
        /// is null.
        /// </summary>
        public void DrawImage(NodeImage anImage, Rectangle destRect, Rectangle srcRect, GraphicsUnit srcUnit)
        {
            if (graphics != null)
            {
                if (anImage != null && anImage.Image != null)
                {
                    lock (anImage.Image)
                    {
                        graphics.DrawImage(anImage.Image, destRect, srcRect, srcUnit);
                    }
                }
            }
            else if (svgGraphics != null)
            {
                if (anImage != null && anImage.Image != null)
                {
                    svgGraphics.DrawImage(anImage.Image, destRect, srcRect, srcUnit);
                }
            }
            // A separate if rather than else-if, so Html5SvgGraphics gets the call even after
            // another target drew the image, and it is handed anImage without the null test above.
            if (html5SvgGraphics != null)
            {
                html5SvgGraphics.DrawImage(anImage, destRect, srcRect, srcUnit);
            }
        }

        /// <summary>
        /// Delegates with a null color matrix.
        /// </summary>
        public void DrawImage(NodeImage image, Rectangle destRect, Rectangle srcRect, GraphicsUnit srcUnit, ImageAttributes imageAttrs)
        {
            DrawImage(image, destRect, srcRect, srcUnit, imageAttrs, null);
        }

        public void DrawImage(NodeImage anImage, Rectangle destRect, Rectangle srcRect, GraphicsUnit srcUnit, ImageAttributes imageAttrs, ColorMatrix aMatrix)
        {
            // The implicit conversion keeps the same values as floats, which the screen and
            // AlfaSvgGraphics branches pass as separate X, Y, Width and Height arguments.
            RectangleF sRect = srcRect;
            if (graphics != null)
            {
                if (anImage != null && anImage.Image != null)
                {
                    lock (anImage.Image)
                    {
                        graphics.DrawImage(anImage.Image, destRect, sRect.X, sRect.Y, sRect.Width, sRect.Height, srcUnit, imageAttrs);
                    }
                }
            }
            else if (svgGraphics != null)
            {
                if (anImage != null && anImage.Image != null)
                {
                    svgGraphics.DrawImage(anImage.Image, destRect, sRect.X, sRect.Y, sRect.Width, sRect.Height, srcUnit, imageAttrs);
                }
            }
            else if (html5SvgGraphics != null)
            {
                // This target receives the source rectangle whole, as a RectangleF, together with
                // the attributes and the color matrix.
                html5SvgGraphics.DrawImage(anImage, destRect, sRect, srcUnit, imageAttrs, aMatrix);
            }
        }

        public void DrawLine(Pen pen, Point pt1, Point pt2)
        {
            if (graphics != null)
            {
                graphics.DrawLine(pen, pt1, pt2);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.DrawLine(pen, pt1, pt2);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.DrawLine(pen, pt1, pt2);
            }
        }

        /// <summary>
        /// Builds Points and re-dispatches, so target selection lives in the Point overload only.
        /// </summary>
        public void DrawLine(Pen pen, int x1, int y1, int x2, int y2)
        {
            DrawLine(pen, new Point(x1, y1), new Point(x2, y2));
        }

        /// <summary>
        /// On GDI+ DrawLines joins consecutive points into an open polyline, so 4 points give 3
        /// segments.
        /// </summary>
        public void DrawLines(Pen pen, Point[] points)
        {
            if (graphics != null)
            {
                graphics.DrawLines(pen, points);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.DrawLines(pen, points);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.DrawLines(pen, points);
            }
        }

        public void DrawPath(Pen pen, GraphicsPath path)
        {
            if (graphics != null)
            {
                graphics.DrawPath(pen, path);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.DrawPath(pen, path);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.DrawPath(pen, path);
            }
        }

        /// <summary>
        /// Same fill-then-outline order as the ellipse overload, for the same reason.
        /// </summary>
        public void DrawPath(Pen aPen, Brush aBrush, GraphicsPath path)
        {
            if (graphics != null)
            {
                graphics.FillPath(aBrush, path);
                graphics.DrawPath(aPen, path);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.FillPath(aBrush, path);
                svgGraphics.DrawPath(aPen, path);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.DrawPath(aPen, aBrush, path);
            }
        }

        /// <summary>
        /// On GDI+ DrawPolygon closes the shape back to the first point, so 4 points give 4 edges,
        /// unlike DrawLines.
        /// </summary>
        public void DrawPolygon(Pen pen, Point[] points)
        {
            if (graphics != null)
            {
                graphics.DrawPolygon(pen, points);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.DrawPolygon(pen, points);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.DrawPolygon(pen, points);
            }
        }

        public void DrawPolygon(Pen aPen, Brush aBrush, Point[] points)
        {
            if (graphics != null)
            {
                graphics.FillPolygon(aBrush, points);
                graphics.DrawPolygon(aPen, points);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.FillPolygon(aBrush, points);
                svgGraphics.DrawPolygon(aPen, points);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.DrawPolygon(aPen, aBrush, points);
            }
        }

        /// <summary>
        /// Pie outlines go to the GDI+ surface only; angles are in degrees, measured clockwise from
        /// the x axis as GDI+ defines them.
        /// </summary>
        public void DrawPie(Pen pen, Rectangle rect, float startAngle, float sweepAngle)
        {
            if (graphics != null)
            {
                graphics.DrawPie(pen, rect, startAngle, sweepAngle);
            }
        }

        public void DrawRectangle(Pen pen, int x, int y, int width, int height)
        {
            if (graphics != null)
            {
                graphics.DrawRectangle(pen, x, y, width, height);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.DrawRectangle(pen, x, y, width, height);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.DrawRectangle(pen, x, y, width, height);
            }
        }

        public void DrawRectangle(Pen pen, Rectangle rect)
        {
            DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Calls this class's own FillRectangle and DrawRectangle, which dispatch again to the same
        /// target, giving fill first and outline on top.
        /// </summary>
        public void DrawRectangle(Pen pen, Brush brush, Rectangle rect)
        {
            if (graphics != null)
            {
                FillRectangle(brush, rect);
                DrawRectangle(pen, rect);
            }
            else if (svgGraphics != null)
            {
                FillRectangle(brush, rect);
                DrawRectangle(pen, rect);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.DrawRectangle(pen, brush, rect);
            }
        }

        public void DrawRectangle(Pen pen, float x, float y, float width, float height)
        {
            if (graphics != null)
            {
                graphics.DrawRectangle(pen, x, y, width, height);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.DrawRectangle(pen, x, y, width, height);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.DrawRectangle(pen, x, y, width, height);
            }
        }

        /// <summary>
        /// Html5SvgGraphics takes an extra matrix argument, passed null here; the Matrix overload
        /// below fills that slot.
        /// </summary>
        public void DrawString(string s, Font font, Brush brush, RectangleF layoutRectangle, StringFormat format)
        {
            if (graphics != null)
            {
                graphics.DrawString(s, font, brush, layoutRectangle, format);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.DrawString(s, font, brush, layoutRectangle, format);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.DrawString(s, font, brush, layoutRectangle, format, null);
            }
        }

        public void DrawString(string s, Font font, Brush brush, RectangleF layoutRectangle, StringFormat format, Matrix aMatrix)
        {
            if (graphics != null)
            {
                // Replaces the current transform with aMatrix rather than multiplying it in, so
                // the text is placed by aMatrix alone; the previous transform is saved first and
                // restored after drawing.
                Matrix tmpM = Transform;
                Transform = aMatrix;

                graphics.DrawString(s, font, brush, layoutRectangle, format);
                Transform = tmpM;
                // Graphics.Transform returns a copy, so once it has been assigned back the saved
                // Matrix is no longer needed and is disposed.
                tmpM.Dispose();
            }
            else if (svgGraphics != null)
            {
                Matrix tmpM = Transform;
                Transform = aMatrix;

                svgGraphics.DrawString(s, font, brush, layoutRectangle, format);

                Transform = tmpM;
                tmpM.Dispose();
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.DrawString(s, font, brush, layoutRectangle, format, aMatrix);
            }
        }

        /// <summary>
        /// Reports whether any of s fits the layout box; empty or whitespace text and every
        /// non-screen target report true, so only a GDI+ surface can answer false.
        /// </summary>
        public bool CanDrawString(string s, Font font, RectangleF layoutRectangle, StringFormat format, Matrix aMatrix)
        {
            if (String.IsNullOrWhiteSpace(s))
                return true;
            if (graphics != null)
            {
                // Applies aMatrix during measurement in the same save, replace and restore order
                // as DrawString, so the test matches how that overload draws.
                Matrix tmpM = Transform;
                Transform = aMatrix;

                int charsFitted;
                int linesFilled;
                graphics.MeasureString(s, font, layoutRectangle.Size, format, out charsFitted, out linesFilled);
                Transform = tmpM;
                tmpM.Dispose();
                // MeasureString fills both counts for the box size; only when both are zero,
                // meaning not a single character fits, does this return false.
                return (linesFilled != 0 || charsFitted != 0);
            }
            return true;
        }

        /// <summary>
        /// These wrappers re-dispatch through the coordinate overloads: a Rectangle picks the int
        /// version and a RectangleF the float one.
        /// </summary>
        public void FillRectangle(Brush brush, Rectangle rect)
        {
            FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public void FillRectangle(Brush brush, RectangleF rect)
        {
            FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public void FillRectangle(Brush brush, int x, int y, int width, int height)
        {
            if (graphics != null)
            {
                graphics.FillRectangle(brush, x, y, width, height);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.FillRectangle(brush, x, y, width, height);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.FillRectangle(brush, x, y, width, height);
            }
        }

        public void FillRectangle(Brush brush, float x, float y, float width, float height)
        {
            if (graphics != null)
            {
                graphics.FillRectangle(brush, x, y, width, height);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.FillRectangle(brush, x, y, width, height);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.FillRectangle(brush, x, y, width, height);
            }
        }

        public void FillEllipse(Brush brush, Rectangle rect)
        {
            if (graphics != null)
            {
                graphics.FillEllipse(brush, rect);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.FillEllipse(brush, rect);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.FillEllipse(brush, rect);
            }
        }

        public void FillPath(Brush brush, GraphicsPath path)
        {
            if (graphics != null)
            {
                graphics.FillPath(brush, path);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.FillPath(brush, path);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.FillPath(brush, path);
            }
        }

        /// <summary>
        /// Pie fills reach the screen and AlfaSvgGraphics only.
        /// </summary>
        public void FillPie(Brush brush, int x, int y, int width, int height, int startAngle, int sweepAngle)
        {
            if (graphics != null)
            {
                graphics.FillPie(brush, x, y, width, height, startAngle, sweepAngle);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.FillPie(brush, x, y, width, height, startAngle, sweepAngle);
            }
        }

        public void FillPie(Brush brush, float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            if (graphics != null)
            {
                graphics.FillPie(brush, x, y, width, height, startAngle, sweepAngle);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.FillPie(brush, x, y, width, height, startAngle, sweepAngle);
            }
        }

        public void FillPolygon(Brush brush, Point[] points)
        {
            if (graphics != null)
            {
                graphics.FillPolygon(brush, points);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.FillPolygon(brush, points);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.FillPolygon(brush, points);
            }
        }

        /// <summary>
        /// The fill mode reaches the GDI+ surface only; the SVG targets are called with the points
        /// alone.
        /// </summary>
        public void FillPolygon(Brush brush, Point[] points, FillMode fillMode)
        {
            if (graphics != null)
            {
                graphics.FillPolygon(brush, points, fillMode);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.FillPolygon(brush, points);
            }
            else if (html5SvgGraphics != null)
            {
                html5SvgGraphics.FillPolygon(brush, points);
            }
        }

        /// <summary>
        /// Beziers reach only the screen and TorlafenSvgGraphics targets.
        /// </summary>
        public void DrawBezier(Pen pen, PointF sp, PointF cp1, PointF cp2, PointF ep)
        {
            if (graphics != null)
            {
                graphics.DrawBezier(pen, sp, cp1, cp2, ep);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.DrawBezier(pen, sp, cp1, cp2, ep);
            }
        }

        /// <summary>
        /// Transform calls reach the screen and TorlafenSvgGraphics targets only; the HTML5
        /// exporter never sees them.
        /// </summary>
        public void RotateTransform(float angle)
        {
            // The angle is in degrees, clockwise on the y-down GDI+ surface, and is prepended to
            // the current transform.
            if (graphics != null)
            {
                graphics.RotateTransform(angle);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.RotateTransform(angle);
            }
        }

        /// <summary>
        /// Sets the chosen target's transform back to the identity matrix.
        /// </summary>
        public void ResetTransform()
        {
            if (graphics != null)
            {
                graphics.ResetTransform();
            }
            else if (svgGraphics != null)
            {
                svgGraphics.ResetTransform();
            }
        }

        public Matrix Transform
        {
            get
            {
                if (graphics != null)
                {
                    return graphics.Transform;
                }
                else if (svgGraphics != null)
                {
                    return svgGraphics.Transform;
                }
                // With no screen or AlfaSvgGraphics target a fresh identity Matrix is returned;
                // the caller owns whatever this getter returns.
                return new Matrix();
            }
            set
            {
                // Does nothing when only Html5SvgGraphics or no target is held.
                if (graphics != null)
                {
                    graphics.Transform = value;
                }
                else if (svgGraphics != null)
                {
                    svgGraphics.Transform = value;
                }
            }
        }

        /// <summary>
        /// With Prepend the offset is applied before the existing transform, in current local
        /// units: after ScaleTransform(2, 2), TranslateTransform(10, 0) moves drawing 20 device
        /// units; Append would move it 10.
        /// </summary>
        public void TranslateTransform(float dx, float dy, MatrixOrder order = MatrixOrder.Prepend)
        {
            if (graphics != null)
            {
                graphics.TranslateTransform(dx, dy, order);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.TranslateTransform(dx, dy, order);
            }
        }

        /// <summary>
        /// Scaling is forwarded to the GDI+ surface only, so on the SVG targets it has no effect.
        /// </summary>
        public void ScaleTransform(float dx, float dy, MatrixOrder order = MatrixOrder.Prepend)
        {
            if (graphics != null)
            {
                graphics.ScaleTransform(dx, dy, order);
            }
        }

        public Region Clip
        {
            get
            {
                if (graphics != null)
                {
                    return graphics.Clip;
                }
                else if (svgGraphics != null)
                {
                    return svgGraphics.Clip;
                }
                // A new Region() is infinite, so without a screen or AlfaSvgGraphics target the
                // reported clip excludes nothing.
                return new Region();
            }
            set
            {
                if (graphics != null)
                {
                    graphics.Clip = value;
                }
                else if (svgGraphics != null)
                {
                    svgGraphics.Clip = value;
                }
            }
        }

        /// <summary>
        /// Narrows the current clip to its overlap with the rectangle; widening it again takes a
        /// Clip assignment or SetClip with another combine mode.
        /// </summary>
        public void IntersectClip(Rectangle rect)
        {
            if (graphics != null)
            {
                graphics.IntersectClip(rect);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.IntersectClip(rect);
            }
        }

        public void IntersectClip(RectangleF rect)
        {
            if (graphics != null)
            {
                graphics.IntersectClip(rect);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.IntersectClip(rect);
            }
        }

        public void IntersectClip(Region aRegion)
        {
            if (graphics != null)
            {
                graphics.IntersectClip(aRegion);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.IntersectClip(aRegion);
            }
        }

        /// <summary>
        /// The combine mode decides how region merges with the current clip: Replace discards the
        /// old clip, Intersect narrows it, Union widens it.
        /// </summary>
        public void SetClip(Region region, CombineMode combineMode)
        {
            if (graphics != null)
            {
                graphics.SetClip(region, combineMode);
            }
            else if (svgGraphics != null)
            {
                svgGraphics.SetClip(region, combineMode);
            }
        }

        /// <summary>
        /// Only TorlafenSvgGraphics has this clip switch; on other targets it does nothing.
        /// </summary>
        public void StartUsingCurrentClip()
        {
            if (svgGraphics != null)
            {
                svgGraphics.StartUsingCurrentClip();
            }
        }

        /// <summary>
        /// Ends the mode started by StartUsingCurrentClip; only AlfaSvgGraphics acts on it.
        /// </summary>
        public void StopUsingCurrentClip()
        {
            if (svgGraphics != null)
            {
                svgGraphics.StopUsingCurrentClip();
            }
        }

        /// <summary>
        /// Only TorlafenSvgGraphics receives point-based semantic elements.
        /// </summary>
        public void StartSemElement(AlfaReference aRef, PointF[] aShape, string aHint)
        {
            if (svgGraphics != null)
            {
                svgGraphics.StartSemElement(aRef, aShape, aHint);
            }
        }

        public void StartSemElement(AlfaReference aRef, Rectangle aShape, string aHint)
        {
            // Here Html5SvgGraphics is tested first, ahead of the other targets, and receives the
            // Rectangle unchanged; every other case converts it to points for the AlfaSvgGraphics
            // overload.
            if (html5SvgGraphics != null)
            {
                html5SvgGraphics.StartSemElement(aRef, aShape, aHint);
            }
            else
            {
                // Traces the corners top-left, top-right, bottom-right, bottom-left, back to
                // top-left, then repeats top-right: X=10, Y=20, Width=30, Height=40 gives (10,20),
                // (40,20), (40,60), (10,60), (10,20), (40,20).
                PointF[] aPoints = new PointF[6];
                aPoints[0] = new PointF(aShape.X, aShape.Y);
                aPoints[1] = new PointF(aShape.X + aShape.Width, aShape.Y);
                aPoints[2] = new PointF(aShape.X + aShape.Width, aShape.Y + aShape.Height);
                aPoints[3] = new PointF(aShape.X, aShape.Y + aShape.Height);
                aPoints[4] = new PointF(aShape.X, aShape.Y);
                aPoints[5] = new PointF(aShape.X + aShape.Width, aShape.Y);
                // This overload acts only on TorlafenSvgGraphics, so the screen target ignores the
                // element.
                StartSemElement(aRef, aPoints, aHint);
            }
        }

        public void EndSemElement()
        {
            // Two separate ifs, so each SVG target that is set gets the end call; the screen
            // surface has no element to close.
            if (svgGraphics != null)
            {
                svgGraphics.EndSemElement();
            }
            if (html5SvgGraphics != null)
            {
                html5SvgGraphics.EndSemElement();
            }
        }

        /// <summary>
        /// Clip groups exist only for TorlafenSvgGraphics, and each start should be matched by
        /// EndClipGroup.
        /// </summary>
        public void StartClipGroup(Rectangle aShape)
        {
            if (svgGraphics != null)
            {
                svgGraphics.StartClipGroup(aShape);
            }
        }

        /// <summary>
        /// Closes the group opened by StartClipGroup on AlfaSvgGraphics; other targets ignore it.
        /// </summary>
        public void EndClipGroup()
        {
            if (svgGraphics != null)
            {
                svgGraphics.EndClipGroup();
            }
        }

        /// <summary>
        /// Measures with the chosen target's own font metrics; with no target at all it returns a 0
        /// by 0 size.
        /// </summary>
        public SizeF MeasureString(string aStr, Font aFont)
        {
            if (graphics != null)
            {
                return graphics.MeasureString(aStr, aFont);
            }
            else if (svgGraphics != null)
            {
                return svgGraphics.MeasureString(aStr, aFont);
            }
            else if (html5SvgGraphics != null)
            {
                return html5SvgGraphics.MeasureString(aStr, aFont);
            }
            return new SizeF();
        }

        /// <summary>
        /// Graphics.Flush sends pending GDI+ operations to the device without waiting for them; the
        /// SVG targets are not flushed here.
        /// </summary>
        public void Flush()
        {
            if (graphics != null)
            {
                graphics.Flush();
            }
        }

        #region IDisposable Support
        private bool _disposedValue = false; // Для определения избыточных вызовов

        // Этот код добавлен для правильной реализации шаблона высвобождаемого класса.
        public void Dispose()
        {
            // Не изменяйте этот код. Разместите код очистки выше, в методе Dispose(bool disposing).
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes only the first non-null target in the usual screen, AlfaSvgGraphics,
        /// Html5SvgGraphics order, so a Graphics passed in is owned by this object from then on;
        /// the flag turns repeat calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // When disposing is false, as from a finalizer in the standard pattern, managed
                // targets are left untouched.
                if (disposing)
                {
                    if (graphics != null)
                    {
                        graphics.Dispose();
                    }
                    else if (svgGraphics != null)
                    {
                        svgGraphics.Dispose();
                    }
                    else if (html5SvgGraphics != null)
                    {
                        html5SvgGraphics.Dispose();
                    }
                }
                _disposedValue = true;
            }
        }
        #endregion

        /// <summary>
        /// Static so any Graphics can get these settings: HighQuality smoothing and compositing
        /// trade speed for quality, ClearTypeGridFit hints text to the pixel grid with ClearType,
        /// and SourceOver blends drawn pixels over existing ones by alpha.
        /// </summary>
        public static void SetQualityOptions(Graphics g)
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            g.CompositingMode = CompositingMode.SourceOver;
            g.CompositingQuality = CompositingQuality.HighQuality;
        }
    }
}
