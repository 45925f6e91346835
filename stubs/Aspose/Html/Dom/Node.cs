// Stand-in for Aspose.Html.Dom.Node (paid licence, not to use): a DOM node; the parsing and tree work is done by AngleSharp.
using System.Runtime.CompilerServices;

namespace Aspose.Html.Dom
{
    public class Node
    {
        private static readonly ConditionalWeakTable<AngleSharp.Dom.INode, Node> wrappers = new ConditionalWeakTable<AngleSharp.Dom.INode, Node>();

        internal Node(AngleSharp.Dom.INode inner)
        {
            Inner = inner;
        }

        internal AngleSharp.Dom.INode Inner { get; }

        /// <summary>The one wrapper of an AngleSharp node, so that wrappers compare by reference like the nodes.</summary>
        internal static Node Wrap(AngleSharp.Dom.INode inner)
        {
            if (inner == null)
            {
                return null;
            }
            return wrappers.GetValue(inner, n =>
                n is AngleSharp.Html.Dom.IHtmlAnchorElement a ? new HTMLAnchorElement(a)
                : n is AngleSharp.Dom.IElement e ? new Element(e)
                : new Node(n));
        }

        public string NodeName => Inner.NodeName;

        public string TextContent
        {
            get => Inner.TextContent;
            set => Inner.TextContent = value;
        }

        public Element ParentElement => (Element)Wrap(Inner.ParentElement);

        public Node ParentNode => Wrap(Inner.Parent);

        public Node AppendChild(Node child)
        {
            Inner.AppendChild(child.Inner);
            return child;
        }

        public Node RemoveChild(Node child)
        {
            Inner.RemoveChild(child.Inner);
            return child;
        }
    }
}
