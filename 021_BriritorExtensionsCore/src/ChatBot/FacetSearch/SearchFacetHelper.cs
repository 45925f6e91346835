/*
 * Plain holders for facets. A SearchFacet has an internal Name, a displayed Caption and a list of
 * FacetValue entries, and each entry has a caption, a count and a selected flag. CaptionWithCount
 * gives, for example, "Person (3)".
 */
using PrideRen;
using PrideRen.ChatBot;
using Briritor.Extensions.Core.ChatBot.Common.Models;

namespace Briritor.Extensions.Core.ChatBot.FacetSearch
{
    public class SearchFacet
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public List<FacetValue> Values { get; set; } = new List<FacetValue>();

        public SearchFacet(string name, string caption)
        {
            Name = name;
            Caption = caption;
        }
    }

    public class FacetValue
    {
        public string Caption { get; set; }
        public int Count { get; set; }
        public string CaptionWithCount => Caption + " (" + Count + ")";

        public bool IsSelected { get; set; }

        public FacetValue(string caption, int count)
        {
            Caption = caption;
            Count = count;
        }
    }
}
