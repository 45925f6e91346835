namespace PrideRen.Html
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;

    /// <summary>
    /// An HTML or SVG element built on the server: tag name, ID, attributes, inline style and child
    /// controls, written out as markup by RenderHtml / GetOuterHtmlString. Attribute values are
    /// HTML-encoded on output; literal children are written as they are.
    /// </summary>
    public class HtmlGenericControl : AlfaHtmlControlCommonBase
    {
        /// <summary>
        /// HTML elements that have no end tag; they are written as "&lt;br /&gt;" while they have no
        /// children.
        /// </summary>
        private static readonly HashSet<string> voidElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr"
        };

        public const string SvgNamespace = "http://www.w3.org/2000/svg";
        public const string XLinkNamespace = "http://www.w3.org/1999/xlink";

        private string tagName;
        private readonly AlfaHtmlAttributesCollection attributes = new AlfaHtmlAttributesCollection();
        private readonly AlfaCssStylesCollection style = new AlfaCssStylesCollection();

        /// <summary>
        /// A "span" element.
        /// </summary>
        public HtmlGenericControl() : this("span")
        {
        }

        public HtmlGenericControl(string aTagName)
        {
            tagName = string.IsNullOrEmpty(aTagName) ? "span" : aTagName;
        }

        public string TagName
        {
            get { return tagName; }
            set { tagName = string.IsNullOrEmpty(value) ? "span" : value; }
        }

        public AlfaHtmlAttributesCollection Attributes
        {
            get { return attributes; }
        }

        public AlfaCssStylesCollection Style
        {
            get { return style; }
        }

        /// <summary>
        /// Written as disabled="disabled"; false removes the attribute.
        /// </summary>
        public virtual bool Disabled
        {
            get { return attributes.ContainsKey("disabled"); }
            set
            {
                if (value)
                    attributes["disabled"] = "disabled";
                else
                    attributes.Remove("disabled");
            }
        }

        /// <summary>
        /// Setting replaces all children by the markup given, unencoded. Reading gives the
        /// markup of the children.
        /// </summary>
        public virtual string InnerHtml
        {
            get
            {
                using (StringWriter sw = new StringWriter())
                {
                    RenderChildren(sw);
                    return sw.ToString();
                }
            }
            set
            {
                Controls.Clear();
                if (!string.IsNullOrEmpty(value))
                    Controls.Add(new LiteralControl(value));
            }
        }

        /// <summary>
        /// Setting replaces all children by the text given, HTML-encoded. Reading gives the
        /// decoded text of all descendants, in order (like the DOM's textContent).
        /// </summary>
        public virtual string InnerText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                CollectText(this, sb);
                return sb.ToString();
            }
            set
            {
                Controls.Clear();
                if (!string.IsNullOrEmpty(value))
                    Controls.Add(new LiteralControl(WebUtility.HtmlEncode(value)));
            }
        }

        /// <summary>
        /// Adds a new element with the tag given as the last child and returns it.
        /// </summary>
        public HtmlGenericControl CreateControl(string aTagName)
        {
            HtmlGenericControl res = new HtmlGenericControl(aTagName);
            Controls.Add(res);
            return res;
        }

        /// <summary>
        /// Adds the name to the space-separated "class" attribute unless it is there already.
        /// </summary>
        public void AddClass(string aClassName)
        {
            if (string.IsNullOrWhiteSpace(aClassName))
                return;
            string current = attributes["class"];
            if (string.IsNullOrWhiteSpace(current))
            {
                attributes["class"] = aClassName.Trim();
                return;
            }
            string[] names = current.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (Array.IndexOf(names, aClassName.Trim()) < 0)
                attributes["class"] = string.Join(" ", names) + " " + aClassName.Trim();
        }

        /// <summary>
        /// Sets the SVG and XLink namespace declarations, as a standalone SVG document (or an svg
        /// element inside HTML that uses xlink:href) needs them.
        /// </summary>
        public void SetSVGNameSpaceAttributes()
        {
            attributes["xmlns"] = SvgNamespace;
            attributes["xmlns:xlink"] = XLinkNamespace;
        }

        /// <summary>
        /// Adds an "svg" element with the namespace declarations as the last child and returns it.
        /// </summary>
        public HtmlGenericControl CreateAttributedSVGControl()
        {
            HtmlGenericControl svg = CreateControl("svg");
            svg.SetSVGNameSpaceAttributes();
            return svg;
        }

        private static void CollectText(AlfaHtmlControlCommonBase aControl, StringBuilder sb)
        {
            if (!aControl.HasControls())
                return;
            foreach (AlfaHtmlControlCommonBase child in aControl.Controls)
            {
                LiteralControl literal = child as LiteralControl;
                if (literal != null)
                    sb.Append(WebUtility.HtmlDecode(literal.Text));
                else
                    CollectText(child, sb);
            }
        }

        protected override void Render(TextWriter aWriter)
        {
            RenderBeginTag(aWriter);
            bool selfClosing = !HasControls() && voidElements.Contains(tagName);
            if (selfClosing)
            {
                aWriter.Write(" />");
                return;
            }
            aWriter.Write('>');
            RenderChildren(aWriter);
            RenderEndTag(aWriter);
        }

        /// <summary>
        /// Writes the end tag "&lt;/tag&gt;".
        /// </summary>
        protected virtual void RenderEndTag(TextWriter aWriter)
        {
            aWriter.Write("</");
            aWriter.Write(tagName);
            aWriter.Write('>');
        }

        /// <summary>
        /// Writes "&lt;tag" with the id, the attributes and the style, without the closing
        /// bracket. An explicit "style" attribute comes first in the style, the Style collection
        /// after it.
        /// </summary>
        private void RenderBeginTag(TextWriter aWriter)
        {
            aWriter.Write('<');
            aWriter.Write(tagName);
            string id = ID;
            if (!string.IsNullOrEmpty(id) && !attributes.ContainsKey("id"))
                WriteAttribute(aWriter, "id", id);

            foreach (string key in attributes.Keys)
            {
                if (string.Equals(key, "style", StringComparison.OrdinalIgnoreCase))
                    continue;
                WriteAttribute(aWriter, key, attributes[key]);
            }

            string styleText = attributes["style"] ?? "";
            if (style.Count > 0)
            {
                styleText = styleText.Trim();
                if (styleText.Length > 0 && !styleText.EndsWith(";", StringComparison.Ordinal))
                    styleText += ";";
                styleText += style.Value;
            }
            if (styleText.Length > 0)
                WriteAttribute(aWriter, "style", styleText);
        }

        private static void WriteAttribute(TextWriter aWriter, string aName, string aValue)
        {
            aWriter.Write(' ');
            aWriter.Write(aName);
            aWriter.Write("=\"");
            aWriter.Write(WebUtility.HtmlEncode(aValue ?? ""));
            aWriter.Write('"');
        }
    }
}
