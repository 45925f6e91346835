/*
 * Collects chatbot aspects, meaning graphic views, reports, cockpits and wizard steps, from the
 * model's view configuration. The abstract AspectFinder turns one view entry into aspects. One
 * overload tags them with a class and stereotype, and the other leaves both empty.
 * ObjViewAspectFinder walks view schemes to their class customizations, resolves each class's
 * object view and wizard, and gathers entry, cockpit and step aspects per class.
 * ExplorerAspectFinder walks the explorers reachable through accessible business functions and
 * gathers aspects from node entries, filtered by the current view scheme. Both walks expand
 * workspace entries one level into their own entries.
 */
using System;
using System.Collections.Generic;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.Core.ChatBot.EntityFinders
{
    /// <summary>
    /// Shared base: derived finders feed view entries into the GetAspectsForViewEntry overloads and
    /// concatenate the lists they return.
    /// </summary>
    public abstract class AspectFinder : EntityFinder<Aspect>
    {
        public AspectFinder(AlfaModelSource ms) : base(ms)
        {
        }
        /// <summary>
        /// The Vgr branch can add up to three aspects for the same graphic view: one captioned by
        /// the scheme's customization of the view name, one by a customization keyed as
        /// "view:Class:Stereotype", and one by the view definition's own caption. Each of the
        /// three is added only when alfaViewDef is not null.
        /// </summary>
        protected List<Aspect> GetAspectsForViewEntry(AlfaViewScheme viewScheme, AlfaClassSettings cs, string stereotype, AlfaViewEntry viewEntry)
        {
            List<Aspect> returnValue = new List<Aspect>();
            // Only graphic views and reports produce aspects; any other entry type returns an
            // empty list.
            if (viewEntry.Type == AlfaViewEntry.Types.GraphicView)
            {
                AlfaViewDef alfaViewDef = MS.ViewManager.GetGraphicViewDef(viewEntry.Name);
                // A missing customization skips only the customized-caption aspect; the plain
                // definition-caption aspect below depends solely on alfaViewDef.
                var alfaViewCstm = viewScheme.GetViewCustomization(viewEntry.Name, AlfaViewDef.Types.GraphicView, true);
                if (alfaViewCstm != null && alfaViewDef != null)
                {
                    var aspect = Aspect.CreateGraphicViewAspect(alfaViewDef.Name, alfaViewCstm.Caption, alfaViewDef.Reference, cs.ClassName, stereotype);
                    returnValue.Add(aspect);
                }
                // For a view named V1 and a class whose ClassNameAndStereotype is C1:S1, the
                // lookup key is V1:C1:S1.
                var viewNameAndClass = viewEntry.Name + ":" + cs.ClassNameAndStereotype;
                var alfaViewCstmClassName = viewScheme.GetViewCustomization(viewNameAndClass, AlfaViewDef.Types.GraphicView, true);
                if (alfaViewCstmClassName != null && alfaViewDef != null)
                {
                    var aspect = Aspect.CreateGraphicViewAspect(alfaViewDef.Name, alfaViewCstmClassName.Caption, alfaViewDef.Reference, cs.ClassName, stereotype);
                    returnValue.Add(aspect);
                }
                if (alfaViewDef != null)
                {
                    var aspect = Aspect.CreateGraphicViewAspect(alfaViewDef.Name, alfaViewDef.Caption, alfaViewDef.Reference, cs.ClassName, stereotype);
                    returnValue.Add(aspect);
                }
            }
            else if (viewEntry.Type == AlfaViewEntry.Types.Report)
            {
                var name = viewEntry.Name;
                var report = MS.ReportManager.GetReport(name);
                // A report name the report manager cannot resolve yields no aspect rather than an
                // error.
                if (report == null)
                {
                    return returnValue;
                }
                var aspect = Aspect.CreateReportViewAspect(report.Name, report.Caption, report.Reference, cs.ClassName, stereotype);
                returnValue.Add(aspect);
            }
            return returnValue;
        }
        /// <summary>
        /// Class-free variant: it returns at most two graphic-view aspects (customized caption and
        /// definition caption) or one report aspect, all with an empty class name and stereotype.
        /// </summary>
        protected List<Aspect> GetAspectsForViewEntry(AlfaViewScheme viewScheme, AlfaViewEntry viewEntry)
        {
            List<Aspect> returnValue = new List<Aspect>();
            if (viewEntry.Type == AlfaViewEntry.Types.GraphicView)
            {
                AlfaViewDef alfaViewDef = MS.ViewManager.GetGraphicViewDef(viewEntry.Name);
                var alfaViewCstm = viewScheme.GetViewCustomization(viewEntry.Name, AlfaViewDef.Types.GraphicView, true);
                if (alfaViewCstm != null && alfaViewDef != null)
                {
                    var aspect = Aspect.CreateGraphicViewAspect(alfaViewDef.Name, alfaViewCstm.Caption, alfaViewDef.Reference, String.Empty, String.Empty);
                    returnValue.Add(aspect);
                }
                if (alfaViewDef != null)
                {
                    var aspect = Aspect.CreateGraphicViewAspect(alfaViewDef.Name, alfaViewDef.Caption, alfaViewDef.Reference, String.Empty, String.Empty);
                    returnValue.Add(aspect);
                }
            }
            else if (viewEntry.Type == AlfaViewEntry.Types.Report)
            {
                var name = viewEntry.Name;
                var report = MS.ReportManager.GetReport(name);
                if (report == null)
                {
                    return returnValue;
                }
                var aspect = Aspect.CreateReportViewAspect(report.Name, report.Caption, report.Reference, String.Empty, String.Empty);
                returnValue.Add(aspect);
            }
            return returnValue;
        }
    }
    /// <summary>
    /// Searches for ObjectViews, gets the aspects (wizard steps, graphic and report vies) associated
    /// with each object view and builds a possible answer with all the aspects for a given object view
    /// </summary>
    public class ObjViewAspectFinder : AspectFinder
    {
        public ObjViewAspectFinder(AlfaModelSource ms) : base(ms)
        {
        }
        /// <summary>
        /// Concatenates the aspects of every view scheme in ViewManager order, so the same view can
        /// appear once for each scheme and class that reaches it.
        /// </summary>
        public override List<Aspect> Find()
        {
            List<Aspect> aspects = new List<Aspect>();
            foreach (AlfaViewScheme viewScheme in MS.ViewManager.ViewSchemes)
            {
                var viewSchemeAspects = GetAspectsForViewScheme(viewScheme);
                aspects.AddRange(viewSchemeAspects);
            }
            return aspects;
        }
        /// <summary>
        /// Restricts the walk to a single scheme, with the same per-class logic as the
        /// parameterless Find.
        /// </summary>
        public List<Aspect> Find(AlfaViewScheme viewScheme)
        {
            return GetAspectsForViewScheme(viewScheme);
        }

        /// <summary>
        /// Bypasses the scheme's class list and resolves the settings from the solution by class
        /// and stereotype name, not through the scheme customization.
        /// </summary>
        public List<Aspect> Find(AlfaViewScheme viewScheme, ClassOrStereotype classOrStereotype)
        {
            var classSettings = MS.Solution.GetClassSettings(classOrStereotype.ClassName, classOrStereotype.StereotypeName);
            return GetAspectsForClassSettings(viewScheme, classSettings, classOrStereotype.StereotypeName);
        }

        private List<Aspect> GetAspectsForViewScheme(AlfaViewScheme viewScheme)
        {
            List<Aspect> returnValue = new List<Aspect>();
            var classes = viewScheme.Classes.GetAsArray();
            foreach (AlfaClassCstm cl in classes)
            {
                // Customization names may have the form Class:Stereotype. For C1:S1, class C1 is
                // looked up and S1 becomes the stereotype. A name that does not split into exactly
                // two parts keeps an empty stereotype.
                var nameAndStereotype = new AlfaStrArray(cl.Name, ':');
                AlfaClass alfaClass = null;
                string stereotype = string.Empty;
                if (nameAndStereotype.Count == 2)
                {
                    alfaClass = MS.FindClassByName(nameAndStereotype[0]);
                    stereotype = nameAndStereotype[1];
                    // Entries that name a stereotype the found class does not define are skipped;
                    // if the class itself is not found, the entry is still processed with the
                    // given stereotype.
                    if (alfaClass != null && alfaClass.Stereotypes.Find(stereotype) == null)
                    {
                        continue;
                    }
                }
                // Settings are resolved through the scheme-specific customization, unlike the
                // solution-wide lookup in Find(viewScheme, classOrStereotype).
                var classSettings = Utilities.GetClassSettingsForCstm(MS, viewScheme, cl);
                var viewSchemeAspects = GetAspectsForClassSettings(viewScheme, classSettings, stereotype);
                returnValue.AddRange(viewSchemeAspects);
            }
            return returnValue;
        }

        /// <summary>
        /// Object-view aspects come first in the result, followed by wizard-step aspects.
        /// </summary>
        public List<Aspect> GetAspectsForClassSettings(AlfaViewScheme viewScheme, AlfaClassSettings cs, string stereotype)
        {
            List<Aspect> returnValue = new List<Aspect>();
            var objectViewAspectsCs = GetObjectViewAspectsForClassSettings(viewScheme, cs, stereotype);
            returnValue.AddRange(objectViewAspectsCs);
            var wizAspectsCs = GetWizardAspectsForClassSettings(cs, stereotype);
            returnValue.AddRange(wizAspectsCs);
            return returnValue;
        }

        private List<Aspect> GetObjectViewAspectsForClassSettings(AlfaViewScheme viewScheme, AlfaClassSettings cs, string stereotype)
        {
            List<Aspect> returnValue = new List<Aspect>();
            var objViewName = cs.ObjectView;
            // A class whose object view cannot be found contributes no entry or cockpit aspects;
            // its wizard aspects are gathered separately and are unaffected.
            var objectView = MS.ViewManager.GetObjectViewDef(objViewName);
            if (objectView == null)
            {
                return returnValue;
            }
            foreach (AlfaViewEntry entry in objectView.Entries)
            {
                // Workspace entries are not aspects themselves: their child entries are expanded
                // one level deep and checked with the workspace-aware exclusion overload.
                if (entry.Type == AlfaViewEntry.Types.Workspace)
                {
                    var worksSpace = MS.ViewManager.WorkSpaces.FindByName(entry.Name);
                    foreach (AlfaViewEntry workSpaceEntry in worksSpace.Entries)
                    {
                        if (!Utilities.IsViewEntryExcluded(MS, cs, worksSpace, workSpaceEntry, stereotype))
                        {
                            var aspects = GetAspectsForViewEntry(viewScheme, cs, stereotype, workSpaceEntry);
                            returnValue.AddRange(aspects);
                        }
                    }
                }
                else if (!Utilities.IsViewEntryExcluded(MS, cs, entry, stereotype))
                {
                    var aspects = GetAspectsForViewEntry(viewScheme, cs, stereotype, entry);
                    returnValue.AddRange(aspects);
                }
            }
            // Cockpits are appended after all view-entry aspects; they need no view scheme, only
            // the exclusion check by name.
            foreach (AlfaObjectCockpitDef cockpitDef in objectView.Cockpits)
            {
                if (!Utilities.IsCockpitExcluded(MS, cs, cockpitDef.Name))
                {
                    var aspect = Aspect.CreateCockpitViewAspect(cockpitDef.Name, cockpitDef.Caption, cockpitDef.Reference, cs.ClassName, stereotype);
                    returnValue.Add(aspect);
                }
            }
            return returnValue;
        }
        private List<Aspect> GetWizardAspectsForClassSettings(AlfaClassSettings cs, string stereotype)
        {
            List<Aspect> returnValue = new List<Aspect>();
            // Wizard steps count as aspects only when the class opens in a wizard by default, and
            // each step becomes one aspect in the wizard's step order.
            if (cs.DefaultEditorType == DefaultEditorType.Wizard)
            {
                var wizardName = cs.Wizard;
                var wizard = MS.ViewManager.GetWizardDef(wizardName);
                // A wizard name that does not resolve yields no step aspects.
                if (wizard == null)
                {
                    return returnValue;
                }
                foreach (AlfaWizardStep step in wizard.Steps)
                {
                    var aspect = Aspect.CreateWizardStepAspect(step.Name, step.Caption, cs.ClassName, stereotype);
                    returnValue.Add(aspect);
                }
            }            
            return returnValue;
        }
    }
    /// <summary>
    /// Searches for Explorers, gets the aspects (graphic and report views) associated
    /// with each explorer and builds a possible answer with all the aspects for the allowed explorers
    /// </summary>
    public class ExplorerAspectFinder : AspectFinder
    {
        public ExplorerAspectFinder(AlfaModelSource ms) : base(ms)
        {
        }
        /// <summary>
        /// Unlike ObjViewAspectFinder, exclusion here is decided only by the solution's current
        /// view scheme, and the aspects carry no class or stereotype.
        /// </summary>
        public override List<Aspect> Find()
        {
            List<Aspect> returnValue = new List<Aspect>();
            // Built once before the loop; it maps each explorer name to the business functions
            // that can grant access to it.
            var explorerBizFunctions = Utilities.GetAllBusinessFunctionsForExplorers(MS);
            foreach (AlfaExplorerDef explorer in MS.ViewManager.Explorers)
            {
                if (!IsExplorerAllowed(explorer.Name, explorerBizFunctions))
                {
                    continue;
                }
                foreach (AlfaExplNodeDef node in explorer.Nodes)
                {
                    // Nodes without a NodeView are skipped even when they have entries.
                    if (String.IsNullOrEmpty(node.NodeView) == false)
                    {
                        foreach (AlfaViewEntry entry in node.Entries)
                        {
                            // Workspaces are expanded one level into their entries, and each child
                            // is checked for exclusion by its own name.
                            if (entry.Type == AlfaViewEntry.Types.Workspace)
                            {
                                var worksSpace = MS.ViewManager.WorkSpaces.FindByName(entry.Name);
                                foreach (AlfaViewEntry workSpaceEntry in worksSpace.Entries)
                                {
                                    if (!MS.Solution.CurrentViewScheme.IsViewExcluded(workSpaceEntry.Name))
                                    {
                                        var aspects = GetAspectsForViewEntry(MS.Solution.CurrentViewScheme, workSpaceEntry);
                                        returnValue.AddRange(aspects);
                                    }
                                }
                            }
                            else if (!MS.Solution.CurrentViewScheme.IsViewExcluded(entry.Name))
                            {
                                var aspects = GetAspectsForViewEntry(MS.Solution.CurrentViewScheme, entry);
                                returnValue.AddRange(aspects);
                            }
                        }
                    }
                }
            }
            return returnValue;
        }
        /// <summary>
        /// An explorer is allowed when at least one of its business functions is accessible. An
        /// explorer missing from the dictionary, or mapped to an empty list, is not allowed.
        /// </summary>
        private bool IsExplorerAllowed(string explorer,  Dictionary<string, List<string>> bizFuncDict)
        {
            if (bizFuncDict.TryGetValue(explorer, out var bizFuncs))
            {
                foreach(var bizFunc in bizFuncs)
                {
                    // Checking stops at the first accessible business function.
                    if (PrideRen.ChatBot.ChatItemBase.IsBusinessFunctionAccessible(MS, bizFunc))
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }
    }
}
