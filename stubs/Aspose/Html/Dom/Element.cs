// Stand-in for Aspose.Html.Dom.Element (paid licence, not to use): only the members this product calls; AngleSharp does the work.
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Html.Dom
{
    public class Element : Node
    {
        internal Element(AngleSharp.Dom.IElement inner) : base(inner)
        {
        }

        internal AngleSharp.Dom.IElement El => (AngleSharp.Dom.IElement)Inner;

        public string TagName => El.TagName;

        public string LocalName => El.LocalName;

        public string InnerHTML
        {
            get => El.InnerHtml;
            set => El.InnerHtml = value;
        }

        public string OuterHTML => El.OuterHtml;

        public DOMTokenList ClassList => new DOMTokenList(El.ClassList);

        public NamedNodeMap Attributes => new NamedNodeMap(El.Attributes);

        public string GetAttribute(string attrName) => El.GetAttribute(attrName);

        public void SetAttribute(string attrName, string newAttributeValue) => El.SetAttribute(attrName, newAttributeValue);

        public bool HasAttribute(string name) => El.HasAttribute(name);

        public void RemoveAttribute(string name) => El.RemoveAttribute(name);

        public IList<Element> QuerySelectorAll(string selectors) => El.QuerySelectorAll(selectors).Select(e => (Element)Wrap(e)).ToList();

        public Element QuerySelector(string selectors) => (Element)Wrap(El.QuerySelector(selectors));
    }
}
