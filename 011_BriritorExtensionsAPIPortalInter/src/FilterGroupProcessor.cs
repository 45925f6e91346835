/*
 * Turns a FilterGroup into flat filter strings and then into SearchContext objects for a search
 * payload. In the strings built by GetFilters, '&' joins terms that must all match, and each
 * string is one alternative. An 'Or' group keeps each AND item and each OR filter as separate
 * alternatives. An 'And' group joins all AND items into one term list and multiplies it with every
 * OR item's choices. GetFiltersForPayload then splits each string on '&' and '=' into SearchField
 * entries, and condition names are compared ignoring case.
 */
namespace Briritor.Extensions.APIPortalInterface
{
    using System.Collections.Generic;
    using System.Linq;
    using System;

    public class FilterGroupProcessor
    {
        static readonly string sConditionAnd = "And";
        static readonly string sConditionOr = "Or";
        /// <summary>
        /// Produces one SearchContext for each string from GetFilters, each carrying the group's
        /// Condition. Example: "a=1&amp;b=2" gives a context with scopes (a,1) and (b,2).
        /// </summary>
        public List<SearchContext> GetFiltersForPayload(FilterGroup oFilterGrp)
        {
            List<SearchContext> lstSrcCntx = new List<SearchContext>();
            GetFilters(oFilterGrp).ForEach((item =>
            {
                SearchContext oSrcCntx = new SearchContext();
                oSrcCntx.Condition = oFilterGrp.Condition;
                oSrcCntx.Scope = new List<SearchField>();
                var iFilters = new List<string> { item };
                if (item.Contains("&"))
                {
                    iFilters = item.Split('&').ToList();
                }
                iFilters.ForEach(iFlts =>
                {
                    // An item without "=" gives the same text for name and keyword; a value
                    // holding "=" is kept whole.
                    var filter = iFlts.Split(new[] { '=' }, 2).ToList();
                    var scope = new SearchField
                    {
                        AttributeName = filter.First(),
                        Keyword = filter.Last()
                    };
                    oSrcCntx.Scope.Add(scope);
                });
                if (oSrcCntx.Scope.Any())
                {
                    lstSrcCntx.Add(oSrcCntx);
                }
            }));
            return lstSrcCntx;
        }

        /// <summary>
        /// Returns an empty list for a null group, for null or empty Filters, or for a Condition
        /// that is neither And nor Or.
        /// </summary>
        public List<string> GetFilters(FilterGroup oFilterGrp)
        {
            List<string> lstFilters = new();
            if (oFilterGrp?.Filters == null || oFilterGrp.Filters.Count <= 0)
            {
                return lstFilters;
            }
            var lstOrOfFilters = PrepareAllORFilters(oFilterGrp);
            // Example for Or: AND item [a=1,b=2] and OR item [c=3,d=4] give "a=1&b=2", "c=3" and
            // "d=4".
            if (string.Equals(oFilterGrp.Condition, sConditionOr, StringComparison.OrdinalIgnoreCase))
            {
                List<string> lstAndFilters = PrepareAllANDFilters(oFilterGrp);
                if (lstAndFilters?.Count > 0)
                {
                    lstFilters.AddRange(CombineAllFilterItems(lstAndFilters));
                }
                if (lstOrOfFilters?.Count > 0)
                {
                    lstFilters.AddRange(CombineAllFilterItems(lstOrOfFilters));
                }
            }
            else if (string.Equals(oFilterGrp.Condition, sConditionAnd, StringComparison.OrdinalIgnoreCase))
            {
                // Example for And: the AND items give "a=1&b=2", and the OR items [c=3,d=4] then
                // [e=5] expand this to "a=1&b=2&c=3&e=5" and "a=1&b=2&d=4&e=5".
                string sEachFilterAnd = CombineAllAndFilters(oFilterGrp);
                string sResult = string.Empty;
                // Counts the OR items already folded into sResult, so the loop starts after the
                // first one when it was combined with the AND terms.
                int iOrIndx = 0;
                if (!string.IsNullOrWhiteSpace(sEachFilterAnd))
                {
                    sResult = sEachFilterAnd;
                    if (lstOrOfFilters.Count > 0)
                    {
                        sResult = CombineFirstSecondItems(sEachFilterAnd, lstOrOfFilters[0]);
                        iOrIndx++;
                    }
                }
                // With no AND terms, the first OR item becomes sResult as it is, and later items
                // are multiplied in.
                for (int i = iOrIndx; i < lstOrOfFilters.Count; i++)
                {
                    if (lstOrOfFilters.Count > i)
                    {
                        if (!string.IsNullOrWhiteSpace(sResult))
                        {
                            sResult = CombineFirstSecondItems(sResult, lstOrOfFilters[i]);
                        }
                        else
                        {
                            sResult = lstOrOfFilters[i];
                        }
                    }
                }
                // When nothing was built, Split gives one empty string, which the RemoveAll below
                // drops.
                lstFilters = sResult.Split(',').ToList();
            }
            lstFilters.RemoveAll(string.IsNullOrWhiteSpace);
            return lstFilters;
        }

        /// <summary>
        /// Joins the filters of every AND item, across all items, into one '&amp;'-separated
        /// string; the result is empty when there are none.
        /// </summary>
        private string CombineAllAndFilters(FilterGroup oFilterGrp)
        {
            string sEachFilterAnd = string.Empty;
            oFilterGrp.Filters.ForEach(item =>
            {
                if (string.Equals(item.Condition, sConditionAnd, StringComparison.OrdinalIgnoreCase))
                {
                    item.Filter.ForEach(iFilter =>
                    {
                        sEachFilterAnd = $"{(!string.IsNullOrWhiteSpace(sEachFilterAnd) ? (sEachFilterAnd + "&"):"")}{iFilter.AttributeName}={iFilter.Value}";
                    });
                }
            });
            return sEachFilterAnd;
        }

        /// <summary>
        /// Unlike CombineAllAndFilters, keeps each AND item as its own '&amp;'-joined string and
        /// skips items with no filters.
        /// </summary>
        private List<string> PrepareAllANDFilters(FilterGroup oFilterGrp)
        {
            List<string> lstOrOfFilters = new();
            oFilterGrp.Filters.ForEach(item =>
            {
                if (!string.Equals(item.Condition, sConditionAnd, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                List<string> lstTemp = new();
                string sEachFilterOr = string.Empty;
                item.Filter.ForEach(iFilter =>
                {
                    sEachFilterOr = $"{(!string.IsNullOrWhiteSpace(sEachFilterOr) ? (sEachFilterOr + "&") : "")}{iFilter.AttributeName}={iFilter.Value}";
                });
                if (!string.IsNullOrWhiteSpace(sEachFilterOr))
                {
                    lstTemp.Add(sEachFilterOr);
                }
                if (lstTemp.Count > 0)
                {
                    lstOrOfFilters.AddRange(lstTemp);
                }
            });
            return lstOrOfFilters;
        }

        /// <summary>
        /// Gives one string per OR item, with its filters written as name=value and joined by ',';
        /// items with no filters are skipped.
        /// </summary>
        private List<string> PrepareAllORFilters(FilterGroup oFilterGrp)
        {
            List<string> lstOrOfFilters = new();
            oFilterGrp.Filters.ForEach(item =>
            {
                if (!string.Equals(item.Condition, sConditionOr, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                List<string> lstTemp = new();
                item.Filter.ForEach(iFilter =>
                {
                    string sEachFilterOR = string.Empty;
                    sEachFilterOR = $"{(!string.IsNullOrWhiteSpace(sEachFilterOR) ? (sEachFilterOR + ", ") : "")}{iFilter.AttributeName}={iFilter.Value}";
                    // We should not get empty filters
                    if (!string.IsNullOrWhiteSpace(sEachFilterOR))
                    {
                        lstTemp.Add(sEachFilterOR);
                    }
                });
                if (lstTemp.Count > 0)
                {
                    lstOrOfFilters.Add(String.Join(",", lstTemp));
                }
            });
            return lstOrOfFilters;
        }

        /// <summary>
        /// Cross product of the comma-separated choices: each choice of sFirst is '&amp;'-joined
        /// with each choice of sSecond, with sFirst's order outermost. Example: "a,b" and "c,d"
        /// give "a&amp;c,a&amp;d,b&amp;c,b&amp;d".
        /// </summary>
        private string CombineFirstSecondItems(string sFirst, string sSecond)
        {
            String sResult = string.Empty;
            List<string> lstFirst = sFirst.Split(',').ToList();
            List<string> lstSecond = sSecond.Split(',').ToList();
            lstFirst.ForEach(iFrst =>
            {
                lstSecond.ForEach(iSnd =>
                {
                    sResult = $"{(!string.IsNullOrWhiteSpace(sResult) ? (sResult + ",") : "")}{iFrst}&{iSnd}";
                });
            });
            return sResult;
        }

        /// <summary>
        /// Splits every entry on ',' into separate strings, keeping their order.
        /// </summary>
        private List<string> CombineAllFilterItems(List<string> lstOrOfFilters)
        {
            var lstFilters = new List<string>();
            lstOrOfFilters.ForEach((item =>
            {
                if (item.Contains(','))
                {
                    lstFilters.AddRange(item.Split(',').ToList());
                }
                else
                {
                    lstFilters.Add(item);
                }
            }));
            return lstFilters;
        }
    }
}
