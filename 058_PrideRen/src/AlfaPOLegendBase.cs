using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;

using QuanoLix;

using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Common part of a legend, its groups and its items: the text, colours, font and padding
    /// (inherited from the parent when not set), and the position and size computed by the
    /// layout.
    /// </summary>
    public abstract class AlfaPOLegendBase : IDisposable
    {
        private static Font defaultFont;

        protected internal AlfaPOLegendBase parent;
        protected internal string text = "";
        protected internal Color backColor = Color.Empty;
        protected internal Color foreColor = Color.Empty;
        protected internal Font font;
        protected internal int padding = 2;
        protected internal int x;
        protected internal int y;
        protected internal int width;
        protected internal int height;
        private string captionHtmlClass;
        private string itemHtmlClass;

        protected AlfaPOLegendBase()
        {
        }

        protected AlfaPOLegendBase(AlfaPOLegendBase aParent)
        {
            parent = aParent;
        }

        public AlfaPOLegendBase Parent { get { return parent; } }

        public string Text { get { return text; } set { text = value ?? ""; } }

        public int Padding { get { return padding; } set { padding = value; } }

        public int X { get { return x; } }

        public int Y { get { return y; } }

        public int Width { get { return width; } }

        public int Height { get { return height; } }

        /// <summary>
        /// Without an own font the parent's font is used; the legend itself falls back to a
        /// shared 8pt Arial.
        /// </summary>
        public Font Font
        {
            get
            {
                if (font != null)
                {
                    return font;
                }
                if (parent != null)
                {
                    return parent.Font;
                }
                return defaultFont ??= new Font("Arial", 8f);
            }
            set { font = value; }
        }

        /// <summary>
        /// Color.Empty means inherit the parent's ForeColor (black at the top).
        /// </summary>
        public Color ForeColor
        {
            get
            {
                if (!foreColor.IsEmpty)
                {
                    return foreColor;
                }
                return parent != null ? parent.ForeColor : Color.Black;
            }
            set { foreColor = value; }
        }

        /// <summary>
        /// Color.Empty means inherit the parent's BackgroundColor (white at the top).
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                if (!backColor.IsEmpty)
                {
                    return backColor;
                }
                return parent != null ? parent.BackgroundColor : Color.White;
            }
            set { backColor = value; }
        }

        /// <summary>
        /// CSS class of the caption inside a shape; null inherits the parent's.
        /// </summary>
        public string CaptionHtmlClass { get { return captionHtmlClass; } set { captionHtmlClass = value; } }

        /// <summary>
        /// CSS class of the item label cell; null inherits the parent's.
        /// </summary>
        public string ItemHtmlClass { get { return itemHtmlClass; } set { itemHtmlClass = value; } }

        /// <summary>
        /// The legend this element belongs to, found by walking up the parents (itself for a
        /// legend), or null when it is not attached to one.
        /// </summary>
        public AlfaPOLegend GetLegend()
        {
            AlfaPOLegendBase cur = this;
            while (cur != null)
            {
                if (cur is AlfaPOLegend legend)
                {
                    return legend;
                }
                cur = cur.parent;
            }
            return null;
        }

        protected string GetCaptionHtmlClass()
        {
            if (captionHtmlClass != null)
            {
                return captionHtmlClass;
            }
            return parent != null ? parent.GetCaptionHtmlClass() : null;
        }

        protected string GetItemHtmlClass()
        {
            if (itemHtmlClass != null)
            {
                return itemHtmlClass;
            }
            return parent != null ? parent.GetItemHtmlClass() : null;
        }

        /// <summary>
        /// Puts the font (when given) on the control as inline style and returns the text
        /// HTML-encoded.
        /// </summary>
        protected string GetText(OutlineControl aControl, Font aFont, string aText)
        {
            if (aFont != null)
            {
                aControl.SetFontAttributes(aFont);
            }
            return WebUtility.HtmlEncode(aText ?? "");
        }

        /// <summary>
        /// The src of an icon of the model: a PNG data URI, or an empty string when the legend
        /// has no model source or the icon has no image.
        /// </summary>
        public string GetIconFileName(string anIconName, AlfaIconType anIconType)
        {
            AlfaPOLegend legend = GetLegend();
            AlfaModelSource ms = legend != null ? legend.ModelSource : null;
            if (ms == null)
            {
                return string.Empty;
            }
            AlfaIcon icon = ms.IconManager.GetIcon(anIconName, anIconType);
            if (icon == null || icon.Image == null)
            {
                return string.Empty;
            }
            return SaveImage(icon.Image);
        }

        protected string SaveImage(AlfaPOImage aPOImage)
        {
            if (aPOImage == null || aPOImage.Image == null)
            {
                return string.Empty;
            }
            return SaveImage(aPOImage.Image);
        }

        /// <summary>
        /// Returns the image as a PNG data URI, usable as the src of an image element.
        /// </summary>
        protected string SaveImage(Image anImage)
        {
            if (anImage == null)
            {
                return string.Empty;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                anImage.Save(stream, ImageFormat.Png);
                return "data:image/png;base64," + Convert.ToBase64String(stream.ToArray());
            }
        }

        public virtual void Dispose()
        {
            font = null;
        }
    }
}
