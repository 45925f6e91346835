/*
 * Converts between HTML and plain text with HtmlAgilityPack and Aspose.Words. The HTML-to-text
 * path decodes entities, parses the markup and joins every text node outside script and style
 * elements. The indexing variant first narrows the document to one node chosen by an XPath
 * expression, hands back that node's inner HTML and the distinct image sources in it, then reuses
 * the plain-text conversion. The text-to-HTML path loads the input through Aspose.Words, saves it
 * as HTML and returns the contents of the body element. A node filter for Aspose.Html rejects
 * nodes whose parent is a style or script element.
 */
using System.Collections.Generic;
using HtmlAgilityPack;

using Aspose.Html;
using Aspose.Html.Dom.Traversal;
using Aspose.Html.Dom.Traversal.Filters;
using System.IO;
using System.Text;
using Aspose.Words.Loading;
using System.Net;
using Document = Aspose.Words.Document;
using Aspose.Words;
using System.Xml;
using Aspose.Words.Saving;
using System.Linq;
using Node = Aspose.Html.Dom.Node;

namespace QuanoLix.XML
{
    /// <summary>
    /// A wrapper component for HTMLAgilityPack, which allows manipulating HTML code in C#.
    /// </summary>
    public class AlfaHTMLTextSupport
    {
        public string ConvertHTMLtoPlain(string sInput)
        {
            string sResult = string.Empty;
            if (string.IsNullOrWhiteSpace(sInput))
                return sResult;
            // Decoding runs before parsing, so escaped markup such as &lt;b&gt; becomes a real tag
            // and is dropped as markup instead of being kept as text.
            sInput = WebUtility.HtmlDecode(sInput);
            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(sInput);

            StringBuilder sb = new StringBuilder();
            // Text nodes are joined with no separator, so <p>a</p><script>x</script><p>b</p>
            // yields "ab". Whitespace-only text nodes are kept.
            foreach (var node in document.DocumentNode.DescendantsAndSelf().Where(
                n =>
                    n.NodeType == HtmlNodeType.Text && n.ParentNode.Name != "script" && n.ParentNode.Name != "style"))
            {
                sb.Append(node.InnerText);
            }
            sResult = sb.ToString();
            return sResult;
        }

        public string ConvertHTMLtoPlainForIndexing(string sActualInput, string sSearchTerm, out string sActualHTML, out List<string> sImgUrls)
        {
            string sResult = string.Empty;
            sActualHTML = string.Empty;
            sImgUrls = new List<string>();
            if (string.IsNullOrWhiteSpace(sActualInput))
                return sResult;

            sActualInput = WebUtility.HtmlDecode(sActualInput);
            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(sActualInput);
            document.DocumentNode.SelectNodes(sSearchTerm);
            // HtmlAgilityPack returns null rather than an empty collection when the XPath matches
            // nothing, hence the null check.
            HtmlNodeCollection divs = document.DocumentNode.SelectNodes(sSearchTerm);
            if (divs == null || !divs.Any())
                return sResult;
            string sInput = string.Empty;
            // Keeps the first matched node whose inner HTML is not blank; once sInput is set,
            // later nodes are ignored.
            divs.DoForEach(a =>
            {
                if (!string.IsNullOrWhiteSpace(sInput))
                    return;
                sInput = a.InnerHtml;
            });
            sActualHTML = sInput;
            HtmlDocument documenthtml = new HtmlDocument();
            documenthtml.LoadHtml(sInput);
            // Only img elements with a src attribute contribute, and their values are taken as
            // written, relative or absolute.
            HtmlNodeCollection imgEle = documenthtml.DocumentNode.SelectNodes("//img");
            if (imgEle != null && imgEle.Any())
            {
                List<HtmlAttribute> imageUrls = imgEle.Where(n => n.Attributes.Contains("src")).Select(n => n.Attributes["src"]).ToList();
                if (imageUrls.Any())
                {
                    List<string> urlsList = new List<string>();
                    imageUrls.ForEach(n =>
                    {
                        urlsList.Add(n.Value);
                    });
                    sImgUrls = new List<string>();
                    sImgUrls.AddRange(urlsList);
                }
            }
            if (sImgUrls.Count > 1)
            {
                sImgUrls = sImgUrls.Distinct().ToList();
            }
            sResult = ConvertHTMLtoPlain(sInput);
            // Only CRLF pairs are removed; a lone LF or CR stays in the text.
            sResult = sResult.Replace("\r\n", "");
            return sResult;
        }

        public string ConvertPlainToHTML(string sInput)
        {
            string sResult = string.Empty;
            if (string.IsNullOrWhiteSpace(sInput))
                return sResult;
            LoadOptions lo = new LoadOptions();
            // Default LoadOptions leave detection of the input format to Aspose.Words.
            var doc = new DocumentBuilder(new Document(sInput.GenerateStreamFromString(), lo));
            using (MemoryStream outputStream = new MemoryStream())
            {
                // Images are not embedded as base64 in the saved HTML.
                var htmlOptions = new HtmlSaveOptions(SaveFormat.Html)
                {
                    ExportImagesAsBase64 = false
                };
                doc.Document.Save(outputStream, htmlOptions);
                outputStream.Position = 0;
                XmlDocument xDoc = new XmlDocument();
                // The saved HTML is parsed as XML, so loading throws if the output is not
                // well-formed XML. A missing body element makes the next line throw
                // NullReferenceException.
                xDoc.Load(outputStream);
                sResult = xDoc.SelectSingleNode("//body").InnerXml;
            }
            return sResult;
        }
    }
    internal class StyleFilter : NodeFilter
    {
        /// <summary>
        /// A node whose parent element has the upper-case tag name STYLE or SCRIPT is rejected;
        /// every other node is accepted.
        /// </summary>
        public override short AcceptNode(Node n)
        {
            if (n.ParentElement.TagName == "STYLE" || n.ParentElement.TagName == "SCRIPT")
                return FILTER_REJECT;
            else
                return FILTER_ACCEPT;
        }
    }
}
