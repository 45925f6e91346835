/*
 * Resolves a chatbot parameter that names a view aspect. Subclasses fill Options with candidate
 * aspects and then call ProcessResults or ProcessFuzzyMatches, which set State and SelectedAspect
 * from how many candidates remain. FindFuzzyMatches scores each candidate's caption against the
 * user's caption by cosine similarity, keeps those above the configured threshold and orders them
 * best first, ready for ProcessFuzzyMatches. Keyword search is not supported.
 */
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Core.ChatBot.Parameters
{
    public abstract class AspectParameter : Parameter
    {
        public AspectParamState State { get; set; }
        public ClassOrStereotype ClassOrStereotype { get; set; } = new ClassOrStereotype();
        public Aspect SelectedAspect { get; set; } = new Aspect();
        public List<Aspect> Options { get; set; } = new List<Aspect>();

        protected AspectParameter() { }

        protected AspectParameter(AlfaCore.AlfaModelSource ms, ClassOrStereotype classOrStereotype) : base(ms)
        {
            ClassOrStereotype = classOrStereotype;
        }

        /// <summary>
        /// Builds new ClassOrStereotype and Aspect instances from the source, so the copy has its
        /// own Options list and items. Caption suffixes later added by ProcessDuplicates on one
        /// parameter are therefore applied to that parameter's own objects.
        /// </summary>
        protected AspectParameter(AspectParameter param) : base(param.MS)
        {
            ClassOrStereotype = new ClassOrStereotype(param.ClassOrStereotype);
            SelectedAspect = new Aspect(param.SelectedAspect);
            Options = param.Options.Select(x => new Aspect(x)).ToList();
            State = param.State;
        }

        /// <summary>
        /// An aspect is found by its caption only, exactly or by similarity.
        /// </summary>
        public override void FindByKeywords(List<string> keywords)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Call this after Options is filled. Zero candidates gives NotFound and one gives Found
        /// with that aspect selected.
        /// </summary>
        protected void ProcessResults()
        {
            if (Options.Count == 0)
            {
                State = AspectParamState.NotFound;
                return;
            }

            if (Options.Count == 1)
            {
                State = AspectParamState.Found;
                SelectedAspect = Options.First();
                return;
            }

            if (Options.Count > 1)
            {
                // With several candidates, SelectedAspect keeps its previous value and Options
                // stays as the list to choose from.
                State = AspectParamState.MultipleFound;

                ProcessDuplicates();
            }
        }

        protected void ProcessDuplicates()
        {
            // Groups options by class, stereotype and view caption and takes every member of any
            // group larger than one. For example, two "Orders" options on the same class with view
            // type captions "List" and "Form" become "Orders (List)" and "Orders (Form)", while a
            // third option with a unique caption is left alone. The sorting does not change which
            // items are picked.
            var duplicates = Options
                .OrderBy(x => x.ClassName)
                .ThenBy(x => x.StereotypeName)
                .ThenBy(x => x.ViewCaption)
                .GroupBy(x => new { x.ClassName, x.StereotypeName, x.ViewCaption })
                .Where(g => g.Count() > 1)
                .SelectMany(g => g);

            foreach (var d in duplicates)
            {
                // This changes the Aspect objects in Options in place, so any later caption
                // comparison sees the suffixed text.
                d.ViewCaption += $" ({d.ViewTypeCaption})";
            }
        }

        public List<FuzzyMatch<Aspect>> FindFuzzyMatches(List<Aspect> aspects, string caption)
        {
            // The manager is built from MS.Context on each call, and only its FuzzinessThreshold
            // is read here.
            var config = new AlfaChatBotManager(MS.Context);
            var matches = new List<FuzzyMatch<Aspect>>();
            string sanitizedCaption = Utilities.SanitizeForCosineSimilarity(caption);

            // A caption that sanitizes to empty yields no matches, which ProcessFuzzyMatches turns
            // into NotFound.
            if (string.IsNullOrEmpty(sanitizedCaption))
            {
                return new List<FuzzyMatch<Aspect>>();
            }

            foreach (var aspect in aspects)
            {
                int ngramSize = 1;
                double fuzzyScore = 0;
                // The candidate caption goes through AlfaCore.Tr.TranslateMM and then the same
                // sanitizing as the input, so both sides are compared in the same form.
                var sanitizedCandidate = Utilities.SanitizeForCosineSimilarity(AlfaCore.Tr.TranslateMM(aspect.ViewCaption));

                // Bigrams are used unless the sanitized input has a single character. For example,
                // "a" uses size 1 and "ab" uses size 2.
                ngramSize = sanitizedCaption.Length > 1 ? 2 : 1;
                fuzzyScore = CosineSimilarity.Calc(sanitizedCaption, sanitizedCandidate, ngramSize);

                // The comparison is strict, so a score exactly equal to the threshold is dropped.
                if (fuzzyScore > config.FuzzinessThreshold)
                {
                    FuzzyMatch<Aspect> match = new FuzzyMatch<Aspect>(aspect, fuzzyScore);
                    matches.Add(match);
                }
            }

            if (matches.Count > 1)
            {
                // Negating the comparison sorts by score from highest to lowest.
                matches.Sort((x, y) => -1 * x.Score.CompareTo(y.Score));
            }

            return matches;
        }

        protected void ProcessFuzzyMatches(List<FuzzyMatch<Aspect>> fuzzyMatches)
        {
            if (fuzzyMatches.Count == 0)
            {
                State = AspectParamState.NotFound;
                return;
            }

            // Only a score of exactly 1.0 counts as a perfect match.
            var exactFuzzyMatches = fuzzyMatches.Where(x => x.Score == 1.0).ToList();
            if (exactFuzzyMatches.Count == 0)
            {
                // Keep only the highest score
                var maxValue = fuzzyMatches.OrderBy(x => -x.Score).First();
                State = AspectParamState.Found;
                SelectedAspect = maxValue.Item;
                return;
            }

            if (exactFuzzyMatches.Count == 1)
            {
                State = AspectParamState.Found;
                SelectedAspect = exactFuzzyMatches[0].Item;
                return;
            }

            // Several perfect matches replace Options but, unlike ProcessResults, do not get
            // duplicate captions suffixed, and SelectedAspect is left unchanged.
            State = AspectParamState.MultipleFound;
            Options = exactFuzzyMatches.Select(x => x.Item).ToList();
        }
    }
}
