/*
 * Holds the data types for web crawling: a queued page to visit at a link depth, and a found link
 * with its parent page and flags for whether it is absolute and whether it points to another
 * domain.
 */
using System;

namespace AlfaCore
{
    internal class SearchJob
    {
        public int Level { get; private set; }

        public Uri Uri { get; }

        public string Url { get; private set; }

        /// <summary>
        /// Uri is parsed once here, so a URL that System.Uri cannot parse as absolute throws at
        /// construction.
        /// </summary>
        public SearchJob(string url, int level)
        {
            Url = url;
            Level = level;
            Uri = new Uri(url);
        }

        public override string ToString()
        {
            return $"Level={Level} Url={Url}";
        }
    }

    public class WebCrawlerSearchResult
    {
        public WebCrawlerSearchResult()
        {
        }

        /// <summary>
        /// Resolved form of OriginalLink; Level is the crawl depth of the page where it was found.
        /// </summary>
        public Uri AbsoluteLink { get; set; }

        public bool IsLinkExternalDomain { get; set; }

        public bool IsLinkFullyQualified { get; set; }

        public int Level { get; set; }

        public string OriginalLink { get; set; }

        public string ParentPageUrl { get; set; }

        public override string ToString()
        {
            return $"Parent={ParentPageUrl}    Child={AbsoluteLink}   Level={Level}, IsLinkFullyQualified={IsLinkFullyQualified}";
        }
    }
}
