// Stand-in for Syncfusion DocIO's BookmarkEnd (not served by NuGet): where a bookmark ends in a paragraph.
namespace Syncfusion.DocIO.DLS
{
    public class BookmarkEnd : ParagraphItem
    {
        public BookmarkEnd(IWordDocument document, string name) : base((WordDocument)document)
        {
            Name = name;
        }

        public override EntityType EntityType => EntityType.BookmarkEnd;

        public string Name { get; }
    }
}
