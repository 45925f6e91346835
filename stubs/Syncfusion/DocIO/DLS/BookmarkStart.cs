// Stand-in for Syncfusion DocIO's BookmarkStart (not served by NuGet): where a bookmark begins in a paragraph.
namespace Syncfusion.DocIO.DLS
{
    public class BookmarkStart : ParagraphItem
    {
        public BookmarkStart(IWordDocument document, string name) : base((WordDocument)document)
        {
            Name = name;
        }

        public override EntityType EntityType => EntityType.BookmarkStart;

        public string Name { get; }
    }
}
