using System;
using System.Collections.Generic;

namespace AlfaLuceneService.SearchEngine
{
    /// <summary>
    /// One page of hits returned by a full-text search, in score order.
    /// </summary>
    public class SearchResult<T>
    {
        private readonly List<T> items = new List<T>();
        private int pageNumber = 1;

        public SearchResult()
        {
        }

        public SearchResult(IEnumerable<T> anItems, int aPageNumber)
        {
            if (anItems != null)
            {
                items.AddRange(anItems);
            }
            pageNumber = aPageNumber;
        }

        /// <summary>
        /// Hits of this page, best score first.
        /// </summary>
        public List<T> Items
        {
            get { return items; }
        }

        /// <summary>
        /// One-based number of this page.
        /// </summary>
        public int PageNumber
        {
            get { return pageNumber; }
            set { pageNumber = value; }
        }
    }
}
