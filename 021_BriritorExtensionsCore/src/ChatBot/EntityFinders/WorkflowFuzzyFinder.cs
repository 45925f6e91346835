/*
 * Scores workflows against the search caption by cosine similarity and returns those above the
 * fuzziness threshold, best first. Without a base class, every workflow from
 * Utilities.FindAllWorkflows is scored, even when the caption is empty. With a base class, an
 * empty caption returns nothing; otherwise only the entries WorkflowForBaseClassFinder yields for
 * that class are scored.
 */
using System.Collections.Generic;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    //This is will get all flows that are manual flow and manual start OR active and on class
    public class WorkflowFuzzyFinder : EntityFinder<FuzzyMatch<Workflow>>
    {
        private string _wfCaption;
        private ClassOrStereotype _baseClass;

        public WorkflowFuzzyFinder(AlfaModelSource ms, string wfCaption, ClassOrStereotype baseClass) : base(ms)
        {
            _wfCaption = wfCaption;
            _baseClass = baseClass;
        }

        public override List<FuzzyMatch<Workflow>> Find()
        {
            List<Workflow> allWorkFlows;
            // If no base class, do fuzzy search for all flows
            if (_baseClass == null)
            {
                allWorkFlows = Utilities.FindAllWorkflows(MS);
                return DoFuzzySearch(allWorkFlows);
            }

            // This check is reached only when a base class is given, and it returns an empty
            // result instead of scoring that class's workflows.
            if (string.IsNullOrEmpty(_wfCaption))
            {
                return new List<FuzzyMatch<Workflow>>();
            }

            // get all manual launch,  active flows that can only start on base class.
            var wfForBaseClassFinder = new WorkflowForBaseClassFinder(MS, _baseClass, string.Empty);
            // Passing an empty caption switches off that finder's caption filter, so fuzzy scoring
            // alone decides the matches.
            allWorkFlows = wfForBaseClassFinder.Find();

            return DoFuzzySearch(allWorkFlows);
        }

        /// <summary>
        /// Scores the same way as the report fuzzy search: sanitized captions, order 2 for captions
        /// longer than one character, and scores kept only when strictly above the threshold.
        /// Workflows whose caption sanitizes to empty are skipped, and the results are sorted by
        /// descending score with no set order among ties.
        /// </summary>
        private List<FuzzyMatch<Workflow>> DoFuzzySearch(List<Workflow> workflows)
        {
            var chatBotManager = new AlfaChatBotManager(MS.Context);
            var wfScoreList = new List<FuzzyMatch<Workflow>>();
            foreach (var workflow in workflows)
            {
                var s1 = Utilities.SanitizeForCosineSimilarity(workflow.Caption);
                if (string.IsNullOrEmpty(s1)) continue;

                var name2 = Utilities.SanitizeForCosineSimilarity(_wfCaption);
                var order = s1.Length > 1 ? 2 : 1;
                var score = CosineSimilarity.Calc(s1, name2, order);
                if (score <= chatBotManager.FuzzinessThreshold) continue;

                var fuzzyMatch = new FuzzyMatch<Workflow>(workflow, score);
                wfScoreList.Add(fuzzyMatch);
            }

            if (wfScoreList.Count > 1)
            {
                wfScoreList.Sort((x, y) => -1 * x.Score.CompareTo(y.Score));
            }

            return wfScoreList;
        }
    }
}
