/*
 * Turns a FilterGroup into search contexts for a payload by flattening it into strings and parsing
 * them back. In those strings ',' separates alternatives, '&' joins terms that must all hold and
 * '=' splits a term into attribute and value. GetFilters builds the alternatives from the group's
 * And and Or sub-filters, using helpers that concatenate strings or cross them, and
 * GetFiltersForPayload turns each alternative into one SearchContext whose fields are its terms.
 * Because the separators are plain characters, a value that contains ',', '&' or '=' is cut apart
 * at them.
 */
using Briritor.Extensions.APIGatewayInterface.Client.Models;
using Briritor.Extensions.APIGatewayInterface.Config.Models;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.APIGatewayInterface
{
    public class FilterGroupProcessor
    {
        /// <summary>
        /// Example: if GetFilters yields "a=1&amp;b=2" and "c=3", the result is two contexts. The
        /// first has fields a/1 and b/2, the second c/3, and each carries the group's Condition.
        /// </summary>
        public List<SearchContext> GetFiltersForPayload(FilterGroup oFilterGrp)
        {
            List<SearchContext> lstSrcCntx = new List<SearchContext>();
            List<string> lstFilters = GetFilters(oFilterGrp);
            lstFilters.ForEach(item =>
            {
                SearchContext oSrcCntx = new SearchContext();
                oSrcCntx.Condition = oFilterGrp.Condition;
                oSrcCntx.Scope = new List<SearchField>();
                List<string> lstAndFilters = new List<string>() { item };
                if (item.Contains("&"))
                {
                    lstAndFilters = item.Split('&').ToList();
                }
                lstAndFilters.ForEach(iFlts =>
                {
                    // A term with no '=' uses the same text as both name and keyword; with several
                    // '=' only the first and last parts are kept.
                    List<string> lstKeys = iFlts.Split('=').ToList();
                    SearchField iSrch = new SearchField()
                    {
                        AttributeName = lstKeys.First(),
                        Keyword = lstKeys.Last()
                    };
                    oSrcCntx.Scope.Add(iSrch);
                });
                if (oSrcCntx.Scope.Count > 0)
                {
                    lstSrcCntx.Add(oSrcCntx);
                }
            });
            return lstSrcCntx;
        }
        public List<string> GetFilters(FilterGroup oFilterGrp)
        {
            List<string> lstAllOfFilters = new List<string>();
            // A null group, or a null or empty Filters list, gives an empty list before any helper
            // runs.
            if (oFilterGrp == null || (oFilterGrp.Filters == null || oFilterGrp.Filters.Count <= 0))
            {
                return lstAllOfFilters;
            }
            // Or sub-filters are prepared up front because both branches below use them.
            List<string> lstOrOfFilters = PrepareAllORFilters(oFilterGrp);
            // A group Condition that is neither And nor Or (ignoring case) enters no branch, so an
            // empty list is returned.
            if (!string.Equals(oFilterGrp.Condition, sConditionOr, System.StringComparison.OrdinalIgnoreCase))
            {
                if (string.Equals(oFilterGrp.Condition, sConditionAnd, System.StringComparison.OrdinalIgnoreCase))
                {
                    // And group: every And term goes into one conjunction, which is then crossed
                    // with each Or sub-filter in turn. Example: And [a=1,b=2] with Or [c=3,d=4]
                    // gives "a=1&b=2&c=3,a=1&b=2&d=4".
                    string sAllFilterAnds = CombineAllAndFilters(oFilterGrp);
                    string sResult = string.Empty;
                    int iStart = 0;
                    if (!string.IsNullOrWhiteSpace(sAllFilterAnds))
                    {
                        sResult = sAllFilterAnds;
                        if (lstOrOfFilters.Count > 0)
                        {
                            sResult = CombineFirstSecondItems(sAllFilterAnds, lstOrOfFilters[0]);
                            // The first Or sub-filter is used up here, so the loop starts at the
                            // second.
                            iStart++;
                        }
                    }
                    for (int iPos = iStart; iPos < lstOrOfFilters.Count; iPos++)
                    {
                        if (lstOrOfFilters.Count > iPos)
                        {
                            if (!string.IsNullOrWhiteSpace(sResult))
                            {
                                sResult = CombineFirstSecondItems(sResult, lstOrOfFilters[iPos]);
                            }
                            else
                            {
                                // With no And terms, the first Or sub-filter seeds the result and
                                // the later ones are crossed into it.
                                sResult = lstOrOfFilters[iPos];
                            }
                        }
                    }
                    // An empty result splits into one empty string, which the RemoveAll below
                    // drops.
                    lstAllOfFilters = sResult.Split(',').ToList();
                }
            }
            else
            {
                // Or group: each And sub-filter stays one alternative, and every term of each Or
                // sub-filter becomes an alternative of its own. And alternatives come first.
                List<string> lstAndOfFilters = PrepareAllANDFilters(oFilterGrp);
                if (lstAndOfFilters?.Count > 0)
                {
                    lstAllOfFilters.AddRange(CombineAllFilterItems(lstAndOfFilters));
                }
                if (lstOrOfFilters?.Count > 0)
                {
                    lstAllOfFilters.AddRange(CombineAllFilterItems(lstOrOfFilters));
                }
            }
            lstAllOfFilters.RemoveAll(string.IsNullOrWhiteSpace);
            return lstAllOfFilters;
        }
        /// <summary>
        /// Joins the terms of all And sub-filters into one '&amp;' string, e.g.
        /// "a=1&amp;b=2&amp;c=3". The result is empty when there are none.
        /// </summary>
        private string CombineAllAndFilters(FilterGroup oFilterGrp)
        {
            string sEachFilterAnd = string.Empty;
            oFilterGrp.Filters.ForEach(item =>
            {
                if (string.Equals(item.Condition, sConditionAnd, System.StringComparison.OrdinalIgnoreCase))
                {
                    item.Filter.ForEach(iFilter =>
                    {
                        sEachFilterAnd = !string.IsNullOrWhiteSpace(sEachFilterAnd) ? $"{sEachFilterAnd}&{iFilter.AttributeName}={iFilter.Value}" : iFilter.AttributeName + "=" + iFilter.Value;
                    });
                }
            });
            return sEachFilterAnd;
        }
        /// <summary>
        /// Gives one '&amp;'-joined string for each And sub-filter that has at least one term,
        /// where CombineAllAndFilters merges all of them into one.
        /// </summary>
        private List<string> PrepareAllANDFilters(FilterGroup oFilterGrp)
        {
            List<string> lstOrOfFilters = new List<string>();
            oFilterGrp.Filters.ForEach(item =>
            {
                if (!string.Equals(item.Condition, sConditionAnd, System.StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                List<string> lstTemp = new List<string>();
                string sEachFilterOr = string.Empty;
                item.Filter.ForEach(iFilter =>
                {
                    sEachFilterOr = !string.IsNullOrWhiteSpace(sEachFilterOr) ? $"{sEachFilterOr}&{iFilter.AttributeName}={iFilter.Value}" : iFilter.AttributeName + "=" + iFilter.Value;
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
        /// Gives one ','-joined string for each Or sub-filter that has terms, e.g. "c=3,d=4".
        /// sEachFilterOr starts empty for every term, so each piece is a single attr=value.
        /// </summary>
        private List<string> PrepareAllORFilters(FilterGroup oFilterGrp)
        {
            List<string> lstOrOfFilters = new List<string>();
            oFilterGrp.Filters.ForEach(item =>
            {
                if (!string.Equals(item.Condition, sConditionOr, System.StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                List<string> lstTemp = new List<string>();
                item.Filter.ForEach(iFilter =>
                {
                    string sEachFilterOr = string.Empty;
                    sEachFilterOr = !string.IsNullOrWhiteSpace(sEachFilterOr) ? $"{sEachFilterOr}, {iFilter.AttributeName}={iFilter.Value}" : iFilter.AttributeName + "=" + iFilter.Value;
                    if (!string.IsNullOrWhiteSpace(sEachFilterOr))
                    {
                        lstTemp.Add(sEachFilterOr);
                    }
                });
                if (lstTemp.Count > 0)
                {
                    lstOrOfFilters.Add(string.Join(",", lstTemp));
                }
            });
            return lstOrOfFilters;
        }
        /// <summary>
        /// Crosses two ',' lists, joining each pair as first&amp;second with the first list in the
        /// outer loop. For "x,y" and "p,q" the result is "x&amp;p,x&amp;q,y&amp;p,y&amp;q". The
        /// count of alternatives multiplies with every Or sub-filter crossed in.
        /// </summary>
        private string CombineFirstSecondItems(string sFirst, string sSecond)
        {
            string sResult = string.Empty;
            List<string> lstOrOfFltrs = sFirst.Split(',').ToList();
            List<string> lstSecond = sSecond.Split(',').ToList();
            lstOrOfFltrs.ForEach(iFrst =>
            {
                lstSecond.ForEach(iSnd =>
                {
                    sResult = !string.IsNullOrWhiteSpace(sResult) ? $"{sResult},{iFrst}&{iSnd}" : iFrst + "&" + iSnd;
                });
            });
            return sResult;
        }
        /// <summary>
        /// Splits each entry at ',' and flattens the pieces into one list, keeping their order.
        /// </summary>
        private List<string> CombineAllFilterItems(List<string> lstOrOfFilters)
        {
            List<string> lstFilters = new List<string>();
            lstOrOfFilters.ForEach(item =>
            {
                if (item.Contains(','))
                {
                    lstFilters.AddRange(item.Split(',').ToList());
                }
                else
                {
                    lstFilters.Add(item);
                }
            });
            return lstFilters;
        }
        /// <summary>
        /// Compared case-insensitively against the Condition of the group and of each sub-filter.
        /// </summary>
        private static readonly string sConditionAnd = "And";
        private static readonly string sConditionOr = "Or";
    }
}
