/*
 * Resolves a report through the standard entity finder and records the result in State,
 * SelectedReport, Options and TotalOptionsCount, without fallback searches or relevance filtering.
 * Keyword and fuzzy lookups are not supported and throw.
 */
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.EntityFinders;
using Briritor.Extensions.Core.ChatBot.FacetSearch;
using Briritor.Extensions.Core.ChatBot.FacetSearch.SemanticSearch;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Linq;
using static Briritor.Extensions.Core.ChatBot.Common.Utilities;

namespace Briritor.Extensions.Core.ChatBot.Parameters
{
    public class SemanticSearchParameter : Parameter
    {
        public Briritor.Extensions.Core.ChatBot.FacetSearch.FacetValue SelectedFacetValue { get; set; }
        public Common.Models.Report SelectedReport { get; set; } = new Common.Models.Report();
        public List<Common.Models.Report> Options { get; set; } = new List<Common.Models.Report>();
        public List<SearchFacet> Facets { get; set; } = new List<SearchFacet>();
        public SemanticSearchParamState State { get; set; }
        public Common.SearchType SearchType { get; set; }

        protected SemanticSearchParameter() : base() { }

        public SemanticSearchParameter(AlfaCore.AlfaModelSource ms) : base(ms)
        {
        }

        /// <summary>
        /// Options gets a new list of Report copies, while Facets refers to the same list as the
        /// source parameter.
        /// </summary>
        public SemanticSearchParameter(SemanticSearchParameter param) : base(param.MS)
        {
            SelectedReport = new Common.Models.Report(param.SelectedReport);
            Options = param.Options.Select(x => new Common.Models.Report(x)).ToList();
            State = param.State;
            Facets = param.Facets;
            SearchType = param.SearchType;
        }

        public override void Find(string caption)
        {
            if (State == SemanticSearchParamState.Found) return;

            if (String.IsNullOrEmpty(caption)) return;

            var repEntFinder = new ReportEntityStdFinder(MS, caption);
            Options = repEntFinder.Find();
            // No fallback search follows an empty result; the state goes straight to NotFound.
            if (Options.Count == 0)
            {
                State = SemanticSearchParamState.NotFound;
                return;
            }

            ProcessResults();
        }

        /// <summary>
        /// After the same Found and empty-caption guards as Find, this sets State to
        /// MultipleFacetsFound without changing Options, Facets or SelectedReport.
        /// </summary>
        public void FindWithFacets(string caption, List<SearchFacet> facets)
        {
            if (State == SemanticSearchParamState.Found) return;

            if (String.IsNullOrEmpty(caption)) return;

            SemanticSearchManager semanticSearchManager = new SemanticSearchManager(MS.Context);
            
            State = SemanticSearchParamState.MultipleFacetsFound;
        }

        private void AddOtherData()
        {
            var reportsDict = new Dictionary<string, Common.Models.Report>();

            // Keys are each option's Ref text; Dictionary.Add throws ArgumentException if two
            // options share one.
            Options.ForEach(x => reportsDict.Add(x.Ref.ToString(), x));
        }

        protected void ProcessResults()
        {
            // There is no zero branch because Find calls this only with at least one option; any
            // count other than one gives MultipleFound.
            if (Options.Count == 1)
            {
                State = SemanticSearchParamState.Found;
                SelectedReport = Options[0];
            }
            else
            {
                State = SemanticSearchParamState.MultipleFound;
            }
            TotalOptionsCount = Options.Count;
            return;
        }

        /// <summary>
        /// Callers must use Find or FindWithFacets; this entry point throws NotSupportedException.
        /// </summary>
        public override void FindByKeywords(List<string> keywords)
        {
            throw new NotSupportedException();
        }

        public override void FindFuzzy(string caption)
        {
            throw new NotSupportedException();
        }
    }
}
