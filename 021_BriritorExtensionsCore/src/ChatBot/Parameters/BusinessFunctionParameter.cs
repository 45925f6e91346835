/*
 * Resolves a user-supplied caption to one business function in the model, keeping the outcome in
 * State, SelectedBusinessFunction and Options. Find runs the standard finder first and falls back
 * to FindFuzzy only when that finder returns nothing; both stop early once State is Found.
 * Standard results go through ProcessResults, while fuzzy results are narrowed by score. The copy
 * constructor duplicates the whole search state.
 */
using Briritor.Extensions.Core.ChatBot.Common;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.Core.ChatBot.EntityFinders;

namespace Briritor.Extensions.Core.ChatBot.Parameters
{
    public class BusinessFunctionParameter : Parameter
    {
        protected BusinessFunctionParameter() { }

        public BusinessFunctionParameter(AlfaModelSource ms) : base(ms) { }

        /// <summary>
        /// Builds a new list of new BusinessFunction instances made from the source's elements, and
        /// a new selection when the source has one, so the copy's collections are separate list
        /// objects from the source's.
        /// </summary>
        public BusinessFunctionParameter(BusinessFunctionParameter bfParam) : base(bfParam.MS)
        {
            Options = bfParam.Options.Select(x => new BusinessFunction(x)).ToList();
            State = bfParam.State;
            SelectedBusinessFunction = bfParam.SelectedBusinessFunction == null ? null : new BusinessFunction(bfParam.SelectedBusinessFunction);
        }

        public BusinessFunction SelectedBusinessFunction { get; set; }

        public BusinessFunctionParamState State { get; set; }

        public List<BusinessFunction> Options { get; set; } = new List<BusinessFunction>();

        public override void Find(string caption)
        {
            // A Found parameter keeps its selection on later calls; only NotFound, MultipleFound
            // or the initial state trigger a new search.
            if (State == BusinessFunctionParamState.Found) return;

            if (String.IsNullOrEmpty(caption)) return;

            BusinessFunctionStdFinder finder = new BusinessFunctionStdFinder(MS, caption);
            // Replaces any earlier Options wholesale rather than merging with them.
            Options = finder.Find();

            // An empty standard result is never handed to ProcessResults; it goes to the fuzzy
            // search, which may set NotFound.
            if (Options.Count == 0)
            {
                FindFuzzy(caption);
                return;
            }

            ProcessResults();
        }

        public override void FindByKeywords(List<string> keywords)
        {
            // Not supported
        }

        public override void FindFuzzy(string caption)
        {
            if (State == BusinessFunctionParamState.Found) return;

            if (String.IsNullOrEmpty(caption)) return;

            BusinessFunctionFuzzyFinder finder = new BusinessFunctionFuzzyFinder(MS, caption);

            // Each FuzzyMatch pairs a candidate Item with a Score, which the branches below use to
            // decide.
            List<FuzzyMatch<BusinessFunction>> results = finder.Find();

            if (results.Count == 0)
            {
                State = BusinessFunctionParamState.NotFound;
                return;
            }
            else if (results.Count == 1)
            {
                State = BusinessFunctionParamState.Found;
                SelectedBusinessFunction = results[0].Item;
            }
            else
            {
                // With several matches, only those scoring at least 1.0 count; for example, scores
                // 1.0, 0.7 and 0.4 leave one candidate, which becomes Found.
                var possibleBusinessFunctions = results.Where(x => x.Score >= 1.0).ToList();
                // If none reach 1.0, for example scores 0.8 and 0.6, every match is offered as an
                // option instead.
                if (possibleBusinessFunctions.Count == 0)
                {
                    State = BusinessFunctionParamState.MultipleFound;
                    Options = results.Select(x => x.Item).ToList();
                    TotalOptionsCount = results.Count;
                }
                else if (possibleBusinessFunctions.Count == 1)
                {
                    State = BusinessFunctionParamState.Found;
                    SelectedBusinessFunction = possibleBusinessFunctions[0].Item;
                }
                else
                {
                    State = BusinessFunctionParamState.MultipleFound;
                    Options = possibleBusinessFunctions.Select(x => x.Item).ToList();
                    TotalOptionsCount = possibleBusinessFunctions.Count;
                }
            }
        }

        /// <summary>
        /// Reached only with at least one option, so the else branch means two or more.
        /// </summary>
        private void ProcessResults()
        {
            if (Options.Count == 1)
            {
                State = BusinessFunctionParamState.Found;
                SelectedBusinessFunction = Options[0];
            }
            else
            {
                State = BusinessFunctionParamState.MultipleFound;
            }
            TotalOptionsCount = Options.Count;
        }
    }
}
