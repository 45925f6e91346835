using System.Collections.Generic;
using System.Net;
using System.Text;

namespace QuanoLix.Utilities
{
    /// <summary>
    /// Conversions of plain text: to rich (HTML) text and to the contents of its quoted parts.
    /// </summary>
    public static class TextExtensions
    {
        /// <summary>
        /// Converts plain text to rich (HTML) text: the characters that HTML reserves are encoded
        /// and the line breaks are kept. With bWrapInParagraphs each line becomes a paragraph
        /// (&lt;p&gt;, an empty line an empty paragraph), else the lines are joined with
        /// &lt;br /&gt;. Null or empty text gives "".
        /// </summary>
        public static string ConvertPlainTextToRichText(this string aPlainText, bool bWrapInParagraphs)
        {
            if (string.IsNullOrEmpty(aPlainText))
                return string.Empty;

            string[] lines = aPlainText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            StringBuilder sb = new StringBuilder(aPlainText.Length + 16);
            for (int i = 0; i < lines.Length; i++)
            {
                string encoded = WebUtility.HtmlEncode(lines[i]);
                if (bWrapInParagraphs)
                {
                    sb.Append("<p>").Append(encoded.Length == 0 ? "&nbsp;" : encoded).Append("</p>");
                }
                else
                {
                    if (i > 0)
                        sb.Append("<br />");
                    sb.Append(encoded);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The contents of every part of the text enclosed in aQuote, in order, without the quotes;
        /// a doubled quote inside a part stands for the quote itself. "IN ('A','B''s')" with ' gives
        /// A and B's. A part that is not closed runs to the end of the text. Null gives nothing.
        /// </summary>
        public static IEnumerable<string> GetQuotedStringsContents(this string aText, char aQuote)
        {
            if (string.IsNullOrEmpty(aText))
                yield break;

            int i = aText.IndexOf(aQuote);
            while (i >= 0 && i < aText.Length)
            {
                StringBuilder content = new StringBuilder();
                int j = i + 1;
                while (j < aText.Length)
                {
                    if (aText[j] == aQuote)
                    {
                        if (j + 1 < aText.Length && aText[j + 1] == aQuote)
                        {
                            content.Append(aQuote);
                            j += 2;
                            continue;
                        }
                        break;
                    }
                    content.Append(aText[j]);
                    j++;
                }
                yield return content.ToString();
                if (j + 1 >= aText.Length)
                    yield break;
                i = aText.IndexOf(aQuote, j + 1);
            }
        }
    }
}
