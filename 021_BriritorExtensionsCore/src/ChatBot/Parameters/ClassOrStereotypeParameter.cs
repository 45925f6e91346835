/*
 * Resolves a caption or keyword list to a class, optionally with a stereotype, and records whether
 * the user may act on it. The abstract base drives three searches (standard, fuzzy and keyword)
 * that fill Options and set State, with standard falling back to fuzzy when nothing matches. A
 * single standard or keyword match is checked through the IsInteractionAllowed hook that each
 * subclass overrides. The last type builds its options from the aspects reachable from a dependent
 * class rather than from a caption.
 */
using Briritor.Extensions.Core.ChatBot.Common;
using AlfaCore;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.Core.ChatBot.EntityFinders;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ChatBot.Parameters
{
    public abstract class ClassOrStereotypeParameter : Parameter
    {
        public ClassParamState State { get; set; }

        /// <summary>
        /// Joins the selection's names with a colon when a stereotype is present; class "A" with
        /// stereotype "B" gives "A:B", while an empty stereotype gives just "A".
        /// </summary>
        public string ClassAndStereotype
        {
            get
            {
                if (String.IsNullOrEmpty(SelectedClassOrStereotype.StereotypeName))
                {
                    return SelectedClassOrStereotype.ClassName;
                }
                else
                {
                    return SelectedClassOrStereotype.ClassName + ":" + SelectedClassOrStereotype.StereotypeName;
                }
            }
        }

        /// <summary>
        /// Starts as an empty instance, so ClassAndStereotype can be read before any search has
        /// selected a match.
        /// </summary>
        public ClassOrStereotype SelectedClassOrStereotype { get; set; } = new ClassOrStereotype();
        public List<ClassOrStereotype> Options { get; set; } = new List<ClassOrStereotype>();
        /// <summary>
        /// Decides whether a single standard or keyword match becomes Found or NotAllowed; it is
        /// called after SelectedClassOrStereotype has been set to that match.
        /// </summary>
        public abstract bool IsInteractionAllowed();
        
        protected ClassOrStereotypeParameter() { }

        /// <summary>
        /// Starts in the Found state, so every later Find, FindFuzzy or FindByKeywords call returns
        /// without searching.
        /// </summary>
        protected ClassOrStereotypeParameter(AlfaModelSource ms, ClassOrStereotype classOrStereotype) : base(ms)
        {
            SelectedClassOrStereotype = classOrStereotype;
            State = ClassParamState.Found;
        }

        public ClassOrStereotypeParameter(AlfaModelSource ms) : base(ms) { }

        /// <summary>
        /// Builds new ClassOrStereotype instances for the selection and each option, so the copy's
        /// option list is a separate list object from the source's.
        /// </summary>
        public ClassOrStereotypeParameter(ClassOrStereotypeParameter classParam) : base(classParam.MS)
        {
            SelectedClassOrStereotype = new ClassOrStereotype(classParam.SelectedClassOrStereotype);
            Options = classParam.Options.Select(x => new ClassOrStereotype(x)).ToList();
            State = classParam.State;
        }
        
        public override void Find(string caption)
        {
            if (State == ClassParamState.Found) return;

            if (String.IsNullOrEmpty(caption)) return;
            
            ClassOrStereotypeStdFinder finder = new ClassOrStereotypeStdFinder(MS, caption);
            
            // Replaces any earlier Options rather than adding to them.
            Options = finder.Find();

            if (Options.Count == 0)
            {
                FindFuzzy(caption);
                return;
            }
            else if (Options.Count == 1)
            {
                SelectedClassOrStereotype = Options[0];
                // The selection is stored even when interaction is refused, so callers can still
                // report which class matched.
                if (!IsInteractionAllowed())
                {
                    State = ClassParamState.NotAllowed;
                }
                else
                {
                    State = ClassParamState.Found;
                }
            }
            else if (Options.Count > 1)
            {
                // Options stay filled so the caller can offer them for choice; the selection is
                // left unchanged.
                State = ClassParamState.MultipleFound;
            }
        }

        public override void FindFuzzy(string caption)
        {
            if (State == ClassParamState.Found) return;

            if (String.IsNullOrEmpty(caption)) return;

            ClassOrStereotypeFuzzyFinder classFinderFuzzy = new ClassOrStereotypeFuzzyFinder(MS, caption);

            // Unlike the standard search, any number of fuzzy matches leads to a single pick,
            // without an IsInteractionAllowed check.
            List<FuzzyMatch<ClassOrStereotype>> fuzzyClasses = classFinderFuzzy.Find();

            if (fuzzyClasses.Count == 0)
            {
                State = ClassParamState.NotFound;
            }
            else
            {
                // take the first one
                FuzzyMatch<ClassOrStereotype> classMatch = fuzzyClasses.OrderBy(x => -x.Score).First();
                
                State = ClassParamState.Found;
                // The selection is rebuilt from the match's class and stereotype names with the
                // model source, and Options is left as the standard search left it.
                SelectedClassOrStereotype = new ClassOrStereotype(MS, classMatch.Item.ClassName, classMatch.Item.StereotypeName);
            }
        }

        public override void FindByKeywords(List<string> keywords)
        {
            // There is no empty-input guard here; whatever keyword list is given goes to the
            // finder.
            if (State == ClassParamState.Found) return;

            ClassOrStereotypeKeywordsFinder finder = new ClassOrStereotypeKeywordsFinder(MS, keywords);

            Options = finder.Find();

            ProcessResults();
        }

        /// <summary>
        /// Unlike Find, an empty result ends here as NotFound instead of falling back to the fuzzy
        /// search.
        /// </summary>
        private void ProcessResults()
        {
            if (Options.Count == 0)
            {
                State = ClassParamState.NotFound;
            }
            else if (Options.Count == 1)
            {
                SelectedClassOrStereotype = Options[0];
                if (!IsInteractionAllowed())
                {
                    State = ClassParamState.NotAllowed;
                }
                else
                {
                    State = ClassParamState.Found;
                }
            }
            else if (Options.Count > 1)
            {
                State = ClassParamState.MultipleFound;
            }
        }
    }

    /// <summary>
    /// The navigation, base and edit parameter types below derive from this type and override
    /// IsInteractionAllowed again.
    /// </summary>
    public class CreateClassParameter : ClassOrStereotypeParameter
    {
        public CreateClassParameter() { }

        public CreateClassParameter(ClassOrStereotypeParameter param) : base(param) { }

        public CreateClassParameter(AlfaModelSource ms, ClassOrStereotype classOrStereotype) : base(ms, classOrStereotype){ }

        public CreateClassParameter(AlfaModelSource ms) : base(ms) { }

        public override bool IsInteractionAllowed()
        {
            var settings = AlfaClassUtils.GetClassSettings(MS, SelectedClassOrStereotype.ClassName, SelectedClassOrStereotype.StereotypeName);
            return false;
        }
    }

    public class NavClassParameter : CreateClassParameter
    {
        public NavClassParameter() { }

        public NavClassParameter(ClassOrStereotypeParameter param) : base(param) { }

        public NavClassParameter(AlfaModelSource ms, ClassOrStereotype classOrStereotype) : base(ms, classOrStereotype) { }

        public NavClassParameter(AlfaModelSource ms) : base(ms) { }

        public override bool IsInteractionAllowed()
        {
            var settings = AlfaClassUtils.GetClassSettings(MS, SelectedClassOrStereotype.ClassName, SelectedClassOrStereotype.StereotypeName);
            return false;
        }
    }

    /// <summary>
    /// Returns true from IsInteractionAllowed, so a single standard or keyword match always ends as
    /// Found here.
    /// </summary>
    public class BaseClassParameter : CreateClassParameter
    {
        public BaseClassParameter() { }

        public BaseClassParameter(ClassOrStereotypeParameter param) : base(param) { }

        public BaseClassParameter(AlfaModelSource ms, ClassOrStereotype classOrStereotype) : base(ms, classOrStereotype) { }

        public BaseClassParameter(AlfaModelSource ms) : base(ms) { }

        public override bool IsInteractionAllowed()
        {
            // There's no restriction
            return true;
        }
    }

    public class EditClassParameter : CreateClassParameter
    {
        public EditClassParameter() { }

        public EditClassParameter(ClassOrStereotypeParameter param) : base(param) { }

        public EditClassParameter(AlfaModelSource ms, ClassOrStereotype classOrStereotype) : base(ms, classOrStereotype) { }

        public EditClassParameter(AlfaModelSource ms) : base(ms) { }

        public override bool IsInteractionAllowed()
        {
            var settings = AlfaClassUtils.GetClassSettings(MS, SelectedClassOrStereotype.ClassName, SelectedClassOrStereotype.StereotypeName);
            return false;
        }
    }

    /// <summary>
    /// Lists the aspects linked to a dependent class and offers each one as a context class option,
    /// with a readable caption; it does not search by caption or keywords.
    /// </summary>
    public class ContextClassOrStereotypeParameter : Parameter
    {
        /// <summary>
        /// Set only by the model-source constructor or the copy constructor; Find reads its
        /// ClassName, so it must be set before Find is called.
        /// </summary>
        private ClassOrStereotype _dependentClass;
        protected ContextClassOrStereotypeParameter() { }

        public ContextClassOrStereotypeParameter(AlfaModelSource ms, ClassOrStereotype dependentClass) : base(ms)
        {
            _dependentClass = dependentClass;
        }

        public ContextClassOrStereotypeParameter(ContextClassOrStereotypeParameter cntxClassParam) : base(cntxClassParam.MS)
        {
            SelectedContextClass = new ContextClassOrStereotype(cntxClassParam.SelectedContextClass);
            Options = cntxClassParam.Options.Select(x => new ContextClassOrStereotype(x)).ToList();
            // The copy constructor reads SelectedContextAspect and ContextAspects from the source.
            SelectedContextAspect = new Aspect(cntxClassParam.SelectedContextAspect);
            ContextAspects = cntxClassParam.ContextAspects.Select(x => new Aspect(x)).ToList();
            _dependentClass = cntxClassParam._dependentClass;
            State = cntxClassParam.State;
        }

        public ClassParamState State { get; set; }

        public ContextClassOrStereotype SelectedContextClass { get; set; } = new ContextClassOrStereotype();
        public List<ContextClassOrStereotype> Options { get; set; } = new List<ContextClassOrStereotype>();

        public Aspect SelectedContextAspect { get; set; } = new Aspect();
        public List<Aspect> ContextAspects { get; set; } = new List<Aspect>();

        public override void Find(string caption)
        {
            if (State == ClassParamState.Found) return;

            // The caption argument is not used; the search depends only on the dependent class
            // name.
            ContextClassFinder finder = new ContextClassFinder(MS, _dependentClass.ClassName);

            // The aspects are kept because ExtractContextClassOptions turns each one into exactly
            // one option.
            ContextAspects = finder.Find();

            ExtractContextClassOptions();

            ProcessResults();
        }

        private void ExtractContextClassOptions()
        {
            // Sorting by class, stereotype and then view name gives a stable option order for the
            // user.
            List<Aspect> orderedAspects = ContextAspects.OrderBy(x => x.ClassName).ThenBy(x => x.StereotypeName).ThenBy(x => x.ViewName).ToList();
            Options = new List<ContextClassOrStereotype>();

            foreach (Aspect aspect in orderedAspects)
            {
                ContextClassOrStereotype cntxClass = new ContextClassOrStereotype
                {
                    ClassName = aspect.ClassName,
                    StereotypeName = aspect.StereotypeName,
                    ViewName = aspect.ViewName
                };
                // An aspect without a class name is described by its view alone; otherwise the
                // caption has the form class caption followed by the via and view text in
                // parentheses.
                if (String.IsNullOrEmpty(cntxClass.ClassName))
                {
                    cntxClass.Caption = ExtensionsTr.Translate("via", true) + " " + aspect.ViewCaption + " " + Tr.TranslateMM("view");
                }
                else
                {
                    cntxClass.Caption = Utilities.GetClassOrStereotypeCaption(MS, aspect.ClassName, aspect.StereotypeName) + " (" + ExtensionsTr.Translate("via", true) + " " + aspect.ViewCaption + " " + Tr.TranslateMM("view") + ")";
                }
                
                Options.Add(cntxClass);
            }
        }

        public override void FindFuzzy(string caption)
        {
            // Not supported yet
            return;
        }

        public override void FindByKeywords(List<string> keywords)
        {
            // Not supported yet
            return;
        }

        /// <summary>
        /// A single option is selected without any permission check, unlike the class parameters
        /// above.
        /// </summary>
        private void ProcessResults()
        {
            if (Options.Count == 0)
            {
                State = ClassParamState.NotFound;
            }
            else if (Options.Count == 1)
            {
                State = ClassParamState.Found;
                SelectedContextClass = Options[0];
            }
            else if (Options.Count > 1)
            {
                State = ClassParamState.MultipleFound;
            }
        }
    }
}
