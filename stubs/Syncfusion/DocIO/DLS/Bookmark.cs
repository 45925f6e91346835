// Stand-in for Syncfusion DocIO's Bookmark (not served by NuGet): a named range between a start and an end mark.
namespace Syncfusion.DocIO.DLS
{
    public class Bookmark
    {
        internal Bookmark(BookmarkStart start, BookmarkEnd end)
        {
            BookmarkStart = start;
            BookmarkEnd = end;
        }

        public string Name => BookmarkStart.Name;

        public BookmarkStart BookmarkStart { get; }

        public BookmarkEnd BookmarkEnd { get; }
    }
}
