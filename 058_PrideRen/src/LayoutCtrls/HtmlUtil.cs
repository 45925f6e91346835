using System.Net;
using System.Text.RegularExpressions;

namespace PrideRen.LayoutCtrls
{
    /// <summary>
    /// Helpers for the HTML that rich-text layout controls hold.
    /// </summary>
    public static class HtmlUtil
    {
        private static readonly Regex lineBreaks = new Regex(@"<\s*(br|/p|/div|/li|/tr|/h[1-6])\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex scriptsAndStyles = new Regex(@"<\s*(script|style)\b[^>]*>.*?<\s*/\s*\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex tags = new Regex(@"<[^>]*>", RegexOptions.Compiled);

        /// <summary>
        /// The plain text of an HTML fragment: scripts and styles are dropped, line-breaking
        /// tags (br, end of paragraph, block, list item, table row, heading) become new lines,
        /// every other tag is removed and entities are decoded. Null gives "".
        /// </summary>
        public static string StripTags(string html)
        {
            if (string.IsNullOrEmpty(html))
                return "";
            string text = scriptsAndStyles.Replace(html, "");
            text = lineBreaks.Replace(text, "\n");
            text = tags.Replace(text, "");
            return WebUtility.HtmlDecode(text).Trim('\n');
        }
    }
}
