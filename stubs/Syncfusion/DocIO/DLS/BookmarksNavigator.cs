// Stand-in for Syncfusion DocIO's BookmarksNavigator (not served by NuGet): reads, deletes and
// replaces the content of a bookmark; only the members this product calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.DocIO.DLS
{
    public class BookmarksNavigator
    {
        private readonly WordDocument document;
        private ParagraphItem lastInserted;

        public BookmarksNavigator(IWordDocument document)
        {
            this.document = (WordDocument)document;
        }

        public Bookmark CurrentBookmark { get; private set; }

        public void MoveToBookmark(string bookmarkName)
        {
            CurrentBookmark = document.Bookmarks.FindByName(bookmarkName);
            if (CurrentBookmark == null)
            {
                throw new InvalidOperationException("The document has no bookmark named '" + bookmarkName + "'.");
            }
            lastInserted = null;
        }

        /// <summary>A copy of everything between the bookmark's start and end.</summary>
        public TextBodyPart GetBookmarkContent()
        {
            var part = new TextBodyPart(document);
            Range r = GetRange();
            if (r.StartParagraph == r.EndParagraph)
            {
                var p = new WParagraph(document);
                CopyFormat(r.StartParagraph, p);
                foreach (Entity e in r.StartParagraph.ChildEntities.Raw.Skip(r.StartIndex + 1).Take(r.EndIndex - r.StartIndex - 1).ToList())
                {
                    p.ChildEntities.Add(e.Clone());
                }
                part.BodyItems.Add(p);
                return part;
            }
            var first = new WParagraph(document);
            CopyFormat(r.StartParagraph, first);
            foreach (Entity e in r.StartParagraph.ChildEntities.Raw.Skip(r.StartIndex + 1).ToList())
            {
                first.ChildEntities.Add(e.Clone());
            }
            part.BodyItems.Add(first);
            foreach (Entity e in r.Between)
            {
                part.BodyItems.Add(e.Clone());
            }
            var last = new WParagraph(document);
            CopyFormat(r.EndParagraph, last);
            foreach (Entity e in r.EndParagraph.ChildEntities.Raw.Take(r.EndIndex).ToList())
            {
                last.ChildEntities.Add(e.Clone());
            }
            part.BodyItems.Add(last);
            return part;
        }

        public void DeleteBookmarkContent(bool saveFormatting)
        {
            // saveFormatting is ignored in this stub, whereas DocIO uses it to decide whether the
            // formatting of the deleted content is kept.
            DeleteContent();
        }

        /// <summary>Replaces the content with one text range; with saveFormatting it keeps the first range's format.</summary>
        public void ReplaceBookmarkContent(string text, bool saveFormatting)
        {
            WCharacterFormat format = saveFormatting ? FirstTextFormat() : null;
            DeleteContent();
            var range = new WTextRange(document) { Text = text ?? string.Empty };
            if (format != null)
            {
                range.ApplyCharacterFormat(format);
            }
            Range r = GetRange();
            r.StartParagraph.ChildEntities.Insert(r.StartIndex + 1, range);
        }

        /// <summary>
        /// Replaces the content with the given part: the items of its first paragraph go inline at
        /// the bookmark; its further paragraphs and tables follow the bookmark's paragraph.
        /// </summary>
        public void ReplaceBookmarkContent(TextBodyPart part)
        {
            DeleteContent();
            Range r = GetRange();
            List<Entity> items = part.BodyItems.Select(e => e.Clone()).ToList();
            int pos = r.StartIndex + 1;
            int skip = 0;
            if (items.Count > 0 && items[0] is WParagraph firstPar)
            {
                foreach (Entity e in firstPar.ChildEntities.Raw.ToList())
                {
                    r.StartParagraph.ChildEntities.Insert(pos++, e);
                }
                skip = 1;
            }
            InsertAfterParagraph(r.StartParagraph, items.Skip(skip));
        }

        /// <summary>Inserts a new item right after the bookmark start (or after the item inserted before).</summary>
        public ParagraphItem InsertParagraphItem(ParagraphItemType type)
        {
            Range r = GetRange();
            ParagraphItem item;
            // This stub builds only a line break or an empty text range and throws
            // NotSupportedException for any other item type, unlike DocIO, which inserts further
            // paragraph item types.
            switch (type)
            {
                case ParagraphItemType.Break:
                    item = new Break(document, BreakType.LineBreak);
                    break;
                case ParagraphItemType.TextRange:
                    item = new WTextRange(document);
                    break;
                default:
                    throw new NotSupportedException("The DocIO stand-in inserts text ranges and breaks only.");
            }
            int pos = lastInserted != null && lastInserted.Owner == r.StartParagraph
                ? r.StartParagraph.ChildEntities.IndexOf(lastInserted) + 1
                : r.StartIndex + 1;
            r.StartParagraph.ChildEntities.Insert(pos, item);
            lastInserted = item;
            return item;
        }

        /// <summary>Inserts a table after the paragraph that holds the bookmark.</summary>
        public void InsertTable(IWTable table)
        {
            Range r = GetRange();
            InsertAfterParagraph(r.StartParagraph, new[] { (Entity)table });
        }

        private static void InsertAfterParagraph(WParagraph paragraph, IEnumerable<Entity> items)
        {
            EntityCollection body = EntityCollection.ChildrenOf(paragraph.Owner);
            int at = body.IndexOf(paragraph) + 1;
            foreach (Entity e in items)
            {
                body.Insert(at++, e);
            }
        }

        private WCharacterFormat FirstTextFormat()
        {
            Range r = GetRange();
            IEnumerable<Entity> candidates = r.StartParagraph == r.EndParagraph
                ? r.StartParagraph.ChildEntities.Raw.Skip(r.StartIndex + 1).Take(r.EndIndex - r.StartIndex - 1)
                : r.StartParagraph.ChildEntities.Raw.Skip(r.StartIndex + 1);
            return candidates.OfType<WTextRange>().Select(t => t.CharacterFormat).FirstOrDefault();
        }

        private void DeleteContent()
        {
            Range r = GetRange();
            if (r.StartParagraph == r.EndParagraph)
            {
                for (int i = r.EndIndex - 1; i > r.StartIndex; i--)
                {
                    r.StartParagraph.ChildEntities.RemoveAt(i);
                }
                return;
            }
            for (int i = r.StartParagraph.ChildEntities.Count - 1; i > r.StartIndex; i--)
            {
                r.StartParagraph.ChildEntities.RemoveAt(i);
            }
            foreach (Entity e in r.Between)
            {
                EntityCollection.ChildrenOf(e.Owner).Remove(e);
            }
            for (int i = r.EndIndex - 1; i >= 0; i--)
            {
                r.EndParagraph.ChildEntities.RemoveAt(i);
            }
            // The end paragraph's remaining items join the start paragraph.
            foreach (Entity e in r.EndParagraph.ChildEntities.Raw.ToList())
            {
                r.StartParagraph.ChildEntities.Add(e);
            }
            EntityCollection.ChildrenOf(r.EndParagraph.Owner).Remove(r.EndParagraph);
        }

        private Range GetRange()
        {
            if (CurrentBookmark == null)
            {
                throw new InvalidOperationException("Call MoveToBookmark first.");
            }
            var r = new Range
            {
                StartParagraph = CurrentBookmark.BookmarkStart.OwnerParagraph,
                EndParagraph = CurrentBookmark.BookmarkEnd?.OwnerParagraph ?? CurrentBookmark.BookmarkStart.OwnerParagraph
            };
            r.StartIndex = r.StartParagraph.ChildEntities.IndexOf(CurrentBookmark.BookmarkStart);
            r.EndIndex = CurrentBookmark.BookmarkEnd != null && r.EndParagraph.ChildEntities.IndexOf(CurrentBookmark.BookmarkEnd) >= 0
                ? r.EndParagraph.ChildEntities.IndexOf(CurrentBookmark.BookmarkEnd)
                : r.EndParagraph.ChildEntities.Count;
            r.Between = new List<Entity>();
            if (r.StartParagraph != r.EndParagraph && r.StartParagraph.Owner == r.EndParagraph.Owner)
            {
                EntityCollection body = EntityCollection.ChildrenOf(r.StartParagraph.Owner);
                int a = body.IndexOf(r.StartParagraph);
                int b = body.IndexOf(r.EndParagraph);
                for (int i = a + 1; i < b; i++)
                {
                    r.Between.Add(body[i]);
                }
            }
            return r;
        }

        /// <summary>
        /// Only the style name and the horizontal alignment are carried over in this stub, whereas
        /// DocIO keeps the copied paragraphs' full paragraph formatting.
        /// </summary>
        private static void CopyFormat(WParagraph from, WParagraph to)
        {
            to.ApplyStyle(from.StyleName);
            to.ParagraphFormat.HorizontalAlignment = from.ParagraphFormat.HorizontalAlignment;
        }

        private class Range
        {
            public WParagraph StartParagraph;
            public WParagraph EndParagraph;
            public int StartIndex;
            public int EndIndex;
            public List<Entity> Between;
        }
    }
}
