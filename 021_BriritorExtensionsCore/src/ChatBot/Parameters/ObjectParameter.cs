/*
 * Resolves a model object of one class or stereotype from chat input and records the outcome in
 * State. Find runs a cascade: an exact-name finder, then keywords extracted from the same caption,
 * then a fuzzy finder, with each stage used only when the one before returned nothing. Each stage
 * writes Options, State and TotalOptionsCount, and sets SelectedObject when a single result is
 * picked, so the last stage to run decides the result. Once State is Found, the public searches
 * return at once.
 */
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.EntityFinders;
using AlfaCore;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Core.ChatBot.Parameters
{
    public class ObjectParameter : Parameter
    {
        // The selected object
        public AlfaObject SelectedObject { get; set; } = new();

        // internal numbering list representing possible answers
        public List<AlfaObject>? Options { get; set; } = new();

        public ObjectParamState State { get; set; }

        /// <summary>
        /// Restricts every finder to objects of this class or stereotype.
        /// </summary>
        public ClassOrStereotype ClassOrStereotype { get; set; } = new();

        protected ObjectParameter()
        {

        }

        public ObjectParameter(AlfaModelSource ms,ClassOrStereotype classOrStereotype):base(ms)
        {
            this.ClassOrStereotype = classOrStereotype;
        }

        /// <summary>
        /// Builds new AlfaObject and ClassOrStereotype instances from the source's selection,
        /// options and class filter instead of sharing them.
        /// </summary>
        public ObjectParameter(ObjectParameter objParam) : base(objParam.MS)  // Copy constructor
        {
            this.SelectedObject = new AlfaObject(objParam.SelectedObject);
            this.Options = objParam.Options.Select(x => new AlfaObject(x)).ToList();
            this.State = objParam.State;
            this.ClassOrStereotype = new ClassOrStereotype(objParam.ClassOrStereotype);
        }
        
        
        public override void Find(string caption)
        {
            if (State == ObjectParamState.Found) return;
            // An empty caption returns without changing State.
            if (string.IsNullOrEmpty(caption)) return;
            
            var finder = new AlfaObjectStdFinder(MS,ClassOrStereotype,caption);

            Options = finder.Find();
            if(Options.Count == 0)
            {
                // No exact-name hits: retry with the caption's keywords, which may fall further to
                // fuzzy matching.
                FindUsingNameAsKeywords(caption);
                return;
            }
            ProcessResults();
        }

        private void FindUsingNameAsKeywords(string caption)
        {
            var keywords = Utilities.ExtractKeywords(caption);
            FindByKeywords(keywords);
            // If the keywords also fail, State is NotFoundForKeywords at this point and FindFuzzy
            // replaces it; ProcessResults is skipped because the fuzzy search sets State itself.
            if(Options.Count == 0)
            {
                FindFuzzy(caption);
                return;
            }
            ProcessResults();
        }

        public override void FindByKeywords(List<string> keywords)
        {
            if (State == ObjectParamState.Found) return;

            var finder = new AlfaObjectKeywordsFinder(MS,ClassOrStereotype,keywords);

            Options = finder.Find();
            if (Options.Count == 0)
            {
                State = ObjectParamState.NotFoundForKeywords;
            }
            else if (Options.Count == 1)
            {
                State = ObjectParamState.Found;
                SelectedObject = Options[0];
            }
            else if (Options.Count > 1)
            {
                State = ObjectParamState.MultipleFound;
            }
            // Keyword hits are not capped, so TotalOptionsCount equals Options.Count.
            TotalOptionsCount = Options.Count;
        }

        public override void FindFuzzy(string caption)
        {
            if (State == ObjectParamState.Found) return;
            if (string.IsNullOrEmpty(caption)) return;
            var finder = new AlfaObjectFuzzyFinder(MS, ClassOrStereotype, caption);
            var matches = finder.Find();

            if (matches.Count == 0)
            {
                State = ObjectParamState.NotFound;
                return;
            }
            if (matches.Count == 1)
            {
                State = ObjectParamState.Found;
                SelectedObject = matches[0].Item;
                return;
            }
            // Scores of 1.0 or more count as perfect; exactly one perfect match is selected even
            // when weaker matches exist, e.g. scores 1.0, 0.6 and 0.5 select the first.
            var perfectMatches = matches.Where(x => x.Score >= 1.0).ToList();
            
            if (perfectMatches.Count == 0)
            {
                State = ObjectParamState.MultipleFound;
                // Options is capped at FlowContext.MaxOptionsCount; TotalOptionsCount keeps the
                // uncapped count.
                this.Options = matches.Select(x => x.Item).Take(FlowContext.MaxOptionsCount).ToList();
                this.TotalOptionsCount = matches.Count;
                return;
            }
            if (perfectMatches.Count == 1)
            {
                State = ObjectParamState.Found;
                this.SelectedObject = perfectMatches[0].Item;
                return;
            }

            State = ObjectParamState.MultipleFound;
            this.Options = perfectMatches.Select(x => x.Item).Take(FlowContext.MaxOptionsCount).ToList();
            this.TotalOptionsCount = perfectMatches.Count;
        }

        /// <summary>
        /// Maps the size of Options onto State and records it as TotalOptionsCount.
        /// </summary>
        private void ProcessResults()
        {
            if (Options.Count == 0)
            {
                State = ObjectParamState.NotFound;
            }
            else if (Options.Count == 1)
            {
                State = ObjectParamState.Found;
                SelectedObject = Options[0];
            }
            else if (Options.Count > 1)
            {
                State = ObjectParamState.MultipleFound;
            }
            TotalOptionsCount = Options.Count;
        }
    }
}
