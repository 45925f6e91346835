/*
 * Resolves the aspect to navigate to within the current view scheme. Wizard-step views are always
 * excluded. Find matches captions exactly and ignoring case, then passes the result to
 * ProcessResults. FindFuzzy scores every remaining aspect with FindFuzzyMatches and resolves it
 * through ProcessFuzzyMatches. Both searches cover all classes when no class name is set and
 * otherwise only the given class or stereotype.
 */
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.EntityFinders;
using AlfaCore;
using QuanoLix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Core.ChatBot.Parameters
{
    public class NavAspectParameter : AspectParameter
    {
        public NavAspectParameter() : base() { }
        public NavAspectParameter(AspectParameter param) : base(param) { }
        public NavAspectParameter(AlfaModelSource ms, ClassOrStereotype classOrStereotype) : base(ms, classOrStereotype) { }

        public override void Find(string caption)
        {
            // A parameter that is already Found is kept, and an empty caption changes nothing.
            if (State == AspectParamState.Found) return;
            if (String.IsNullOrEmpty(caption)) return;

            AlfaViewScheme scheme = MS.Solution.CurrentViewScheme;

            var finder = new ObjViewAspectFinder(MS);
            if (string.IsNullOrEmpty(ClassOrStereotype.ClassName))
            {
                // The caption filter and the wizard-step exclusion run before deduplication, so a
                // wizard step can never be the aspect kept for a group.
                var ligthMatches = finder.Find(scheme)
                    .Where(x => x.ViewCaption.ToLower().Equals(caption.ToLower()))
                    .Where(x => x.ViewType != ObjectViewType.WizardStep)
                    .ToList();

                // filter out duplicate aspects (one detail aspect + one master aspect that contain the same details aspect)
                Options = ligthMatches
                    .GroupBy(x => new { x.ClassName, x.StereotypeName, x.ViewType })
                    .Select(g => g.First())
                    .ToList();

            }
            else
            {
                // The scoped branch applies the same filters but does not deduplicate.
                Options = finder.Find(scheme, ClassOrStereotype)
                    .Where(x => x.ViewCaption.ToLower().Equals(caption.ToLower()))
                    .Where(x => x.ViewType != ObjectViewType.WizardStep)
                    .ToList();
            }
            
            ProcessResults();
        }

        /// <summary>
        /// No caption filter is applied here. Every non-wizard aspect is a candidate, and the
        /// threshold in FindFuzzyMatches decides which survive.
        /// </summary>
        public override void FindFuzzy(string caption)
        {
            if (State == AspectParamState.Found) return;
            if (String.IsNullOrEmpty(caption)) return;

            AlfaViewScheme scheme = MS.Solution.CurrentViewScheme;

            var finder = new ObjViewAspectFinder(MS);
            List<Aspect> ligthMatches;
            List<FuzzyMatch<Aspect>> fuzzyMatches;
            if (string.IsNullOrEmpty(ClassOrStereotype.ClassName))
            {
                ligthMatches = finder.Find(scheme)
                    .Where(x => x.ViewType != ObjectViewType.WizardStep)
                    .ToList();

                // filter out duplicate aspects (one detail aspect + one master aspect that contain the same details aspect)
                ligthMatches = ligthMatches
                    .GroupBy(x => new { x.ClassName, x.StereotypeName, x.ViewType })
                    .Select(g => g.First())
                    .ToList();

                fuzzyMatches = FindFuzzyMatches(ligthMatches, caption);
                
                ProcessFuzzyMatches(fuzzyMatches);
                // The return keeps the class-scoped search below from running after an unscoped
                // resolution.
                return;
            }

            // Scoped candidates are not deduplicated, so copies of one aspect with the same
            // caption can produce MultipleFound.
            ligthMatches = finder.Find(scheme, ClassOrStereotype).Where(x => x.ViewType != ObjectViewType.WizardStep).ToList();
            List<FuzzyMatch<Aspect>> selectedFuzzyMatches = FindFuzzyMatches(ligthMatches, caption);

            ProcessFuzzyMatches(selectedFuzzyMatches);
            return;
        }
    }
}
