// Stand-in for the AntiXSS library's Sanitizer (HtmlSanitizationLibrary, not served by NuGet):
// only the members this product calls; the cleaning is done by HtmlSanitizer.
using Ganss.Xss;

namespace Microsoft.Security.Application
{
    /// <summary>
    /// Removes scripts and other unsafe markup from HTML.
    /// </summary>
    public static class Sanitizer
    {
        /// <summary>
        /// Returns the HTML fragment with every element, attribute and style that could run
        /// script removed. Null or empty input is returned as an empty string.
        /// </summary>
        public static string GetSafeHtmlFragment(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // HtmlSanitizer instances hold their allow lists; a new one per call keeps calls from
            // different threads apart.
            var sanitizer = new HtmlSanitizer();
            return sanitizer.Sanitize(input);
        }
    }
}
