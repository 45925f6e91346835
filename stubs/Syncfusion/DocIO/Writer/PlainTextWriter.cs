// Helper of the DocIO stand-in (not a Syncfusion type): writes the text of a document, one paragraph a line.
using System.IO;
using System.Text;
using Syncfusion.DocIO.DLS;

namespace Syncfusion.DocIO.Writer
{
    internal static class PlainTextWriter
    {
        internal static void Write(WordDocument doc, Stream stream)
        {
            var sb = new StringBuilder();
            foreach (WSection s in doc.Sections)
            {
                Append(s.Body, sb);
            }
            byte[] bytes = new UTF8Encoding(false).GetBytes(sb.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void Append(WTextBody body, StringBuilder sb)
        {
            foreach (Entity e in body.ChildEntities)
            {
                if (e is WParagraph p)
                {
                    sb.Append(p.Text.Replace('\v', '\n')).Append("\r\n");
                }
                else if (e is WTable t)
                {
                    foreach (WTableRow r in t.Rows)
                    {
                        var cells = new StringBuilder();
                        foreach (WTableCell c in r.Cells)
                        {
                            var cellText = new StringBuilder();
                            Append(c, cellText);
                            if (cells.Length > 0)
                            {
                                cells.Append('\t');
                            }
                            cells.Append(cellText.ToString().TrimEnd('\r', '\n').Replace("\r\n", " "));
                        }
                        sb.Append(cells).Append("\r\n");
                    }
                }
            }
        }
    }
}
