/*
 * Resolves a workflow from user text, optionally limited to a base class or stereotype, and
 * records the outcome in State, SelectedWorkflow, Options and TotalOptionsCount. Find and
 * FindUsingBaseClass each try an exact finder first and fall back to the private fuzzy search when
 * it returns nothing, with Find passing a null base class. Exact hits go through ProcessResults,
 * while the fuzzy path sets the state itself from the match scores. A Found state makes the
 * searching methods return at once.
 */
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Common;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.Core.ChatBot.EntityFinders;
using FlexCel.Core;

namespace Briritor.Extensions.Core.ChatBot.Parameters
{
    public class WorkflowParameter : Parameter
    {
        public List<Common.Models.Workflow> Options { get; set; } = new List<Common.Models.Workflow>();
        public Common.Models.Workflow SelectedWorkflow { get; set; }
        public Common.WorkflowParamState State { get; set; }

        protected WorkflowParameter() : base() { }

        public WorkflowParameter(AlfaCore.AlfaModelSource ms) : base(ms)
        {
        }
        
        /// <summary>
        /// Options gets a new list of Workflow copies; SelectedWorkflow is taken over from the
        /// source.
        /// </summary>
        public WorkflowParameter(WorkflowParameter wfParam) : base(wfParam.MS)
        {
            SelectedWorkflow = wfParam.SelectedWorkflow;
            Options = wfParam.Options.Select(x => new Common.Models.Workflow(x)).ToList();
            State = wfParam.State;
        }

        public override void Find(string caption)
        {
            if (State == Common.WorkflowParamState.Found) return;

            if (String.IsNullOrEmpty(caption)) return;

            var repEntFinder = new WorkflowEntityStdFinder(MS, caption);
            Options = repEntFinder.Find();
            if (Options.Count == 0)
            {
                // Falls back to fuzzy matching, passing null as the base class.
                FindFuzzy(caption, null);
                return;
            }

            ProcessResults();
        }

        /// <summary>
        /// The base-class finder runs even with an empty caption; only when it finds nothing does
        /// an empty caption end the search as NotFound, since the fuzzy step needs text.
        /// </summary>
        public void FindUsingBaseClass(ClassOrStereotype baseClass, string caption)
        {
            if (State == Common.WorkflowParamState.Found) return;

            var wfFinder = new WorkflowForBaseClassFinder(MS, baseClass, caption);
            Options = wfFinder.Find();
            if(Options.Count == 0)
            {
                if (String.IsNullOrEmpty(caption))
                {
                    State = Common.WorkflowParamState.NotFound;
                    return;
                }

                FindFuzzy(caption, baseClass);
                return;
            }

            ProcessResults();
        }

        public override void FindByKeywords(List<string> keywords)
        {
            throw new NotSupportedException();
        }

        public override void FindFuzzy(string caption)
        {
        }

        /// <summary>
        /// Reached from Find and FindUsingBaseClass. A single candidate is Found whatever its
        /// score; with several, only scores of at least 1 count. Example: scores 1.2 and 0.5 select
        /// the first workflow; 1.0 and 1.0 leave both as Options with TotalOptionsCount 2; 0.8 and
        /// 0.3 also keep both.
        /// </summary>
        private void FindFuzzy(string caption, ClassOrStereotype baseClass)
        {
            if (State == Common.WorkflowParamState.Found) return;

            if (String.IsNullOrEmpty(caption)) return;
            var wfFuzzyFinder = new WorkflowFuzzyFinder(MS, caption, baseClass);
            var results = wfFuzzyFinder.Find();
            if (results.Count == 0)
            {
                State = Common.WorkflowParamState.NotFound;
                return;
            }
            // In Found cases Options and TotalOptionsCount are left unchanged.
            if (results.Count == 1)
            {
                State = Common.WorkflowParamState.Found;
                SelectedWorkflow = results[0].Item;
                return;
            }

            var topMatches = results.Where(x => x.Score >= 1d).ToList();
            if (topMatches.Count == 0)
            {
                State = Common.WorkflowParamState.MultipleFound;
                Options = results.Select(x => x.Item).ToList();
                TotalOptionsCount = results.Count;
                return;
            }
            else if (topMatches.Count == 1)
            {
                State = Common.WorkflowParamState.Found;
                SelectedWorkflow = topMatches[0].Item;
                return;
            }
            else
            {
                State = Common.WorkflowParamState.MultipleFound;
                Options = topMatches.Select(x => x.Item).ToList();
                TotalOptionsCount = topMatches.Count;
                return;
            }
        }

        /// <summary>
        /// Only reached with at least one exact hit, so any count other than one means
        /// MultipleFound; TotalOptionsCount is set in both cases.
        /// </summary>
        private void ProcessResults()
        {
            if (Options.Count == 1)
            {
                State = Common.WorkflowParamState.Found;
                SelectedWorkflow = Options[0];
            }
            else
            {
                State = Common.WorkflowParamState.MultipleFound;
            }
            TotalOptionsCount = Options.Count;
            return;
        }
    }
}
