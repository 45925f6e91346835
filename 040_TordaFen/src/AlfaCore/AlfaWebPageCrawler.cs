using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using HtmlAgilityPack;

namespace AlfaCore
{
    /// <summary>
    /// Walks a web site from a start address: reads each page, follows its links to pages of the same
    /// host, level by level, and returns every page read with its HTML.
    /// </summary>
    public class AlfaWebPageCrawler
    {
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Reads the start page (level 0) and the pages linked from it, down to maxLevel links away.
        /// Only http(s) pages of the start page's host are followed; each page is read once. Pages that
        /// cannot be read are skipped. The result maps each page address to its HTML.
        /// </summary>
        public async Task<Dictionary<string, string>> Run(string startUrl, int maxLevel)
        {
            Dictionary<string, string> pages = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!Uri.TryCreate(startUrl, UriKind.Absolute, out Uri startUri))
                return pages;

            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { Normalize(startUri) };
            List<Uri> currentLevel = new List<Uri> { startUri };

            for (int level = 0; level <= maxLevel && currentLevel.Count > 0; level++)
            {
                List<Uri> nextLevel = new List<Uri>();
                foreach (Uri pageUri in currentLevel)
                {
                    string html = await ReadPage(pageUri).ConfigureAwait(false);
                    if (html == null)
                        continue;
                    pages[pageUri.AbsoluteUri] = html;

                    if (level == maxLevel)
                        continue;
                    foreach (Uri link in GetLinks(pageUri, html))
                    {
                        if (!string.Equals(link.Host, startUri.Host, StringComparison.OrdinalIgnoreCase))
                            continue;
                        if (seen.Add(Normalize(link)))
                            nextLevel.Add(link);
                    }
                }
                currentLevel = nextLevel;
            }
            return pages;
        }

        /// <summary>The HTML of the page, or null when it cannot be read or is no HTML page.</summary>
        private static async Task<string> ReadPage(Uri aUri)
        {
            try
            {
                using (HttpResponseMessage response = await httpClient.GetAsync(aUri).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                        return null;
                    string mediaType = response.Content.Headers.ContentType?.MediaType;
                    if (mediaType != null && mediaType.IndexOf("html", StringComparison.OrdinalIgnoreCase) < 0)
                        return null;
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            catch (HttpRequestException exp)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Help, exp.Message, exp);
                return null;
            }
            catch (TaskCanceledException exp)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Help, exp.Message, exp);
                return null;
            }
        }

        /// <summary>The absolute http(s) addresses of the page's links (a href), without fragments.</summary>
        private static IEnumerable<Uri> GetLinks(Uri aPageUri, string aHtml)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(aHtml);
            HtmlNodeCollection anchors = doc.DocumentNode.SelectNodes("//a[@href]");
            if (anchors == null)
                yield break;
            foreach (HtmlNode anchor in anchors)
            {
                string href = HtmlEntity.DeEntitize(anchor.GetAttributeValue("href", ""));
                if (string.IsNullOrWhiteSpace(href) || href.StartsWith("#"))
                    continue;
                if (!Uri.TryCreate(aPageUri, href, out Uri link))
                    continue;
                if (link.Scheme != Uri.UriSchemeHttp && link.Scheme != Uri.UriSchemeHttps)
                    continue;
                yield return new Uri(link.GetLeftPart(UriPartial.Query));
            }
        }

        private static string Normalize(Uri aUri)
        {
            return aUri.GetLeftPart(UriPartial.Query).TrimEnd('/');
        }
    }
}
