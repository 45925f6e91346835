/*
 * Request naming an optional content area selector and a list of item button ids to fetch.
 */
using TalleRia.Models.ClientContentModels.AlfaContentArea;

namespace TalleRia.Models.ClientContentModels
{
    public class ContentAreaFetchItemsRequestClientModel
    {
        public string? ContentAreaCssSelector { get; set; } = null;

        public IList<string>? ItemButtonIDsToFetch { get; set; }
    }
}
