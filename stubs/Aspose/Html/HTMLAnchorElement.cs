// Stand-in for Aspose.Html.HTMLAnchorElement (paid licence, not to use).
namespace Aspose.Html
{
    public class HTMLAnchorElement : Dom.Element
    {
        internal HTMLAnchorElement(AngleSharp.Html.Dom.IHtmlAnchorElement inner) : base(inner)
        {
        }

        /// <summary>The href attribute as written (the stand-in has no base address to resolve it against).</summary>
        public string Href => El.GetAttribute("href") ?? string.Empty;

        public string Rel => El.GetAttribute("rel") ?? string.Empty;
    }
}
