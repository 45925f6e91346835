using System;
using System.IO;
using System.Net;
using System.Text;

namespace QuanoLix
{
    /// <summary>
    /// Small HTML helpers: a UTF-8 writer over a stream and back to text, encoding of text, and the
    /// head, style, body and two-column table pieces of the settings reports and of the previews.
    /// </summary>
    public static class AlfaHtmlUtility
    {
        private const string ReportStyle =
            "body { font-family: Segoe UI, Arial, sans-serif; font-size: 9pt; }\r\n" +
            "table { border-collapse: collapse; }\r\n" +
            "td { border: 1px solid #C0C0C0; padding: 2px 6px; vertical-align: top; }\r\n" +
            "td.caption { background-color: #E0E0E0; font-weight: bold; }\r\n" +
            "td.name { width: 35%; }\r\n";

        private const string PreviewStyle =
            "body { margin: 0px; font-family: Segoe UI, Arial, sans-serif; font-size: 9pt; }\r\n" +
            "table { border-collapse: collapse; }\r\n" +
            "td { padding: 1px 4px; vertical-align: top; }\r\n" +
            "a { color: #0066CC; }\r\n";

        /// <summary>
        /// A UTF-8 writer (without byte order mark) over the stream; the caller flushes it before
        /// reading the stream with GetStreamText.
        /// </summary>
        public static TextWriter CreateHtmlWriter(Stream aStream)
        {
            return new StreamWriter(aStream, new UTF8Encoding(false));
        }

        /// <summary>
        /// The whole content of the stream read as UTF-8 text.
        /// </summary>
        public static string GetStreamText(Stream aStream)
        {
            if (aStream == null)
                return "";
            MemoryStream memStream = aStream as MemoryStream;
            if (memStream != null)
                return Encoding.UTF8.GetString(memStream.ToArray());
            if (aStream.CanSeek)
                aStream.Position = 0;
            StreamReader reader = new StreamReader(aStream, Encoding.UTF8);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// The string with the HTML special characters encoded ("a &lt; b" for "a &lt; b").
        /// </summary>
        public static string EncodeStr(string aStr)
        {
            return WebUtility.HtmlEncode(aStr ?? "");
        }

        /// <summary>
        /// Encodes the text like EncodeStr and keeps its line breaks as &lt;br/&gt;.
        /// </summary>
        public static string HtmlEncodeText(string aText)
        {
            string encoded = EncodeStr(aText);
            return encoded.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "<br/>");
        }

        /// <summary>
        /// The head element with the style of the settings reports.
        /// </summary>
        public static void WriteHtmlStyleHead(TextWriter aWriter)
        {
            aWriter.Write("<head><meta charset=\"utf-8\"/><style type=\"text/css\">");
            aWriter.Write(ReportStyle);
            aWriter.Write("</style></head>");
        }

        /// <summary>
        /// Opens the report table and its body; the table takes the given percentage of the width.
        /// </summary>
        public static void WriteHtmlTableBeginTag(TextWriter aWriter, int aWidthPercent)
        {
            aWriter.Write("<table width=\"" + aWidthPercent + "%\" cellspacing=\"0\" cellpadding=\"0\"><tbody>");
        }

        /// <summary>
        /// A row across both columns with the encoded caption of the section below it.
        /// </summary>
        public static void WriteHtmlTableCaptionRow(TextWriter aWriter, string aCaption)
        {
            aWriter.Write("<tr><td class=\"caption\" colspan=\"2\">" + EncodeStr(aCaption) + "</td></tr>");
        }

        /// <summary>
        /// A row with the encoded name and value of one setting.
        /// </summary>
        public static void WriteHtmlTableRow(TextWriter aWriter, string aName, string aValue)
        {
            aWriter.Write("<tr><td class=\"name\">" + EncodeStr(aName) + "</td><td>" + HtmlEncodeText(aValue) + "</td></tr>");
        }

        /// <summary>
        /// Closes what WriteHtmlTableBeginTag and the report opened: table body, table, body and
        /// html.
        /// </summary>
        public static void WriteTableBodyHtmlEndTags(TextWriter aWriter)
        {
            aWriter.Write("</tbody></table></body></html>");
        }

        /// <summary>
        /// The style element of the previews (also used alone for web print).
        /// </summary>
        public static void WriteHtmlStyleElementForPreview(TextWriter aWriter)
        {
            aWriter.WriteLine("<style type=\"text/css\">");
            aWriter.Write(PreviewStyle);
            aWriter.WriteLine("</style>");
        }

        /// <summary>
        /// The head element of a preview; a popup preview shows no scroll bars of its own (its
        /// content div scrolls).
        /// </summary>
        public static void WriteHtmlStyleHeadForPreview(TextWriter aWriter, bool bPopupPreview)
        {
            aWriter.WriteLine("<head>");
            aWriter.WriteLine("<meta charset=\"utf-8\"/>");
            aWriter.WriteLine("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\"/>");
            WriteHtmlStyleElementForPreview(aWriter);
            if (bPopupPreview)
                aWriter.WriteLine("<style type=\"text/css\">html, body { overflow: hidden; height: 100%; }</style>");
            aWriter.WriteLine("</head>");
        }

        /// <summary>
        /// The body start tag of a preview: outside debug mode the context menu and text selection
        /// are switched off; a popup preview fills the whole window.
        /// </summary>
        public static void WriteHtmlBodyForPreview(TextWriter aWriter, bool bDebugMode, bool bPopupPreview)
        {
            StringBuilder sb = new StringBuilder("<body");
            if (!bDebugMode)
                sb.Append(" oncontextmenu=\"return false;\" onselectstart=\"return false;\"");
            if (bPopupPreview)
                sb.Append(" style=\"height:100%;\"");
            sb.Append(">");
            aWriter.WriteLine(sb.ToString());
        }
    }
}
