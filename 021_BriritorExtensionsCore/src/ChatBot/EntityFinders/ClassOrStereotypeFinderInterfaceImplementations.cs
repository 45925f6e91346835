/*
 * Resolves chat bot input to model classes and stereotypes, and to the aspects where objects of a
 * given class can be created. The caption finders walk every subclass of "Artifact" and compare
 * the translated captions of its stereotypes and of the class itself with the input. They match
 * either exactly (case-insensitive) or by cosine similarity above the chat bot manager's
 * threshold, and they prefer stereotype matches. ContextClassFinder runs a fixed pipeline: it
 * collects presentations whose buttons create the given class, records the views that host them,
 * and then keeps the view scheme's aspects and the explorer aspects that use those views.
 * DependentClassContext objects are filled in step by step and shared across these stages.
 */
using System.Collections.Generic;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using AlfaCore;
using QuanoLix;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core.ChatBot.Configuration;
using System.Linq;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    /// <summary>
    /// Fallback finder whose Find always returns a new empty list.
    /// </summary>
    public class DefaultClassOrStereotypeFinder : EntityFinder<ClassOrStereotype>
    {
        public DefaultClassOrStereotypeFinder(AlfaModelSource ms) : base(ms) { }

        public override List<ClassOrStereotype> Find()
        {
            return new List<ClassOrStereotype>();
        }
    }

    public class ClassOrStereotypeStdFinder : EntityFinder<ClassOrStereotype>
    {
        private string _caption;

        public ClassOrStereotypeStdFinder(AlfaModelSource ms, string caption) : base(ms)
        {
            _caption = caption;
        }

        public override List<ClassOrStereotype> Find()
        {
            // A null or empty caption yields no matches and skips the model lookup.
            if (string.IsNullOrEmpty(_caption))
            {
                return new List<ClassOrStereotype>();
            }
            // Every class name derived from "Artifact" is examined, and each class contributes at
            // most one result from CheckClassStereotypes.
            var allArtifcatSubClassNames = MS.GetAllSubClassesNames("Artifact");
            var classOrStereotypes = new List<ClassOrStereotype>();
            foreach (string className in allArtifcatSubClassNames)
            {
                AlfaClass alfaClass = MS.FindClassByName(className);
                ClassOrStereotype classOrStereotypeObj = CheckClassStereotypes(alfaClass, _caption);
                // CheckClassStereotypes returns an object without a ClassName when nothing
                // matched, so an empty ClassName is the no-match signal.
                if(!string.IsNullOrEmpty(classOrStereotypeObj.ClassName))
                {
                    classOrStereotypes.Add(classOrStereotypeObj);
                }
            }
            return classOrStereotypes;
        }

        /// <summary>
        /// Compares the translated, lowercased caption of each stereotype, and then of the class,
        /// with the input for exact equality. The loop does not stop at the first hit, so if
        /// several stereotypes match, the last one in Stereotypes order wins. The class caption is
        /// checked only when no stereotype matched, and a class match carries an empty stereotype
        /// name.
        /// </summary>
        private ClassOrStereotype CheckClassStereotypes(AlfaClass alfaClass, string classOrStereotypeCaption)
        {
            ClassOrStereotype classOrStereotypeObj = new ClassOrStereotype();
            foreach (AlfaStereotype stereotype in alfaClass.Stereotypes)
            {
                if (Tr.TranslateMM(stereotype.Caption).ToLower().Equals(classOrStereotypeCaption.ToLower()))
                {
                    classOrStereotypeObj = new ClassOrStereotype(MS, alfaClass.Name, stereotype.Name);
                }
            }
            // Check on the actual class if there is no match on the stereotype of that class
            if(string.IsNullOrEmpty(classOrStereotypeObj.ClassName) && Tr.TranslateMM(alfaClass.Caption).ToLower().Equals(classOrStereotypeCaption.ToLower()))
            {
                classOrStereotypeObj = new ClassOrStereotype(MS, alfaClass.Name, "");
            }
            return classOrStereotypeObj;
        }
    }

    public class ClassOrStereotypeFuzzyFinder : EntityFinder<FuzzyMatch<ClassOrStereotype>>
    {
        private string _caption;

        public ClassOrStereotypeFuzzyFinder(AlfaModelSource ms, string caption) : base(ms)
        {
            _caption = caption;
        }

        public override List<FuzzyMatch<ClassOrStereotype>> Find()
        {
            AlfaChatBotManager manager = new AlfaChatBotManager(MS.Context);
            var classOrStereotypeObjs = new List<FuzzyMatch<ClassOrStereotype>>();
            // Only the input is sanitized here, without lowercasing; an input that sanitizes to
            // null or empty returns no matches.
            var sanitizedClassOrStereotypeCaption = Utilities.SanitizeForCosineSimilarity(_caption);
            if(string.IsNullOrEmpty(sanitizedClassOrStereotypeCaption))
            {
                return new List<FuzzyMatch<ClassOrStereotype>>();
            }
            var allArtifcatSubClassNames = MS.GetAllSubClassesNames("Artifact");
            foreach (string className in allArtifcatSubClassNames)
            {
                AlfaClass alfaClass = MS.FindClassByName(className);
                // highScore holds the latest score, not a maximum: it is overwritten for each
                // stereotype and again for the class caption.
                double highScore = 0;
                bool matchFound = false;
                // Check Stereotypes
                // Note: NOT a typo to check stereotypes first as those ones are more specific
                foreach (AlfaStereotype stereotype in alfaClass.Stereotypes)
                {
                    var stereoTypeCaption = Utilities.SanitizeForCosineSimilarity(
                        Tr.TranslateMM(stereotype.Caption));
                    highScore = CosineSimilarity.Calc(
                        sanitizedClassOrStereotypeCaption, stereoTypeCaption, 3);
                    // Every stereotype scoring above the threshold is added, so one class can
                    // contribute several stereotype matches plus a class match.
                    if (highScore > manager.FuzzinessThreshold)
                    {
                        var classOrStereotypeObj = new FuzzyMatch<ClassOrStereotype>(
                            new ClassOrStereotype(MS, alfaClass.Name, stereotype.Name), highScore);
                        classOrStereotypeObjs.Add(classOrStereotypeObj);
                        // Only an exact score of 1 on a stereotype suppresses the class-caption
                        // check. A stereotype scoring 0.9, for example, is added, and the class
                        // caption is still scored and may be added as well.
                        if(highScore == 1)
                        {
                            matchFound = true;
                        }
                    }
                }
                // Check the actual class if there is no match on the stereotype of that class
                if(!matchFound)
                {
                    var classCaption = Utilities.SanitizeForCosineSimilarity(Tr.TranslateMM(alfaClass.Caption));
                    highScore = CosineSimilarity.Calc(
                        sanitizedClassOrStereotypeCaption, classCaption, 3);
                    if (highScore > manager.FuzzinessThreshold)
                    {
                        var classOrStereotypeObj = new FuzzyMatch<ClassOrStereotype>(
                            new ClassOrStereotype(MS, alfaClass.Name, ""), highScore);
                        classOrStereotypeObjs.Add(classOrStereotypeObj);
                    }
                }
            }
            if (classOrStereotypeObjs.Count > 1)
            {
                // Sorted by descending score so the closest captions come first; List.Sort is not
                // stable, so ties may be reordered.
                classOrStereotypeObjs.Sort((x, y) => -1 * x.Score.CompareTo(y.Score));
            }
            return classOrStereotypeObjs;
        }
    }

    public class ClassOrStereotypeKeywordsFinder : EntityFinder<ClassOrStereotype>
    {
        private List<string> _keywords;

        public ClassOrStereotypeKeywordsFinder(AlfaModelSource ms, List<string> keywords) : base(ms)
        {
            _keywords = keywords;
        }

        public override List<ClassOrStereotype> Find()
        {
            // Returns a new empty list whatever keywords were given.
            return new List<ClassOrStereotype>();
        }
    }

    /// <summary>
    /// Working record for one presentation in ContextClassFinder: the presentation name, the names
    /// of its buttons that create the dependent class, and the views that host it. The lists start
    /// empty, so each stage can add to them directly.
    /// </summary>
    public class DependentClassContext
    {
        public string PresName { get; set; }
        public List<string> CreateButtons { get; set; } = new List<string>();
        public List<string> Views { get; set; } = new List<string>();
    }

    public class ContextClassFinder : EntityFinder<Aspect>
    {
        private string _dependentClassName;

        public ContextClassFinder(AlfaModelSource ms, string dependentClassName) : base(ms)
        {
            _dependentClassName = dependentClassName;
        }

        /// <summary>
        /// These steps must run in this order. FindPresentationViews fills the Views lists that
        /// both aspect searches filter on, and it sees only the presentations found in the first
        /// step. View-scheme aspects come first in the result, followed by the explorer aspects.
        /// </summary>
        public override List<Aspect> Find()
        {
            List<DependentClassContext> depClassContext = FindPresentationsForDependentClassCreation(_dependentClassName);
            FindPresentationViews(depClassContext);
            List<Aspect> aspects = FindAspectsForViews(depClassContext);
            List<Aspect> explorerAspects = FindExplorerAspects(depClassContext);
            aspects.AddRange(explorerAspects);
            return aspects;
        }

        /// <summary>
        /// Builds one context for each presentation that has at least one qualifying create button.
        /// It checks top-level buttons and their direct menu items, one level deep, and drops
        /// presentations with no such button.
        /// </summary>
        private List<DependentClassContext> FindPresentationsForDependentClassCreation(string dependentClassName)
        {
            var depClassContexts = new List<DependentClassContext>();
            foreach (AlfaPresentationDef presentation in MS.ViewManager.AllPresentations.Values)
            {
                var depClassContext = new DependentClassContext();
                depClassContext.PresName = presentation.Name;
                var hasCreateButton = false;
                foreach (AlfaButton button in presentation.Buttons)
                {
                    if (IsCreateButton(button, dependentClassName))
                    {
                        depClassContext.CreateButtons.Add(button.Name);
                        hasCreateButton = true;
                    }
                    foreach (AlfaButton subMenuButton in button.MenuItems)
                    {
                        if (IsCreateButton(subMenuButton, dependentClassName))
                        {
                            depClassContext.CreateButtons.Add(subMenuButton.Name);
                            hasCreateButton = true;
                        }
                    }
                }
                if (hasCreateButton)
                {
                    depClassContexts.Add(depClassContext);
                }
            }
            return depClassContexts;
        }

        /// <summary>
        /// A button qualifies only when its ClassName equals the class name exactly
        /// (case-sensitive), its operation is BU1toNCommand and its chat bot support is Included;
        /// any other combination returns false.
        /// </summary>
        private bool IsCreateButton(AlfaButton button, string className)
        {
            if (button.ClassName.Equals(className))
            {
                if (button.Operation == ButtonOperation.BU1toNCommand ||
                    button.Operation == ButtonOperation.BU1toNCommand)
                {
                    if(button.SupportForAlfaBot == AlfaBotButtonSupport.Included)
                    {
                        return true;
                    } else
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds to each context's Views every view that has a control of type "Presentation" whose
        /// Source is the context's presentation name. A view is added once for each such control.
        /// </summary>
        private void FindPresentationViews(List<DependentClassContext> depClassContexts)
        {
            foreach (DependentClassContext depClassCntxt in depClassContexts)
            {
                foreach (AlfaViewDef viewDef in MS.ViewManager.Views)
                {
                    foreach (AlfaControlDef control in viewDef.GetAllControls())
                    {
                        if (control.Type == "Presentation" && control.Source.Equals(depClassCntxt.PresName))
                        {
                            depClassCntxt.Views.Add(viewDef.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads all aspects of the current view scheme once, then keeps those whose view is one of
        /// a context's views and whose create buttons are not excluded. Each kept aspect object is
        /// given the context's presentation name and create button list.
        /// </summary>
        private List<Aspect> FindAspectsForViews(List<DependentClassContext> depClassContexts)
        {
            ObjViewAspectFinder finder = new ObjViewAspectFinder(MS);
            List<Aspect> aspects = finder.Find(MS.Solution.CurrentViewScheme);
            List<Aspect> filteredAspects = new List<Aspect>();
            foreach (DependentClassContext depClassContx in depClassContexts)
            {
                foreach (string viewName in depClassContx.Views)
                {
                    foreach (Aspect aspect in aspects)
                    {
                        if (aspect.ViewName.Equals(viewName) && !IsCreateExcluded(depClassContx.PresName, aspect, depClassContx.CreateButtons))
                        {
                            aspect.PresObjectName = depClassContx.PresName;
                            aspect.CreateButtons = depClassContx.CreateButtons;
                            filteredAspects.Add(aspect);
                        }
                    }
                }
            }
            return filteredAspects;
        }

        /// <summary>
        /// Create counts as excluded if any create button appears in the excluded controls of
        /// either of two customizations: the one named after the presentation alone, or the one
        /// named for presentation, class and stereotype. A missing (null) customization counts as
        /// no exclusion.
        /// </summary>
        private bool IsCreateExcluded(string presName, Aspect aspect, List<string> createButtons)
        {
            AlfaPresObjectCstm presCntrCtsm = MS.Solution.CurrentViewScheme.GetPresentationObjectCustomization(presName, true);
            var presCtsmNamClassStereotype = GetPresCtsmNameForClassAndStereotype(presName, aspect);
            AlfaPresObjectCstm presCntrCtsmFromAspect = MS.Solution.CurrentViewScheme.GetPresentationObjectCustomization(presCtsmNamClassStereotype, true);
            if (presCntrCtsm != null && IsCreateExcluded(createButtons, presCntrCtsm.ExcludedControls))
            {
                return true;
            }
            if (presCntrCtsmFromAspect != null && IsCreateExcluded(createButtons, presCntrCtsmFromAspect.ExcludedControls))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the customization key: presentation "P", class "C" and stereotype "S" give
        /// "P:C:S", and an empty stereotype gives just "P:C".
        /// </summary>
        private string GetPresCtsmNameForClassAndStereotype(string presName, Aspect aspect)
        {
            var presCtstmName = presName + ":" + aspect.ClassName;
            if (!string.IsNullOrEmpty(aspect.StereotypeName))
            {
                presCtstmName += ":" + aspect.StereotypeName;
            }
            return presCtstmName;
        }

        /// <summary>
        /// Returns true as soon as one create button name is found in the excluded list; an empty
        /// createButtons list gives false.
        /// </summary>
        private bool IsCreateExcluded(List<string> createButtons, List<string> excludedControls)
        {
            foreach (string createBtn in createButtons)
            {
                if (excludedControls.Contains(createBtn))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Explorer aspects are kept when their view is among a context's views. Unlike view-scheme
        /// aspects, they get no exclusion check and are not given a presentation name or create
        /// buttons.
        /// </summary>
        private List<Aspect> FindExplorerAspects(List<DependentClassContext> depClassContexts)
        {
            var explorerAspects = new ExplorerAspectFinder(MS).Find();
            var filteredExplorerAspects = new List<Aspect>();
            foreach (DependentClassContext cntx in depClassContexts)
            {
                var aspectsWithExplorerView = explorerAspects.Where(x => cntx.Views.Contains(x.ViewName));
                filteredExplorerAspects.AddRange(aspectsWithExplorerView);
            }
            return filteredExplorerAspects;
        }
    }
}
