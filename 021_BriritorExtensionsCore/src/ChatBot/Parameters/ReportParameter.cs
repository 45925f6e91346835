/*
 * Resolves a report from user text by running a chain of finders until one returns candidates, and
 * records the outcome in State, SelectedReport, Options and TotalOptionsCount. Find tries the
 * standard entity finder, then FindUsingNameAsKeywords, then FindByFullTextSearch, and finally
 * FindFuzzy, unless the flow context's report search group is valid, in which case the chain stops
 * at NotFound. Non-fuzzy hits go through ProcessResults, which drops reports not named by the
 * analyzed user intent before choosing a state from the count left.
 */
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Common;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Briritor.Extensions.Core.ChatBot.EntityFinders;

namespace Briritor.Extensions.Core.ChatBot.Parameters
{
    public class ReportParameter : Parameter
    {
        public Common.Models.Report SelectedReport { get; set; } = new Common.Models.Report();
        public List<Common.Models.Report> Options { get; set; } = new List<Common.Models.Report>();
        public Common.ReportParamState State { get; set; }
        public Common.SearchType SearchType { get; set; }

        protected ReportParameter() : base() { }

        public ReportParameter(AlfaCore.AlfaModelSource ms) : base(ms)
        {
        }

        /// <summary>
        /// Copy constructor: the selected report and each option are rebuilt through the Report
        /// copy constructor, and the copy gets its own Options list.
        /// </summary>
        public ReportParameter(ReportParameter repParam) : base(repParam.MS)
        {
            SelectedReport = new Common.Models.Report(repParam.SelectedReport);
            Options = repParam.Options.Select(x => new Common.Models.Report(x)).ToList();
            State = repParam.State;
            SearchType = repParam.SearchType;
        }

        public override void Find(string caption)
        {
            if (State == Common.ReportParamState.Found) return;

            if (String.IsNullOrEmpty(caption)) return;

            var repEntFinder = new ReportEntityStdFinder(MS, caption);
            Options = repEntFinder.Find();
            // An empty standard result falls through to keyword search instead of setting a state.
            if (Options.Count == 0)
            {
                FindUsingNameAsKeywords(caption);
                return;
            }

            ProcessResults();
        }

        /// <summary>
        /// Second step of the chain, with no Found or empty-caption guard of its own; it relies on
        /// Find having checked both. No keyword hits pass the caption on to full-text search.
        /// </summary>
        public void FindUsingNameAsKeywords(string caption)
        {
            var keywords = Common.Utilities.ExtractKeywords(caption);

            Options = Common.Utilities.SearchReportByKeywords(MS, keywords);
            if (Options.Count == 0)
            {
                FindByFullTextSearch(caption);
                return;
            }

            ProcessResults();
        }

        public override void FindByKeywords(List<string> keywords)
        {
            if (State == Common.ReportParamState.Found) return;

            if (keywords.Count == 0) return;

            var repFinder = new ReportKeywordsFinder(MS, keywords);
            Options = repFinder.Find();
            // Unlike Find, an empty result here sets NotFoundForKeywords and starts no fallback
            // search.
            if (Options.Count == 0)
            {
                State = Common.ReportParamState.NotFoundForKeywords;
                return;
            }

            ProcessResults();
        }

        public override void FindFuzzy(string caption)
        {
            if (State == Common.ReportParamState.Found) return;

            if (String.IsNullOrEmpty(caption)) return;
            // Fuzzy results carry a Score and bypass ProcessResults, so the intent-based filter is
            // not applied on this path.
            var repFuzzyFinder = new ReportFuzzyFinder(MS, caption);
            var results = repFuzzyFinder.Find();
            if (results.Count == 0)
            {
                State = Common.ReportParamState.NotFound;
                return;
            }
            // A lone candidate is accepted whatever its score; in Found cases Options keeps what
            // the previous finder left.
            if (results.Count == 1)
            {
                State = Common.ReportParamState.Found;
                SelectedReport = results[0].Item;
                return;
            }

            // With several candidates only scores of at least 1 count. Example: scores 1.0, 0.7
            // and 0.4 give one top match, which is Found; scores 0.9 and 0.6 give none, so both
            // become Options with TotalOptionsCount 2.
            var topMatches = results.Where(x => x.Score >= 1d).ToList();
            if (topMatches.Count == 0)
            {
                State = Common.ReportParamState.MultipleFound;
                Options = results.Select(x => x.Item).ToList();
                TotalOptionsCount = results.Count;
                return;
            }
            else if (topMatches.Count == 1)
            {
                State = Common.ReportParamState.Found;
                SelectedReport = topMatches[0].Item;
                return;
            }
            else
            {
                State = Common.ReportParamState.MultipleFound;
                Options = topMatches.Select(x => x.Item).ToList();
                TotalOptionsCount = topMatches.Count;
                return;
            }
        }

        public void FindByFullTextSearch(string caption)
        {
            if (State == Common.ReportParamState.Found) return;

            if (String.IsNullOrEmpty(caption)) return;

            var repFullTextFinder = new ReportFullTextSearchFinder(MS, caption);
            Options = repFullTextFinder.Find();
            if (Options.Count == 0)
            {
                // With a valid report search group the chain ends here instead of trying fuzzy
                // matching.
                if(FlowContext.ReportSearchGroupValid)
                {
                    State = Common.ReportParamState.NotFound;
                    return;
                }

                FindFuzzy(caption);
                return;
            }
            
            // SearchType is marked FullText only when this finder produced hits.
            SearchType = Common.SearchType.FullText;
            ProcessResults();
        }

        protected void ProcessResults()
        {
            // Filtering runs before counting, so a non-empty finder result can still end as
            // NotFound, and TotalOptionsCount counts the filtered list.
            RemoveIrrelevantReports();
            if (Options.Count == 0)
            {
                State = Common.ReportParamState.NotFound;
            }
            else if (Options.Count == 1)
            {
                State = Common.ReportParamState.Found;
                SelectedReport = Options[0];
            }
            else
            {
                State = Common.ReportParamState.MultipleFound;
            }
            TotalOptionsCount = Options.Count;
            return;
        }

        // The report search results are filtered based on the report content extracted from the user REQUEST. If nothing relevant was extracted, this method will NOT filter the results.
        private void RemoveIrrelevantReports()
        {
            var userRelevantReports = Common.Utilities.GetAnalyzeIntentUserReleveantReportsHash(MS);

            if (userRelevantReports.Count == 0) return; // No filtering

            // The array snapshot lets items be removed from Options inside the loop. Example: with
            // the set holding A and C and options A, B, C, only B is dropped.
            foreach (var e in Options.ToArray())
            {
                if (!userRelevantReports.Contains(e.Ref.ToString()))
                {
                    Options.Remove(e);
                }
            }
        }
    }
}
