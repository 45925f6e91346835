// Helper of the DocIO stand-in (not a Syncfusion type): collects the paragraphs styled
// "Heading N" into every table of contents of a document.
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.DocIO.DLS
{
    internal static class TocBuilder
    {
        /// <summary>
        /// Each table of contents gets only the level and trimmed text of its headings here, while
        /// Syncfusion's UpdateTableOfContents lays the document out to add page numbers as well,
        /// which this helper never does.
        /// </summary>
        internal static void Update(WordDocument document)
        {
            var paragraphs = new List<WParagraph>();
            foreach (WSection s in document.Sections)
            {
                Collect(s.Body, paragraphs);
            }
            foreach (TableOfContent toc in paragraphs.SelectMany(p => p.ChildEntities.OfType<TableOfContent>()).ToList())
            {
                toc.Entries.Clear();
                foreach (WParagraph p in paragraphs)
                {
                    int level = HeadingLevel(p.StyleName);
                    if (level >= toc.LowerHeadingLevel && level <= toc.UpperHeadingLevel && p.Text.Trim().Length > 0)
                    {
                        toc.Entries.Add(new KeyValuePair<int, string>(level, p.Text.Trim()));
                    }
                }
            }
        }

        private static void Collect(WTextBody body, List<WParagraph> into)
        {
            foreach (Entity e in body.ChildEntities)
            {
                if (e is WParagraph p)
                {
                    into.Add(p);
                }
                else if (e is WTable t)
                {
                    foreach (WTableRow r in t.Rows)
                    {
                        foreach (WTableCell c in r.Cells)
                        {
                            Collect(c, into);
                        }
                    }
                }
            }
        }

        private static int HeadingLevel(string styleName)
        {
            if (styleName != null && styleName.StartsWith("Heading ") && int.TryParse(styleName.Substring(8), out int level))
            {
                return level;
            }
            return 0;
        }
    }
}
