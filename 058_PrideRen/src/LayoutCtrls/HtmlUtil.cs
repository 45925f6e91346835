using QuanoLix.XML;

namespace PrideRen.LayoutCtrls
{
    /// <summary>
    /// Helpers for the HTML that rich-text layout controls hold.
    /// </summary>
    public static class HtmlUtil
    {
        /// <summary>
        /// The plain text of an HTML fragment, as AlfaHTMLTextSupport.ConvertHTMLtoPlain gives it
        /// (scripts and styles dropped, entities decoded); null gives "".
        /// </summary>
        public static string StripTags(string html)
        {
            return new AlfaHTMLTextSupport().ConvertHTMLtoPlain(html);
        }
    }
}
