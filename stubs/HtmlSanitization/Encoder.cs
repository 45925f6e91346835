// Stand-in for the AntiXSS library's Encoder (Microsoft.Security.Application, not served by
// NuGet): only the members this product calls; the encoding is done by System.Net.WebUtility.
using System.Net;

namespace Microsoft.Security.Application
{
    /// <summary>
    /// Encodes text for safe output in HTML.
    /// </summary>
    public static class Encoder
    {
        /// <summary>
        /// Encodes the text for use as HTML content. Null input gives an empty string.
        /// </summary>
        public static string HtmlEncode(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // WebUtility encodes < > & " ' and the characters from 160 to 255.
            return WebUtility.HtmlEncode(input);
        }
    }
}
