// Stand-in for Syncfusion DocIO's TableOfContent (not served by NuGet): a table of contents over
// heading levels, filled by WordDocument.UpdateTableOfContents.
using System.Collections.Generic;

namespace Syncfusion.DocIO.DLS
{
    public class TableOfContent : ParagraphItem
    {
        internal TableOfContent(WordDocument document, int lowerHeadingLevel, int upperHeadingLevel) : base(document)
        {
            LowerHeadingLevel = lowerHeadingLevel;
            UpperHeadingLevel = upperHeadingLevel;
        }

        public override EntityType EntityType => EntityType.TOC;

        public int LowerHeadingLevel { get; }

        public int UpperHeadingLevel { get; }

        /// <summary>The headings found by the last update: level and text.</summary>
        internal List<KeyValuePair<int, string>> Entries { get; } = new List<KeyValuePair<int, string>>();

        protected override Entity CloneImpl()
        {
            var copy = new TableOfContent(Document, LowerHeadingLevel, UpperHeadingLevel);
            copy.Entries.AddRange(Entries);
            return copy;
        }
    }
}
