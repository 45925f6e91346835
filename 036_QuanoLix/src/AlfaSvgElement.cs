using System.Drawing;
using Newtonsoft.Json.Linq;

namespace QuanoLix
{
    /// <summary>
    /// One element of an SVG document tree: its tag name, attributes, text and child elements.
    /// An element with an empty name only groups its children (they belong to its parent when the
    /// tree is written out). Bounds is the area the element covers in device units, as the
    /// graphics that drew it recorded it (empty when unknown).
    /// </summary>
    public class AlfaSvgElement
    {
        private readonly AlfaNameValueCollection attributes = new AlfaNameValueCollection();
        private readonly AlfaSvgElementArray children = new AlfaSvgElementArray();
        private string name;
        private string text = "";

        public AlfaSvgElement(string aName)
        {
            name = aName ?? "";
        }

        /// <summary>
        /// The tag name ("g", "rect", "path" ...); "" for a grouping node.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        public AlfaNameValueCollection Attributes
        {
            get { return attributes; }
        }

        public AlfaSvgElementArray Children
        {
            get { return children; }
        }

        /// <summary>
        /// The element's text content (of a "text" or "script" element); "" when none.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        public RectangleF Bounds { get; set; }

        /// <summary>
        /// The element draws an outline: it has a stroke other than "none".
        /// </summary>
        public bool HasBorder
        {
            get { return HasPaint("stroke"); }
        }

        /// <summary>
        /// The element fills its inside: it has a fill other than "none".
        /// </summary>
        public bool HasInternals
        {
            get { return HasPaint("fill"); }
        }

        private bool HasPaint(string anAttribute)
        {
            string value = attributes[anAttribute];
            return !string.IsNullOrEmpty(value) && !string.Equals(value.Trim(), "none", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sets the attribute, replacing a value it had.
        /// </summary>
        public void AddAttribute(string aName, string aValue)
        {
            attributes[aName] = aValue;
        }

        /// <summary>
        /// Adds a script to the event attribute ("onclick" ...); a script already there runs
        /// first.
        /// </summary>
        public void AddHandler(string anEvent, string aScript)
        {
            string current = attributes[anEvent];
            attributes[anEvent] = string.IsNullOrEmpty(current) ? aScript : current.TrimEnd() + " " + aScript;
        }

        /// <summary>
        /// Creates a child element with the name, adds it as the last child and returns it.
        /// </summary>
        public AlfaSvgElement CreateChild(string aName)
        {
            AlfaSvgElement child = new AlfaSvgElement(aName);
            children.Add(child);
            return child;
        }

        /// <summary>
        /// The element as JSON: { "name", "attributes": { name: value }, "text" (only when set),
        /// "children": [ ... ] (only when there are any) }.
        /// </summary>
        public JObject ToJson()
        {
            JObject json = new JObject();
            json["name"] = name;
            JObject atts = new JObject();
            foreach (string key in attributes.AllKeys)
            {
                if (key != null) atts[key] = attributes[key];
            }
            json["attributes"] = atts;
            if (text.Length > 0) json["text"] = text;
            if (children.Count > 0)
            {
                JArray array = new JArray();
                for (int i = 0; i < children.Count; i++)
                {
                    array.Add(children[i].ToJson());
                }
                json["children"] = array;
            }
            return json;
        }
    }
}
