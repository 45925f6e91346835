/*
 * Resolves the aspect to edit by an exact, case-insensitive caption match over the aspects of the
 * current view scheme. The search covers all classes when no class name is set and otherwise only
 * the given class or stereotype. The filtered candidates go to ProcessResults, and fuzzy search is
 * not supported.
 */
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.EntityFinders;
using Briritor.Extensions.Helpers;
using AlfaCore;
using QuanoLix;
using System;
using System.Linq;


namespace Briritor.Extensions.Core.ChatBot.Parameters
{
    public class EditAspectParameter : AspectParameter
    {
        public EditAspectParameter() : base() { }
        public EditAspectParameter(AspectParameter param) : base(param) { }
        public EditAspectParameter(AlfaModelSource ms, ClassOrStereotype classOrStereotype) : base(ms, classOrStereotype) { }

        public override void Find(string caption)
        {
            // A resolved parameter is never searched again. An empty caption leaves State and
            // Options as they were.
            if (State == AspectParamState.Found) return;
            if (String.IsNullOrEmpty(caption)) return;

            AlfaViewScheme scheme = MS.Solution.CurrentViewScheme;

            var finder = new ObjViewAspectFinder(MS);
            if (string.IsNullOrEmpty(ClassOrStereotype.ClassName))
            {
                // Without a class, every aspect in the scheme is a candidate. Keeping the first
                // per class, stereotype and view type counts same-caption aspects of one class and
                // view type only once.
                var ligthMatches = finder.Find(scheme).Where(x => x.ViewCaption.ToLower().Equals(caption.ToLower())).ToList();
                
                // filter out duplicate aspects (one detail aspect + one master aspect that contain the same details aspect)
                Options = ligthMatches
                    .GroupBy(x => new { x.ClassName, x.StereotypeName, x.ViewType })
                    .Select(g => g.First())
                    .ToList();

            }
            else
            {
                // Scoped searches are not deduplicated, so ProcessDuplicates may later suffix
                // identical captions.
                Options = finder.Find(scheme, ClassOrStereotype).Where(x => x.ViewCaption.ToLower().Equals(caption.ToLower())).ToList();
            }

            ProcessResults();
        }

        /// <summary>
        /// An aspect to edit is found by its exact caption only.
        /// </summary>
        public override void FindFuzzy(string caption)
        {
            throw new NotSupportedException();
        }
    }
}
