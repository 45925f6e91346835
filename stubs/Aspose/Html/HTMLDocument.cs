// Stand-in for Aspose.Html.HTMLDocument (paid licence, not to use): parses the markup with AngleSharp (no scripts run, nothing is loaded).
using System;
using AngleSharp.Html.Parser;
using Aspose.Html.Dom;
using Aspose.Html.Dom.Traversal;

namespace Aspose.Html
{
    public class HTMLDocument : IDisposable
    {
        private readonly AngleSharp.Html.Dom.IHtmlDocument doc;

        public HTMLDocument(string content, string baseUri) : this(content, baseUri, null)
        {
        }

        public HTMLDocument(string content, string baseUri, Configuration configuration)
        {
            // baseUri and configuration are ignored here; Aspose uses the base address to resolve
            // relative links, such as an anchor's Href.
            doc = new HtmlParser().ParseDocument(content ?? string.Empty);
        }

        public Element Body => (Element)Node.Wrap(doc.Body);

        public Element DocumentElement => (Element)Node.Wrap(doc.DocumentElement);

        public Element CreateElement(string localName) => (Element)Node.Wrap(doc.CreateElement(localName));

        public INodeIterator CreateNodeIterator(Node root, long whatToShow) => new NodeIterator(root, whatToShow, null);

        public INodeIterator CreateNodeIterator(Node root, long whatToShow, Dom.Traversal.Filters.NodeFilter filter) => new NodeIterator(root, whatToShow, filter);

        public void Dispose()
        {
            doc.Dispose();
        }
    }
}
