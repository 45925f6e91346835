/*
 * Tracks paging over an IPageable source: a zero-based current page, a page size (default 100) and
 * a page count. The item count is read live from the source, but PageCount is stored and changes
 * only through RecalculatePagesCount or its setter, so callers must recalculate it after the
 * source changes.
 */
using System;
using System.Linq;

namespace PrideRen
{
    public class POPager
    {
        protected int curPage = 0;
        protected int pageSize = 100;
        protected IPageable dataSource;
        protected int pageCount = 1;

        public POPager(IPageable aDataSource)
        {
            this.dataSource = aDataSource;           
        }

        public int PageSize
        {
            get
            {
                return this.pageSize;
            }
            set
            {
                this.pageSize = value;
            }
        }

        public int PageCount
        {
            get
            {
                return this.pageCount;
            }
            set
            {
                this.pageCount = value;
            }
        }

        public int CurrentPage
        {
            get
            {
                return this.curPage;
            }
            set
            {
                // Negative pages are clamped to 0. There is no upper clamp against PageCount here.
                this.curPage = Math.Max(0, value);
            }
        }

        public int CurrentPageStartIndex
        {
            get {
                return this.curPage * this.pageSize;
            }
        }

        public int CurrentPageEndIndex
        {
            get 
            {
                // The end index is inclusive and capped at the last item. For example, with 250
                // items, page size 100 and page 2, this gives min(299, 249) = 249. An empty source
                // gives -1.
                return Math.Min(((this.curPage + 1) * this.pageSize) - 1, this.ItemsCount - 1);
            }
        }

        public int ItemsCount
        {
            get
            {
                return this.dataSource.ItemsCount;
            }
        }

        public void RecalculatePagesCount()
        {
            // Rounds up, so 250 items at 100 per page gives 3 pages, and 0 items gives 0 pages.
            PageCount = (int)Math.Ceiling((double)((ItemsCount * 1f) / (PageSize * 1f)));
        }

        public int SetCurrentPageByItemNumber(int iItem)
        {
            this.curPage = 0;
            // The page stays 0 unless the source has items, the stored page count is above 1 and
            // the item is in range. For example, item 250 at size 100 maps to page 2. A stale
            // count of 1 keeps page 0.
            if ((this.dataSource.ItemsCount > 0) && (pageCount > 1) &&
             (iItem >= 0) && (iItem < this.dataSource.ItemsCount))
                this.curPage = (int)Math.Floor((double)((iItem * 1f) / (pageSize * 1f)));
            return this.curPage;
        }
    }
}
