// Stand-in for Aspose.Html.Dom.Attr and NamedNodeMap (paid licence, not to use).
namespace Aspose.Html.Dom
{
    public class Attr
    {
        internal Attr(AngleSharp.Dom.IAttr inner)
        {
            Name = inner.Name;
            Value = inner.Value;
        }

        public string Name { get; }

        /// <summary>
        /// Read-only here, unlike the Aspose.Html DOM attribute, whose value can be set.
        /// </summary>
        public string Value { get; }
    }

    public class NamedNodeMap
    {
        private readonly AngleSharp.Dom.INamedNodeMap inner;

        internal NamedNodeMap(AngleSharp.Dom.INamedNodeMap inner)
        {
            this.inner = inner;
        }

        public int Length => inner.Length;

        public Attr this[int index] => index >= 0 && index < inner.Length ? new Attr(inner[index]) : null;

        public Attr this[string name] => inner[name] is AngleSharp.Dom.IAttr a ? new Attr(a) : null;
    }
}
