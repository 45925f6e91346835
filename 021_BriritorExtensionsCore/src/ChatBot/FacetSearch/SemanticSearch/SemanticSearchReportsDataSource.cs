/*
 * SemanticSearchReport holds a report's metadata for semantic search: single texts such as name,
 * caption and description, and lists for attributes that can have several values. Miscellaneous
 * keeps further attributes as pairs of a key and a list of values. Because it is a list and not a
 * dictionary, the same key may appear more than once.
 */
using System.Collections.Concurrent;
using AlfaCore;

namespace Briritor.Extensions.Core.ChatBot.FacetSearch.SemanticSearch
{
    public class SemanticSearchReport
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public string BusinessComment { get; set; }
        public List<string> SemanticClasses { get; set; } = new List<string>();
        public List<string> Evaluation { get; set; } = new List<string>();
        public List<string> IndicatorTypeRange { get; set; } = new List<string>();
        public List<string> RoleType { get; set; } = new List<string>();
        public List<string> Boolean { get; set; } = new List<string>();
        public List<KeyValuePair<string, List<string>>> Miscellaneous { get; set; } = new List<KeyValuePair<string, List<string>>>();
        public string ApplyToClassCaption { get; set; }
        public string ReportTemplate { get; set; }
    }

    public class SemanticSearchReportsDataSource
    {
        public SemanticSearchReportsDataSource()
        {
        }
    }
}
