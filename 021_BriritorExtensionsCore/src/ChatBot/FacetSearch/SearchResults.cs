/*
 * Containers for the two result sets a search can combine. Both start with empty report and facet
 * lists, so readers can take Count or call AddRange without null checks; the semantic one also
 * holds the settings that get logged.
 */
using Briritor.Extensions.Core.ChatBot.Common.Models;

namespace Briritor.Extensions.Core.ChatBot.FacetSearch
{
    public class SemanticSearchResults
    {
        public string ProcessedQuery { get; set; }
        public bool EntityEmphasis { get; set; }
        public bool UseWordNetRelatedWords { get; set; }
        public List<Report> Reports { get; set; } = new List<Report>();
        public List<SearchFacet> Facets { get; set; } = new List<SearchFacet>();
    }

    public class AdHocSearchResults
    {
        public List<Report> Reports { get; set; } = new List<Report>();
        public List<SearchFacet> Facets { get; set; } = new List<SearchFacet>();
    }
}
