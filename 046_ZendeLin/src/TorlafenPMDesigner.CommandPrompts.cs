/*
 * Decides which edit commands (state change, cut, copy, delete, paste) a selected explorer node
 * offers, builds the confirmation text shown before destructive commands, and carries out the
 * usage report and cut commands. Availability depends on the runtime type of the node's Tag and on
 * the designer's mode flags (IsDesignMode, IsDesignLightMode). GetCommandPrompt picks a translated
 * question by Tag type, appends reference lists for some types, and lets a usage warning replace
 * the type-specific text. CmShowObjectUsage and CmCut report through the shared state object,
 * which each clears before starting, so results from an earlier command never linger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;

using MibeNor;
using PrideRen;

using ZendeLin.ExpandWeb_Old;
using AlfaCore;
using AlfaCore.DataWorkbench;

using System.CodeDom;
using System.Security.Cryptography;

namespace ZendeLin
{
    public partial class AlfaPMDesigner : ExpandDesignerBase_OLD
    {

        /// <summary>
        /// Only design-light mode restricts state changes; every other mode returns true. In light
        /// mode a node whose tag is not a TorlafenExecObjectDef is also allowed.
        /// </summary>
        internal bool CanChangeState()
        {
            // Outside design-light mode no check is made and the method falls through to return
            // true.
            if (this.IsDesignLightMode)
            {
                AlfaExecObjectDef Tag = this.SelectedNode.Tag as AlfaExecObjectDef;
                if (Tag != null)
                {
                    // Both conditions must hold: the definition must not be private, and the
                    // license manager must accept it for the design workspaces.
                    return !Tag.IsPrivate() && this.ms.LicenseManager.IsMatchWorkspaces_Design(Tag);
                }
            }
            return true;
        }
        /// <summary>
        /// Cut requires a real object Tag (not null, not a plain string) and rejects the default
        /// GUI scheme; outside design mode, application environments, workspace definitions and
        /// workspace view entries are also excluded.
        /// </summary>
        public bool CanCreateCutEntry(AlfaExplNode aNode)
        {
            // Starts false, so any node failing either nested check cannot be cut.
            bool retVal = false;
            if (aNode.Tag != null && !(aNode.Tag is string) && !IsDefaultGuiScheme(aNode))
                if (this.IsDesignMode || (!(aNode.Tag is AlfaAppEnvDef) && !(aNode.Tag is AlfaWorkSpaceDef) && !IsViewEntryWorkspace(aNode)))
                    retVal = true;
            return retVal;
        }

        /// <summary>
        /// Same rules as cut except the default GUI scheme is not excluded, so it can be copied but
        /// not cut.
        /// </summary>
        public bool CanCreateCopyEntry(AlfaExplNode aNode)
        {
            bool retVal = false;
            if (aNode.Tag != null && !(aNode.Tag is string))
                if (this.IsDesignMode || (!(aNode.Tag is AlfaAppEnvDef) && !(aNode.Tag is AlfaWorkSpaceDef) && !IsViewEntryWorkspace(aNode)))
                    retVal = true;
            return retVal;
        }
        /// <summary>
        /// Report view entries are never deletable, whatever the mode.
        /// </summary>
        public bool CanCreateDeleteEntry(AlfaExplNode aNode)
        {
            // Unlike cut and copy, workspaces stay deletable outside design mode; only application
            // environments are limited to design mode.
            if (IsViewEntryReport(aNode))
                return false;
            else if (aNode.Tag != null && !(aNode.Tag is string) && !IsDefaultGuiScheme(aNode))
                if (this.IsDesignMode || !(aNode.Tag is AlfaAppEnvDef))
                    return true;
            return false;
        }
        /// <summary>
        /// Paste is allowed everywhere except on class settings nodes in design-light mode.
        /// </summary>
        public bool CanCreatePasteEntry(AlfaExplNode aNode)
        {
            // Starts true, so a null Tag still allows paste.
            bool retVal = true;
            if ((this.IsDesignLightMode) && (aNode.Tag is AlfaClassSettings))
                retVal = false;
            return retVal;
        }
        public override string GetCommandPrompt(string aCmd)
        {
            // With no selection or no Tag there is nothing to confirm, so an empty prompt is
            // returned.
            if (SelectedNode == null || SelectedNode.Tag == null)
                return "";
            else if (aCmd == "CmDelete" || aCmd == "CmCut")
            {
                AlfaExplNode node = SelectedNode;
                AlfaExplNode parent = SelectedNode.Parent as AlfaExplNode;

                AlfaViewManager vm = ms.ViewManager;

                // Holds a usage warning for Tags implementing IDefAttributes; when not blank it
                // replaces the type-specific prompt built below.
                string tongueInCheek = "";
                AlfaDataSet dsUsage = null;

                if (node.Tag is IDefAttributes)
                {
                    // The analyzer lists where the object is used; a non-empty result selects the
                    // stronger "still referenced" warning, otherwise a softer "might be
                    // referenced" one.
                    dsUsage = new AlfaMMAnalyzer(ms).GetObjectUsage(node.Tag as IDefAttributes);
                    if (dsUsage != null && dsUsage.Count > 0)
                        tongueInCheek = Tr.Translate("This object is still referenced in other configuration objects. Deleting it might result in an inconsistent configuration. Do you want to proceed?");
                    else
                        tongueInCheek = Tr.Translate("This object might be referenced in other configuration objects. Do you want to proceed?");
                }

                string retVal = "";
                // Each branch formats a translated question with the object's name; within this
                // else-if chain only the first matching type sets retVal.
                if (node.Tag is AlfaAppDef)
                {
                    AlfaAppDef curApp = (AlfaAppDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the application {0}?"), curApp.Name);
                }
                else if (node.Tag is AlfaExplorerDef)
                {
                    AlfaExplorerDef curExpl = (AlfaExplorerDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the explorer {0}?"), curExpl.Name);
                    // Names of the places that use this explorer, from the view manager.
                    AlfaStrArray lst = vm.GetExplorerReferences(curExpl.Name);
                    // The list is appended only for more than one entry: with two references, each
                    // name goes on its own line after the heading; with one, only the question is
                    // shown.
                    if (lst.Count > 1)
                    {
                        retVal += "\r\n" + Tr.Translate("This explorer is used in the following") + ":";
                        for (int n = 0; n < lst.Count; n++)
                            retVal += "\r\n" + lst[n];
                    }

                }
                else if (node.Tag is AlfaExplNodeDef)
                {
                    AlfaExplNodeDef curNode = (AlfaExplNodeDef)node.Tag;
                    AlfaExplorerDef curExpl = (AlfaExplorerDef)parent.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the explorer node {0}?"), curNode.ClassName);
                }
                else if (node.Tag is AlfaObjectCockpitViewEntry)
                {
                    AlfaObjectCockpitViewEntry curView = (AlfaObjectCockpitViewEntry)node.Tag;
                    retVal = string.Format(Tr.Translate("Are you sure that you want to remove the view {0} from the cockpit?"), curView.Name);
                }
                else if (node.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(node))
                {
                    // GetWorkspace resolves the workspace both for a workspace definition and for
                    // a view entry that stands for a workspace.
                    AlfaWorkSpaceDef curWorkspace = GetWorkspace(node);
                    retVal = String.Format(Tr.Translate("Would you like to irrevocably delete the workspace {0}?"), curWorkspace.Name);
                    // Workspace references follow the same rule as explorers: listed only when
                    // there are more than one.
                    AlfaStrArray lst = vm.GetWorkSpaceReferences(curWorkspace.Name);
                    if (lst.Count > 1)
                    {
                        retVal += "\r\n" + Tr.Translate("This workspace is used in the presentation model:");
                        for (int n = 0; n < lst.Count; n++)
                            retVal += "\r\n" + lst[n];
                    }

                }
                else if (node.Tag is AlfaViewDef || IsViewEntryGraphicView(node))
                {
                    // GetGraphicView resolves the view both for a view definition and for a
                    // graphic view entry.
                    AlfaViewDef curView = GetGraphicView(node);
                    retVal = string.Format(Tr.Translate("Are you sure that you want to remove the view {0}?"), curView.Name);
                }
                else if (node.Tag is AlfaClassSettings)
                {
                    // Class settings are named by the node's display text rather than by a
                    // property of the Tag.
                    retVal = string.Format(Tr.Translate("Would you like to delete the default setting for the class {0}?"), node.Text);
                }
                else if (node.Tag is AlfaClassPropSettings)
                {
                    retVal = string.Format(Tr.Translate("Would you like to delete the class property settings '{0}'?"), SelectedNode.Text);
                }
                else if (node.Tag is AlfaViewScheme)
                {
                    AlfaViewScheme curScheme = (AlfaViewScheme)node.Tag;
                    retVal = String.Format(Tr.Translate("Would you like to irrevocably delete the view scheme {0}?"), curScheme.Name);
                }
                else if (node.Tag is AlfaPresentationDef)
                {
                    AlfaPresentationDef curPresentation = (AlfaPresentationDef)node.Tag;
                    // A presentation found under a view node gets the "irrevocably" wording and no
                    // reference list; a free-standing one lists the views that use it.
                    if (GetViewNode(node) != null)
                        retVal = String.Format(Tr.Translate("Would you like to irrevocably delete the presentation object {0}?"), curPresentation.Name);
                    else
                    {
                        retVal = String.Format(Tr.Translate("Would you like to delete the presentation object {0}?"), curPresentation.Name);
                        AlfaStrArray lst = vm.GetPresentationReferences(curPresentation.Name);
                        if (lst.Count > 1)
                        {
                            retVal += "\r\n" + Tr.Translate("This presentation object is used in the following views:");
                            for (int n = 0; n < lst.Count; n++)
                                retVal += "\r\n" + lst[n];
                        }
                    }
                }
                else if (node.Tag is AlfaButton)
                {
                    AlfaButton curButton = (AlfaButton)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the button {0}?"), curButton.Name);
                }
                else if (node.Tag is AlfaPresentationItemDef)
                {
                    AlfaPresentationItemDef curItem = (AlfaPresentationItemDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the item {0}?"), curItem.ClassName);
                }
                else if (node.Tag is AlfaStateMonitorDef)
                {
                    AlfaStateMonitorDef curMonitor = (AlfaStateMonitorDef)node.Tag;

                    // Collects one line per item of another monitor whose ContextMonitor names
                    // this monitor.
                    string retStr = "";
                    // Every monitor except the one being deleted is scanned. Example: deleting
                    // monitor B while monitor A has item X with ContextMonitor "B" adds "A : X".
                    for (int i = 0; i < vm.Monitors.Count; i++)
                    {
                        AlfaStateMonitorDef curMon = vm.Monitors[i];
                        if (curMon != curMonitor)
                        {
                            foreach (AlfaStateMonitorItemDef curCtx in curMon.Items)
                            {
                                if (curCtx.ContextMonitor == curMonitor.Name)
                                {
                                    retStr += curMon.Name + " : " + curCtx.Name + "\r\n";
                                }
                            }
                        }
                    }
                    // Any dependent item makes the prompt throw AlfaSolutionException instead of
                    // returning a question, and this happens before the usage warning could
                    // replace it.
                    if (retStr != "")
                    {
                        retVal = String.Format(Tr.Translate("Cannot delete monitor '{0}'"), curMonitor.Name);
                        retVal += "\r\n" + Tr.Translate("Used by another monitor:");
                        retVal += retStr;
                        throw new QuanoLix.AlfaSolutionException(retVal);
                    }
                    else
                        retVal = string.Format(Tr.Translate("Would you like to delete the monitor {0}?"), curMonitor.Name);
                }
                else if (node.Tag is AlfaStateMonitorItemDef)
                {
                    AlfaStateMonitorItemDef curItem = (AlfaStateMonitorItemDef)node.Tag;

                    retVal = string.Format(Tr.Translate("Would you like to delete the monitor item {0}?"), curItem.Name);
                }
                else if (node.Tag is AlfaXmlObject)
                {
                    AlfaXmlObject xmlObj = (AlfaXmlObject)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the XML object {0}?"), xmlObj.Name);
                }
                else if (node.Tag is AlfaObjectViewDef)
                {
                    AlfaObjectViewDef objView = (AlfaObjectViewDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the object view {0}?"), objView.Name);
                }
                else if (node.Tag is AlfaTextTemplate)
                {
                    AlfaTextTemplate txtTemplateDef = (AlfaTextTemplate)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the text template {0}?"), txtTemplateDef.Name);
                }
                else if (node.Tag is AlfaLocaleTextTemplate)
                {
                    AlfaLocaleTextTemplate txtTemplateDef = (AlfaLocaleTextTemplate)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the locale text template {0}?"), txtTemplateDef.DisplayName);
                }
                else if (node.Tag is AlfaTextTemplateQuery)
                {
                    AlfaTextTemplateQuery txtQuery = (AlfaTextTemplateQuery)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the text query {0}?"), txtQuery.Name);
                }
                else if (node.Tag is DataWorkbenchDef)
                {
                    DataWorkbenchDef aWorkbench = (DataWorkbenchDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the data workbench {0}?"), aWorkbench.Name);
                }
                else if (node.Tag is AlfaWizardDef)
                {
                    AlfaWizardDef aWizard = (AlfaWizardDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the wizard {0}?"), aWizard.Name);
                }
                else if (node.Tag is AlfaWizardStep)
                {
                    AlfaWizardStep aStep = (AlfaWizardStep)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the wizard step {0}?"), aStep.Name);
                }
                else if (node.Tag is AlfaWizardCheck)
                {
                    AlfaWizardCheck aCheck = (AlfaWizardCheck)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the wizard check entry {0}?"), aCheck.Name);
                }
                else if (node.Tag is AlfaWizardCondition)
                {
                    AlfaWizardCondition aCheck = (AlfaWizardCondition)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the wizard condition entry {0}?"), aCheck.Name);
                }
                // Starts a new if chain, so the checks below run even when a branch above matched,
                // and a match here overwrites retVal.
                if (node.Tag is AlfaWizardAction)
                {
                    AlfaWizardAction aAction = (AlfaWizardAction)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the wizard action {0}?"), aAction.Name);
                }
                else if (node.Tag is AlfaSolutionManagerDef)
                {
                    AlfaSolutionManagerDef aManager = (AlfaSolutionManagerDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the solution manager {0}?"), aManager.Name);
                }
                else if (node.Tag is AlfaObjectCockpitDef)
                {
                    AlfaObjectCockpitDef cockpit = (AlfaObjectCockpitDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete object view {0}?"), cockpit.Name);
                }
                else if (node.Tag is ProfileGroupDef)
                {
                    ProfileGroupDef curGroup = (ProfileGroupDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the attribute group {0} from the object profile?"), curGroup.Name);
                }
                else if (node.Tag is ProfilePropertyDef)
                {
                    ProfilePropertyDef curAttr = (ProfilePropertyDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the attribute {0} from the object profile?"), curAttr.Name);
                }
                else if (node.Tag is AlfaSelectorDef)
                {
                    AlfaSelectorDef curDef = (AlfaSelectorDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the custom selector {0}?"), curDef.Name);
                }
                else if (node.Tag is AlfaSelectorClassEntry)
                {
                    AlfaSelectorClassEntry curEntry = (AlfaSelectorClassEntry)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the class entry {0}?"), curEntry.ClassName);
                }
                else if (node.Tag is DecisionTreeDef)
                {
                    DecisionTreeDef curEntry = (DecisionTreeDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the decision tree {0}?"), curEntry.Name);
                }
                else if (node.Tag is DecisionTreeNodeDef)
                {
                    DecisionTreeNodeDef curEntry = (DecisionTreeNodeDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the decision tree node {0}?"), curEntry.ToString());
                }
                else if (node.Tag is DecisionTreeBranchDef)
                {
                    DecisionTreeBranchDef curEntry = (DecisionTreeBranchDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the decision tree branch {0}?"), curEntry.ToString());
                }
                else if (node.Tag is VisualizationItem)
                {
                    VisualizationItem curEntry = (VisualizationItem)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the visualization item {0}?"), curEntry.Name);
                }
                else if (node.Tag is AlfaGuiScheme)
                {
                    AlfaGuiScheme curEntry = (AlfaGuiScheme)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the GUI scheme {0}?"), curEntry.Name);
                }
                else if (node.Tag is AlfaConditionDef)
                {
                    AlfaConditionDef curEntry = (AlfaConditionDef)node.Tag;
                    retVal = string.Format(Tr.Translate("Would you like to delete the condition {0}?"), curEntry.Name);
                }
                else if (node.Tag is SecondaryViewDef)
                {
                    SecondaryViewDef curEntry = (SecondaryViewDef)node.Tag;
                    retVal = String.Format(Tr.Translate("Would you like to delete the secondary view {0}?"), curEntry.Name);
                }

                // The usage warning wins whenever it is not blank or whitespace, hiding the
                // type-specific question and any reference list.
                if (!string.IsNullOrWhiteSpace(tongueInCheek))
                    return tongueInCheek;
                return retVal;

            }
            else if (aCmd == "CmResetGuiScheme")
            {
                // The remaining commands use fixed translated prompts that do not depend on the
                // selected node's type.
                return Tr.Translate("Would you like to reset the style to the default values?");
            }
            else if (aCmd == "CmReadFromFile")
            {
                return Tr.Translate("The current meta-model will be replaced with the new meta-model in the AMM file. Would you like to proceed?");
            }
            else if (aCmd == "CmSetFromXmlTemplate")
            {
                return Tr.Translate("Do you really want to replace your configuration with the default configuration?");
            }
            else if (aCmd == "CmResetWizardConfiguration")
            {
                return Tr.Translate("Would you like to reset wizard configuration?");
            }

            // Any other command needs no confirmation and gets an empty prompt.
            return "";
        }
        /// <summary>
        /// Fills state with a usage report for the selected object, or with an info message when
        /// nothing uses it.
        /// </summary>
        protected override void CmShowObjectUsage(PresentationEvent ev)
        {
            // Cleared first so a report, message or error from an earlier command is not shown
            // again.
            state.Clear();

            if (SelectedNode == null)
                return;

            try
            {
                AlfaViewManager vm = this.ModelSource.ViewManager;
                AlfaExplNode node = this.SelectedNode;

                IDefAttributes whereUsed = null;
                // Definitions are analyzed directly; view entries are first mapped to their view
                // definition, and any other Tag leaves whereUsed null so nothing is reported.
                if (node.Tag is IDefAttributes)
                    whereUsed = (IDefAttributes)node.Tag;
                else if (node.Tag is AlfaViewEntry)
                    whereUsed = GetViewDefFromNode(node);
                if (whereUsed != null)
                {
                    List<IDefAttributes> compareTo = new List<IDefAttributes>();
                    compareTo.Add(whereUsed);
                    AlfaMMAnalyzer mma = new AlfaMMAnalyzer(this.ms);
                    // The analyzer is given a one-item list and an empty first argument; its
                    // findings are read from UsageDataSet afterwards.
                    mma.GetObjectsUsage("", compareTo);
                    // A null or empty dataset means no usage, which is shown as an info message
                    // instead of a report.
                    if (!AlfaDataSet.IsNullOrEmpty(mma.UsageDataSet))
                    {
                        state.ReportDataSet = mma.UsageDataSet;
                    }
                    else
                        state.InfoMessage = Tr.Translate("No usage has been found");
                }
            }
            catch (Exception ex)
            {
                // Failures from lookup or analysis are stored in state rather than thrown to the
                // caller.
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Performs cut as copy followed by delete on the selected node.
        /// </summary>
        public void CmCut(PresentationEvent ev)
        {
            state.Clear();
            AlfaExplNode node = this.SelectedNode;
            // Without a selection or a Tag nothing is copied or deleted.
            if (node == null || node.Tag == null)
                return;

            // Copy must come first so the object is captured before CmDelete removes it; swapping
            // the calls would delete the object before it is copied.
            this.CmCopy(ev);
            this.CmDelete(ev);
        }
    }
}
