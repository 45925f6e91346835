/*
 * Builds and edits surveys through a tree editor. Each survey node holds its base class, enums,
 * editors, wizards, class settings, object views, workflow templates, reports and publications.
 * Most tree work, menus, the property grid and cut/copy/paste/delete go to five sub-designers,
 * chosen by asking each whether it claims the node. Menu commands come in twice: PreprocessEvent
 * opens a dialog and fills its choices in Globals and tmpInstance, and the matching Cm* handler
 * later reads the user's result back from tmpInstance and changes the model and the tree. Init
 * must run before any tree method, because it creates the explorer and the grid and shares them,
 * with the state, with three of the sub-designers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.Design;
using static AlfaCore.Design.ExpandModule;
using ZendeLin.Expand;
using ZendeLin.ExpandWeb_Old;
using PrideRen;
using static PrideRen.ClassPropertySelector;
using PrideRen.Expand;

namespace ZendeLin
{
    /// <summary>
    /// Holds the survey tree and passes every object that belongs to a class, view, workflow,
    /// report or publication to the matching sub-designer. Survey-level work (create, copy, delete,
    /// adding members) is done here, and each new object is tagged with the survey's TechName
    /// through TechInfo.SystemTag.
    /// </summary>
    public class AlfaSurveyDesigner : ExpandDesignerBase_OLD
    {
        /// <summary>
        /// GetExpandModuleName returns this value.
        /// </summary>
        public const string ModuleName = "SRVDesigner";
        public const string PreviewPath = "Preview\\";

        /// <summary>
        /// Supplies the list of surveys that CreateSurveysTree turns into tree nodes. It is built
        /// once in the constructor.
        /// </summary>
        private AlfaCore.SurveyManager surMan;
        /// <summary>
        /// Sub-designers the survey designer passes work to. Handlers ask each one's
        /// IsManagerObject and use the first that answers true, so the order of those checks
        /// decides which designer handles a node that more than one could claim.
        /// </summary>
        protected AlfaClassDesigner ctm;
        protected AlfaPMDesigner pmtm;
        protected AlfaWorkflowDesigner wftm;
        /// <summary>
        /// The report and publication designers are built from the model source and a designer id,
        /// not from the view and control. Init neither initialises them nor gives them the shared
        /// explorer, grid or state.
        /// </summary>
        protected ReportDesigner rdtm;
        protected PublicationDesigner pdtm;

        /// <summary>
        /// CmAddSurvey and CmAddSurveyAsCopy add surveys here and the survey branch of CmDelete
        /// removes them. The tree itself is filled from surMan, not from this array.
        /// </summary>
        protected SurveyArray srvArray = new SurveyArray();

        /// <summary>
        /// The "Surveys" folder node that RescanTree creates under the explorer root. Menu,
        /// cut/copy/paste/delete and refresh logic compare nodes with it by reference to spot the
        /// folder.
        /// </summary>
        private PrideRen.AlfaExplNode rootNode;
        /// <summary>
        /// Holds the result of the constructor's check for a ReportDesigner expand module.
        /// </summary>
        private bool bAllowPublications;

        /// <summary>
        /// Creates the five sub-designers and configures them before Init runs. The class, PM and
        /// workflow designers share the same view and control. The PM and workflow designers are
        /// set up as non-root managers with create-as-copy turned off, and migration is turned off
        /// for workflows.
        /// </summary>
        public AlfaSurveyDesigner(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            this.settingsKey = "SurveyDesigner";
            bAllowPublications = ms.ExpandManager.HasExpandModule(AlfaCore.Design.ExpandModule.Types.ReportDesigner, true);
            this.surMan = new AlfaCore.SurveyManager(this.ms);
            this.ctm = new AlfaClassDesigner(aView, aControl);
            // IsRemoteDesign reads MMManager, so this check sees whatever the base constructor
            // left there. When it is set, the class designer may not generate custom editors.
            if (this.IsRemoteDesign)
            {
                this.ctm.EnableGenerateCustomEditor = false;
            }
            this.pmtm = new AlfaPMDesigner(aView, aControl);
            this.pmtm.EnableCreateAsCopy = false;
            this.pmtm.IsRootManager = false;
            this.wftm = new AlfaWorkflowDesigner(aView, aControl);
            this.wftm.IsRootManager = false;
            this.wftm.EnableCreateAsCopy = false;
            this.wftm.EnableMigration = false;
            this.rdtm = new ReportDesigner(this.ms, Designers.SurResDesigner);
            this.pdtm = new PublicationDesigner(this.ms, Designers.SurPubDesigner);
        }

        public AlfaPMDesigner PMDesigner { get { return pmtm; } }
        public AlfaClassDesigner ClassDesigner { get { return ctm; } }
        public AlfaWorkflowDesigner WorkflowDesigner { get { return wftm; } }
        public ReportDesigner ReportDesigner { get { return rdtm; } }
        public PublicationDesigner PublicationDesigner { get { return pdtm; } }
        /// <summary>
        /// True whenever MMManager is set. CmDelete, CmAddSurvey, the key handlers and the enum
        /// helpers call MMManager directly, so those paths depend on it being present.
        /// </summary>
        public bool IsRemoteDesign { get { return (this.MMManager != null); } }

        public override string GetExpandModuleName()
        {
            return ModuleName;
        }

        public override string GetExpandCaption()
        {
            return Tr.Translate("Survey Designer");
        }

        public override void SetChanges(object anObj)
        {
            base.SetChanges(anObj);
        }

        /// <summary>
        /// Writes the text edited in the TextEditor dialog back to the selected wizard step's
        /// HeaderHtml. PreprocessEvent filled that dialog with the step's current header before it
        /// opened.
        /// </summary>
        private void CmWizardStepHeaderXmlEdit(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                string text = ms.Context.GetStrValue(tmpInstance, "Text");
                text = text.Trim();
                // The text is trimmed first, so an empty or whitespace-only result leaves the
                // existing header as it was. A header cannot be cleared this way.
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }
                AlfaExplNode node = SelectedNode;
                AlfaWizardStep wizardStep = node.Tag as AlfaWizardStep;
                wizardStep.HeaderHtml = text;
                // The change is recorded on the wizard definition held by the parent node, not on
                // the step. The step node is then refreshed through PrepareTreeUpdate.
                AlfaWizardDef wizardDef = node.Parent.Tag as AlfaWizardDef;
                SetChanges(wizardDef);
                PrepareTreeUpdate(node, wizardStep);

            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Adds the graphic views the user picked in PM_Multi_Selector to the selected workspace or
        /// object view. PreprocessEvent computed the list the user picked from, and the names come
        /// back in the "StringArray" value of tmpInstance.
        /// </summary>
        private void CmAddGraphicViews(PresentationEvent ev)
        {
            state.Clear();
            if (SelectedNode == null)
                return;
            try
            {
                AlfaViewManager viewManager = ModelSource.ViewManager;
                AlfaStrArray viewNamesArray = ModelSource.Context.GetStrArrayValue(tmpInstance, "StringArray");
                // An empty selection returns before any tree or model change.
                if (viewNamesArray.Count == 0)
                    return;
                AlfaExplNode node = SelectedNode;

                // A node counts as a workspace target either by its own tag or when the PM
                // designer reports it as a view-entry workspace. GetWorkspace then resolves the
                // actual definition.
                if (node.Tag is AlfaWorkSpaceDef || PMDesigner.IsViewEntryWorkspace(node))
                {
                    AlfaWorkSpaceDef ws = PMDesigner.GetWorkspace(node);
                    if (ws != null)
                    {
                        AlfaViewEntryArray viewEntries = new AlfaViewEntryArray();
                        for (int i = 0; i < viewNamesArray.Count; i++)
                        {
                            AlfaViewDef view = viewManager.Views.FindByName(viewNamesArray[i]);
                            if (view != null)
                            {
                                // Names that already have a GraphicView entry in this workspace
                                // are skipped, and names the view manager cannot find are ignored.
                                // If the user picks A and B and A is already there, only B is
                                // added.
                                AlfaViewEntry entry = ws.Entries.Find(AlfaViewEntry.Types.GraphicView, view.Name);
                                if (entry == null)
                                {
                                    entry = new AlfaViewEntry(view.Name, AlfaViewEntry.Types.GraphicView);
                                    // New entries take their accessibility from the workspace that
                                    // receives them.
                                    entry.Accessibility = ws.Accessibility;
                                    viewEntries.Add(entry);
                                }
                            }
                        }
                        // Change flags and the node rescan happen only when at least one entry is
                        // new. The node is still selected and expanded when nothing was added.
                        if (viewEntries.Count > 0)
                        {
                            ws.Entries.Adjoin(viewEntries);
                            SetChanges(ws);
                            PMDesigner.RescanWorkSpaceNode(node, ws);
                        }
                        this.SelectNode(node);
                        node.IsExpanded = true;
                    }
                }
                else if (SelectedNode.Tag is AlfaObjectViewDef)
                {
                    // The object-view branch follows the same find, skip-duplicate and
                    // inherit-accessibility steps. It finishes with PrepareTreeUpdate instead of
                    // selecting and expanding the node.
                    AlfaObjectViewDef ov = PMDesigner.GetObjectView(node);
                    if (ov != null)
                    {
                        AlfaViewEntryArray viewEntries = new AlfaViewEntryArray();
                        for (int i = 0; i < viewNamesArray.Count; i++)
                        {
                            AlfaViewDef view = viewManager.Views.FindByName(viewNamesArray[i]);
                            if (view != null)
                            {
                                AlfaViewEntry entry = ov.Entries.Find(AlfaViewEntry.Types.GraphicView, view.Name);
                                if (entry == null)
                                {
                                    entry = new AlfaViewEntry(view.Name, AlfaViewEntry.Types.GraphicView);
                                    entry.Accessibility = ov.Accessibility;
                                    viewEntries.Add(entry);
                                }
                            }
                        }
                        if (viewEntries.Count > 0)
                        {
                            ov.Entries.Adjoin(viewEntries);
                            SetChanges(ov);
                            PMDesigner.RescanObjectViewNode(node, ov);
                        }

                        PrepareTreeUpdate(node, ov);
                    }
                }
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Turns each report name picked in PM_Multi_Selector into a Report entry on the selected
        /// object view or view-entry workspace. Unlike graphic views, entries are added without
        /// checking whether that report is already present. Each name is added, marked changed and
        /// rescanned on its own pass through the loop.
        /// </summary>
        private void CmAddReports(PresentationEvent ev)
        {
            state.Clear();
            if (SelectedNode == null)
                return;
            try
            {
                AlfaViewManager viewManager = ModelSource.ViewManager;
                AlfaStrArray viewNamesArray = ModelSource.Context.GetStrArrayValue(tmpInstance, "StringArray");
                if (viewNamesArray.Count == 0)
                    return;
                AlfaExplNode node = SelectedNode;

                AlfaExplNode ovNode = PMDesigner.GetObjectViewNode(node);
                for (int i = 0; i < viewNamesArray.Count; i++)
                {
                    AlfaViewEntry entry = new AlfaViewEntry(viewNamesArray[i], AlfaViewEntry.Types.Report);
                    // In design-light mode each entry starts as Public. The object-view branch
                    // below then replaces this with the object view's own accessibility.
                    if (IsDesignLightMode)
                    {
                        entry.Accessibility = QuanoLix.AlfaAccessibility.Public;
                    }
                    if (node.Tag is AlfaObjectViewDef)
                    {
                        AlfaObjectViewDef ov = (AlfaObjectViewDef)node.Tag;
                        entry.Accessibility = ov.Accessibility;
                        ov.Entries.Adjoin(entry);
                        SetChanges(ov);
                        PMDesigner.RescanObjectViewNode(node, ov);
                        PrepareTreeUpdate(node, ov);
                    }
                    else if (PMDesigner.IsViewEntryWorkspace(node))
                    {
                        // The workspace branch keeps the accessibility set above. If the node is
                        // neither an object view nor a view-entry workspace, the entry is built
                        // and then dropped.
                        AlfaWorkSpaceDef ws = PMDesigner.GetWorkspace(node);

                        ws.Entries.Adjoin(entry);
                        SetChanges(ws);
                        PMDesigner.RescanWorkSpaceNode(node, ws);
                        PrepareTreeUpdate(node, ws);
                    }
                }
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Adds the publications picked in PM_Multi_Selector to a report's PublicationDefs. The
        /// report is either the selected node or the parent of a selected publication folder.
        /// </summary>
        private void CmAttachPublication(PresentationEvent ev)
        {
            state.Clear();
            if (SelectedNode == null)
                return;
            try
            {
                AlfaReport report = null;
                AlfaExplNode reportNode = null;
                if (SelectedNode.Tag is AlfaReport)
                {
                    reportNode = SelectedNode;
                }
                else if (ReportDesigner.IsNodePublicationFolder(SelectedNode))
                {
                    reportNode = (AlfaExplNode)SelectedNode.Parent;
                }
                // Any other selected node throws. The throw is logged first, and the catch below
                // turns it into the state error.
                if (reportNode == null)
                {
                    AlfaException exc = new AlfaException(Tr.Translate("CurrentObject is neither AlfaReport nor PublicationFolder"));
                    LogHelper.WriteDebug(LogSubjects.Exception, "aReportNode object is null", exc, false);
                    throw exc;
                }
                report = (AlfaReport)reportNode.Tag;

                AlfaStrCValue publicationNamesValue = this.tmpInstance.GetStrCValue("StringArray");
                // When nothing was picked, the report is left untouched.
                if (!AlfaValue.IsNullOrEmpty(publicationNamesValue))
                {
                    AlfaStrArray publicationsArray = publicationNamesValue.Datum;
                    // Names are added as they come. PreprocessEvent offered only publications not
                    // yet attached, which keeps the list free of duplicates.
                    for (int i = 0; i < publicationsArray.Count; i++)
                        report.PublicationDefs.Add(publicationsArray[i]);
                    // Only the first picked publication is looked up. It is passed to
                    // BuildReportNode and PrepareTreeUpdate, so picking P1 and P2 rebuilds the
                    // report node with P1 as the selection object.
                    AlfaPublicationDef pub = ms.PublicationManager.Publications.FindByName(publicationsArray[0]);

                    SetChanges(report);
                    ReportDesigner.BuildReportNode(reportNode, pub);
                    PrepareTreeUpdate(reportNode, pub);
                }
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Checks that the selected node sits under a class-properties usage node, then leaves the
        /// actual property handling to the report designer. reportNode serves only as this check.
        /// </summary>
        private void CmSemAnAddSingleClassProperties(PresentationEvent ev)
        {
            state.Clear();
            if (SelectedNode == null)
                return;
            try
            {
                AlfaExplNode reportNode = null;
                if (SelectedNode.Parent.Tag is AlfaReportClassPropertiesUsageInfo)
                {
                    reportNode = SelectedNode.Parent as AlfaExplNode;
                }
                if (reportNode == null)
                {
                    AlfaException exc = new AlfaException(Tr.Translate("Parent of CurrentObject is not AlfaReportClassPropertiesUsageInfo"));
                    LogHelper.WriteDebug(LogSubjects.Exception, "aReportNode object is null", exc, false);
                    throw exc;
                }
                // The report designer reads the dialog result prepared in PreprocessEvent under
                // "classpropertyselectordlg".
                this.rdtm.CmSemAnAddSingleClassProperties(ev);
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Same as the single-class variant, but the selected node must be the usage-info node
        /// itself, not one of its children.
        /// </summary>
        private void CmSemAnAddProperties(PresentationEvent ev)
        {
            state.Clear();
            if (SelectedNode == null)
                return;
            try
            {
                AlfaExplNode reportNode = null;
                if (SelectedNode.Tag is AlfaReportClassPropertiesUsageInfo)
                {
                    reportNode = SelectedNode.Parent as AlfaExplNode;
                }
                if (reportNode == null)
                {
                    AlfaException exc = new AlfaException(Tr.Translate("CurrentObject is not AlfaReportClassPropertiesUsageInfo"));
                    LogHelper.WriteDebug(LogSubjects.Exception, "aReportNode object is null", exc, false);
                    throw exc;
                }
                this.rdtm.CmSemAnAddProperties(ev);
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Passes the command straight to ReportDesigner after a null check. State is not cleared
        /// first, so a message already in state stays unless the delegate replaces it.
        /// </summary>
        private void CmAddPublicationControl(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;
            try
            {
                this.ReportDesigner.CmAddPublicationControl(ev);
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Runs before a menu command's handler. Only Explorer_MenuCmd events with a non-empty
        /// "cmd" attribute are looked at. Commands that need input call CreateEditEvent to name a
        /// dialog, then store the dialog's choices in Globals or seed tmpInstance. Commands not
        /// listed pass through unchanged. Exceptions thrown here are not caught in this method.
        /// </summary>
        public override void PreprocessEvent(PresentationEvent e)
        {
            if (e.Type == PresentationEventType.Explorer_MenuCmd)
            {
                string cmd = e.XmlAttributes["cmd"];
                if (string.IsNullOrEmpty(cmd))
                    return;
                switch (cmd)
                {
                    case "CmSemAnAddSingleClassProperties":
                        {
                            // This command is offered on usage items of a single class, so the
                            // selected tag is cast directly to ReportClassUsageInfo. The class it
                            // names is looked up so the selector lists that class only.
                            AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo item = (AlfaReportClassPropertiesUsageInfo.ReportClassUsageInfo)SelectedNode.Tag;
                            AlfaClass cl = ms.FindClassByName(item.ClassName);
                            ClassPropertySelectorData data = new ClassPropertySelectorData(Tr.Translate("Select Properties"),
                                AlfaReportClassPropertiesUsageInfo.GetAvailableClassesListWithCaptions(cl.ToEnumerable()),
                                AlfaReportClassPropertiesUsageInfo.PropertiesFilter, true);

                            this.Globals["classpropertyselectordlg"] = data;
                            CreateEditEvent(e, cmd, "ClassPropertySelectorWithSearchDialog");
                        }
                        break;
                    case "CmSemAnAddProperties":
                        // The multi-class variant lists every class with its caption and uses a
                        // general property filter, not the usage-info filter.
                        SortedList columnsList = AlfaReportClassPropertiesUsageInfo.GetAvailableClassesListWithCaptions(this.ms);
                        ClassPropertySelectorData data1 = new ClassPropertySelectorData(Tr.Translate("Select Properties"), columnsList, new AlfaPropPickerFilter(), true);
                        this.Globals["classpropertyselectordlg"] = data1;
                        CreateEditEvent(e, cmd, "ClassPropertySelectorWithSearchDialog");
                        break;
                    case "CmAddPublicationControl":
                        CreateEditEvent(e, cmd, "PublicationControlDialog");
                        break;
                    case "CmAddGraphicViews":
                        {
                            // The range of views depends on the node. On a cockpit it is the
                            // object view's views minus those already in the cockpit. In
                            // design-light mode, for a non-private object view, it is the base
                            // object view's views minus this view's own. Otherwise it is every
                            // view. For example, if the object view has A, B and C and the cockpit
                            // already shows B, the range is A and C.
                            AlfaViewManager viewManager = ModelSource.ViewManager;
                            CreateEditEvent(e, cmd, "PM_Multi_Selector");
                            AlfaExplNode node = SelectedNode;
                            AlfaViewDefArray views = new AlfaViewDefArray();
                            AlfaObjectViewDef ov = PMDesigner.GetObjectView(node);
                            if (ov != null)
                            {
                                if (node.Tag is AlfaObjectCockpitDef)
                                {
                                    AlfaObjectCockpitDef oc = (AlfaObjectCockpitDef)node.Tag;
                                    AlfaViewDefArray allViews = viewManager.GetObjectViewAllViews(ov);
                                    AlfaViewDefArray cockpitViews = viewManager.GetObjectCockpitAllViews(oc);
                                    views = allViews.Difference(cockpitViews);
                                }
                                else if (IsDesignLightMode && !ov.IsPrivate())
                                {
                                    AlfaViewDefArray ovViews = viewManager.GetObjectViewAllViews(ov);
                                    // The base object view comes from OriginalObjectView. When it
                                    // cannot be found, views stays empty and the dialog offers
                                    // nothing.
                                    AlfaObjectViewDef baseObjectView = viewManager.GetObjectViewDef(ov.OriginalObjectView);
                                    if (baseObjectView != null)
                                    {
                                        views = viewManager.GetObjectViewAllViews(baseObjectView).Difference(ovViews);
                                    }
                                }
                                else
                                {
                                    // Any other object view, including a private one in light
                                    // mode, is offered every view the view manager knows.
                                    views.AddRange(viewManager.Views);
                                }
                            }
                            else
                            {
                                views.AddRange(viewManager.Views);
                            }

                            // In design-light mode hidden views are removed afterwards, whichever
                            // branch filled the list.
                            if (IsDesignLightMode)
                            {
                                // The loop runs backwards so that RemoveAt does not move the next
                                // item onto an index already checked. Going forward over [hidden
                                // V0, hidden V1] would skip V1.
                                for (int i = views.Count - 1; i >= 0; i--)
                                {
                                    if (views[i].Visibility == QuanoLix.Visibility.Hidden)
                                    {
                                        views.RemoveAt(i);
                                    }
                                }
                            }

                            AlfaStrArray viewNames = new AlfaStrArray();
                            for (int i = 0; i < views.Count; i++)
                            {
                                viewNames.Add(views[i].Name);
                            }

                            // Only names are handed to the selector. CmAddGraphicViews looks each
                            // name up again.
                            this.Globals["PM_Selector_Range"] = viewNames;
                        }
                        break;
                    case "CmAttachPublication":
                        {
                            // The dialog is named before the report node is resolved. If resolving
                            // fails, the exception leaves PreprocessEvent after CreateEditEvent
                            // has run.
                            CreateEditEvent(e, cmd, "PM_Multi_Selector");
                            AlfaReport report = null;
                            AlfaExplNode reportNode = null;
                            if (SelectedNode.Tag is AlfaReport)
                            {
                                reportNode = SelectedNode;
                            }
                            else if (ReportDesigner.IsNodePublicationFolder(SelectedNode))
                            {
                                reportNode = (AlfaExplNode)SelectedNode.Parent;
                            }

                            if (reportNode == null)
                            {
                                AlfaException exc = new AlfaException(Tr.Translate("CurrentObject is neither AlfaReport nor PublicationFolder"));
                                LogHelper.WriteDebug(LogSubjects.Exception, "aReportNode object is null", exc, false);
                                throw exc;
                            }

                            report = (AlfaReport)reportNode.Tag;
                            // The range is every publication not yet attached to the report. With
                            // publications P1, P2 and P3 and the report holding P2, the user is
                            // offered P1 and P3.
                            AlfaStrArray publicationNamesArray = new AlfaStrArray();
                            AlfaPublicationDefArray publications = ms.PublicationManager.Publications;
                            for (int i = 0; i < publications.Count; i++)
                            {
                                AlfaPublicationDef pub = publications[i];
                                if (!report.PublicationDefs.Contains(pub.Name))
                                    publicationNamesArray.Add(pub.Name);
                            }

                            this.Globals["PM_Selector_Range"] = publicationNamesArray;
                            // The previous "StringArray" value is cleared before the dialog opens.
                            tmpInstance.ClearValue("StringArray", false);

                        }
                        break;
                    case "CmAddReports":
                        {
                            AlfaViewManager viewManager1 = ModelSource.ViewManager;
                            CreateEditEvent(e, cmd, "PM_Multi_Selector");

                            AlfaStrArray reportNamesArray = new AlfaStrArray();

                            // When the node lies inside an object view, reports are filtered by
                            // that view's class. Otherwise every report of any type is offered.
                            AlfaExplNode ovNode = PMDesigner.GetObjectViewNode(SelectedNode);
                            if (ovNode != null)
                            {
                                AlfaObjectViewDef ov = (AlfaObjectViewDef)ovNode.Tag;

                                string className = ov.ClassName;
                                // An empty class name or a class that cannot be found throws,
                                // which stops the dialog from being prepared.
                                if (className == "")
                                    throw new Exception(Tr.Translate("The class has not been defined."));

                                AlfaClass cl = ms.FindClassByName(className);
                                if (cl == null)
                                    throw new Exception(string.Format(Tr.Translate("The class {0} has not been found."), className));

                                // Only reports whose Type is Query or Custom can pass the type
                                // test further down.
                                AlfaStrArray matchedTypes = new AlfaStrArray();
                                matchedTypes.Add(AlfaReport.Types.Query.ToString());
                                matchedTypes.Add(AlfaReport.Types.Custom.ToString());
                                matchedTypes.Add(AlfaReport.Types.Custom.ToString());
                                matchedTypes.Add(AlfaReport.Types.Custom.ToString());
                                matchedTypes.Add(AlfaReport.Types.Custom.ToString());

                                for (int i = 0; i < ModelSource.ReportManager.Reports.Count; i++)
                                {
                                    AlfaReport report = ModelSource.ReportManager.Reports[i];
                                    // A report with a blank ApplyToClass passes the class test
                                    // whatever the class is.
                                    if (!string.IsNullOrWhiteSpace(report.ApplyToClass))
                                    {
                                        // For a class without stereotypes, ApplyToClass must equal
                                        // the class name exactly.
                                        if (cl.Stereotypes.Count == 0)
                                        {
                                            if (!report.ApplyToClass.Equals(className))
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // For a class with stereotypes, a name followed by ":"
                                            // also matches. With class ORDER, "ORDER" and
                                            // "ORDER:Urgent" pass, but "ORDERS" does not.
                                            if (!report.ApplyToClass.Equals(className) &&
                                                !report.ApplyToClass.StartsWith(className + ":"))
                                            {
                                                continue;
                                            }
                                        }
                                    }

                                    if (matchedTypes.Contains(report.Type.ToString()))
                                    {
                                        reportNamesArray.Add(report.Name);
                                    }
                                }

                            }
                            else
                            {
                                for (int i = 0; i < ModelSource.ReportManager.Reports.Count; i++)
                                {
                                    AlfaReport report = ModelSource.ReportManager.Reports[i];
                                    reportNamesArray.Add(report.Name);
                                }
                            }

                            // Names are sorted so the selector lists them in order, whichever
                            // branch filled them.
                            reportNamesArray.Sort();


                            this.Globals["PM_Selector_Range"] = reportNamesArray;

                        }
                        break;
                    case "CmWizardStepHeaderXmlEdit":
                        {
                            // Fills the editor's "Text" value with the step's current HeaderHtml.
                            // CmWizardStepHeaderXmlEdit later reads the edited text back and trims
                            // it.
                            CreateEditEvent(e, cmd, "TextEditor");
                            AlfaWizardStep step = SelectedNode.Tag as AlfaWizardStep;
                            ms.Context.PutValue(e.ActionInfo.Instance, "Text", step.HeaderHtml);
                        }
                        break;
                    case "CmAddClassSettings":
                        {
                            // In design-light mode only public class names are offered. The list
                            // is sorted before the single selector is opened.
                            AlfaStrArray classNames = new AlfaStrArray();

                            if (IsDesignLightMode)
                            {
                                classNames = ModelSource.GetAllPublicClassNames(true);
                            }
                            else
                            {
                                classNames = ModelSource.GetAllClassNames(true);
                            }

                            classNames.Sort();

                            CreateEditEvent(e, cmd, "PM_Single_Selector");
                            this.Globals["PM_Selector_Range"] = classNames;

                            // When the sender is this designer and a survey is selected, the class
                            // with the survey's exact name is preselected in "String". If that
                            // name is absent, IndexOf returns -1 and nothing is preselected.
                            AlfaSurveyDesigner design = e.Sender as AlfaSurveyDesigner;
                            if (design != null && design.SelectedNode != null && design.SelectedNode.Tag != null)
                            {
                                Survey srv = design.SelectedNode.Tag as Survey;
                                if (srv != null)
                                {
                                    string surName = srv.Name;
                                    int iSname = classNames.IndexOf(surName);
                                    if (iSname > -1)
                                    {
                                        tmpInstance.PutValue("String", classNames[iSname]);
                                    }
                                }
                            }
                        }
                        break;
                    case "CmCreateNewEnumItems":
                        // Only the editor is opened. CmCreateNewEnumItems reads the typed text
                        // afterwards.
                        CreateEditEvent(e, cmd, "TextEditor");
                        break;
                }
            }
        }

        public override void ExecuteEvent(PresentationEvent ev)
        {
            base.ExecuteEvent(ev);
        }

        /// <summary>
        /// A fresh menu is built for each request and also stored on the state, so the menu the
        /// caller gets matches state.Menu.
        /// </summary>
        protected override WebDesignerMenu GetTreeNodeMenu(AlfaExplNode aNode)
        {
            WebDesignerMenu menu = new WebDesignerMenu();
            FillContextMenu(menu, aNode);
            state.Menu = menu;
            return menu;
        }

        /// <summary>
        /// Order matters here. The base is initialised first, then the explorer and the grid are
        /// created, because the sub-designers and RescanTree need them. Saved run-time settings are
        /// restored only after the tree exists.
        /// </summary>
        public override void Init()
        {
            base.Init();
            this.explorer = new PrideRen.AlfaExplorer(this.ms);
            this.grid = new PrideRen.AlfaPresentationPropertyGrid(this.ms, this);
            // The grid id comes from the designer's id, so a designer with id "srv1" gets a grid
            // with id "srv1_grid".
            this.grid.Id = this.id + "_grid";
            // The three sub-designers get the shared explorer, grid and state only after their own
            // Init, so these assignments replace whatever Init set. Nodes and grid objects they
            // create then show up in this designer's view.
            ctm.Init();
            pmtm.Init();
            wftm.Init();
            ctm.Explorer = this.Explorer;
            pmtm.Explorer = this.Explorer;
            wftm.Explorer = this.Explorer;
            ctm.Grid = this.grid;
            pmtm.Grid = this.grid;
            wftm.Grid = this.grid;
            ctm.State = this.State;
            pmtm.State = this.State;
            wftm.State = this.State;

            // Nothing is selected on the first build, so no node is selected.
            RescanTree(null);

            RestoreRunTimeSettings();
        }

        /// <summary>
        /// Rebuilds the whole tree. The old root's children are cleared, a new root without a menu
        /// replaces it, and a "Surveys" folder with a menu becomes rootNode before the surveys are
        /// added. Failures are only logged, so a half-built tree can stay on screen.
        /// </summary>
        public void RescanTree(object aSelObj)
        {
            try
            {
                this.explorer.rootNode.ClearNodes();
                this.explorer.rootNode = new AlfaExplNode(Tr.Translate("Survey Designer"));
                this.explorer.rootNode.Tag = "Survey Designer";
                this.explorer.rootNode.Picture = "folder_open";
                this.explorer.rootNode.IsExpanded = true;
                this.explorer.rootNode.HasMenu = false;
                // rootNode is reassigned on every rescan, so code that compares against it always
                // sees the current folder node.
                rootNode = this.explorer.rootNode.CreateNode(Tr.Translate("Surveys")) as AlfaExplNode;
                rootNode.HasMenu = true;
                rootNode.Tag = "Surveys";
                rootNode.Picture = GROUP;
                rootNode.IsExpanded = true;
                this.CreateSurveysTree(aSelObj);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e, false);
            }
        }

        /// <summary>
        /// Clears the Surveys folder and adds one node per survey from surMan. aSelObj is passed
        /// down so the node whose tag is that object gets selected.
        /// </summary>
        private void CreateSurveysTree(object aSelObj)
        {
            this.rootNode.ClearNodes();
            this.surMan.GetAllSurveys().Sort();
            SurveyArray sur = this.surMan.GetAllSurveys();
            for (int i = 0; i < sur.Count; i++)
            {
                Survey survey = sur[i];
                PrideRen.AlfaExplNode parentNode = rootNode;
                this.CreateSurveyNode(parentNode, survey, aSelObj);
            }
        }

        /// <summary>
        /// Creates the node, then fills it. BuildSurveyNode clears the node first, so the two steps
        /// never add children twice.
        /// </summary>
        internal PrideRen.AlfaExplNode CreateSurveyNode(PrideRen.AlfaExplNode aParentNode, Survey aSurvey, object aSelObj)
        {
            AlfaExplNode node = this.CreateTreeNode(aParentNode, aSurvey, aSelObj);
            this.BuildSurveyNode(node, aSurvey, aSelObj);
            return node;
        }

        /// <summary>
        /// Only Survey objects are handled here. For any other object the node keeps the tag, text
        /// and picture it already had.
        /// </summary>
        private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
        {
            if (aSemObj is Survey)
            {
                Survey sur = (Survey)aSemObj;
                aNode.Tag = sur;
                aNode.Text = sur.Name;
                aNode.Picture = "Assembly";
            }
        }

        /// <summary>
        /// Rebuilds a node's children from the survey's edit views. Clearing first means repeated
        /// calls replace the children instead of adding to them.
        /// </summary>
        private void BuildEditorNode(AlfaExplNode aNode, Survey anObj, object aSelObj)
        {
            aNode.ClearNodes();
            for (int i = 0; i < anObj.EditViews.Count; i++)
            {
                AlfaViewDef view = anObj.EditViews[i];
                this.pmtm.CreateEditViewNode(aNode, view, aSelObj);
            }
        }

        /// <summary>
        /// The same clear-and-rebuild pattern as BuildEditorNode, applied to the survey's enums
        /// through the class designer.
        /// </summary>
        private void BuildEnumsNode(AlfaExplNode aNode, Survey anObj, object aSelObj)
        {
            aNode.ClearNodes();
            for (int i = 0; i < anObj.Enums.Count; i++)
            {
                AlfaCore.AlfaEnum enm = anObj.Enums[i];
                this.ctm.CreateEnumNode(aNode, enm, aSelObj);
            }
        }

        /// <summary>
        /// Used by the key-creation handlers, which pass the new key as the selection object.
        /// </summary>
        private void BuildClassNode(AlfaExplNode aNode, object aSelObj)
        {
            aNode.ClearNodes();
            this.ctm.BuildClassNode(aNode, aSelObj);
        }

        /// <summary>
        /// Fills a survey node in a fixed child order: base class, enums, edit views, wizards,
        /// class settings, object views, workflow templates, reports, publications. Each child is
        /// created by the sub-designer that owns its kind. Only BaseClass becomes a class node.
        /// RefreshTreeNodes calls this again after members change.
        /// </summary>
        public void BuildSurveyNode(AlfaExplNode aNode, Survey anObj, object aSelObj)
        {
            aNode.ClearNodes();
            this.SetNodeProperties(aNode, anObj);
            // aSelObj is passed to every child creator, so the new or current object can be
            // selected wherever it lands among the children.
            this.ctm.CreateClassNode(aNode, anObj.BaseClass, aSelObj);
            for (int i = 0; i < anObj.Enums.Count; i++)
            {
                AlfaCore.AlfaEnum enm = anObj.Enums[i];
                this.ctm.CreateEnumNode(aNode, enm, aSelObj);
            }
            for (int i = 0; i < anObj.EditViews.Count; i++)
            {
                AlfaViewDef view = anObj.EditViews[i];
                this.pmtm.CreateEditViewNode(aNode, view, aSelObj);
            }
            for (int i = 0; i < anObj.Wizards.Count; i++)
            {
                AlfaWizardDef wizDef = anObj.Wizards[i];
                this.pmtm.CreateWizardNode(aNode, wizDef, aSelObj);
            }
            for (int i = 0; i < anObj.ClassSettingsArray.Count; i++)
            {
                AlfaClassSettings classDef = anObj.ClassSettingsArray[i];
                this.pmtm.CreateClassSettingsNode(aNode, classDef, aSelObj);
            }

            for (int i = 0; i < anObj.ObjectViews.Count; i++)
            {
                AlfaObjectViewDef view = anObj.ObjectViews[i];
                this.pmtm.CreateObjectViewNode(aNode, view, aSelObj);
            }
            for (int i = 0; i < anObj.WorkflowTemplates.Count; i++)
            {
                AlfaWorkflowTemplate wt = anObj.WorkflowTemplates[i];
                this.wftm.CreateWorkflowTemplateNode(aNode, wt, aSelObj);
            }
            for (int i = 0; i < anObj.Reports.Count; i++)
            {
                AlfaReport report = anObj.Reports[i];
                this.rdtm.CreateReportNode(aNode, report, aSelObj);
            }
            for (int i = 0; i < anObj.Publications.Count; i++)
            {
                AlfaPublicationDef publication = anObj.Publications[i];
                this.pdtm.CreatePublicationNode(aNode, publication, aSelObj);
            }
        }

        /// <summary>
        /// Creates a child node labelled with the tag's ToString. A survey gets the "Assembly"
        /// picture and every other tag an empty one. The node is selected when its tag is the
        /// selection object.
        /// </summary>
        private PrideRen.AlfaExplNode CreateTreeNode(PrideRen.AlfaExplNode aParentNode, object aNodeTag, object aSelObj)
        {
            string sPicture = "";
            if (aNodeTag is Survey)
            {
                Survey sur = (Survey)aNodeTag;
                sPicture = "Assembly";
            }
            AlfaExplNode node = aParentNode.CreateNode(aNodeTag.ToString()) as AlfaExplNode;
            node.HasMenu = true;
            node.Tag = aNodeTag;
            node.Picture = sPicture;
            // Both values are typed as object, so this is a reference comparison. An equal but
            // separate object would not select the node.
            if (aNodeTag == aSelObj)
            {
                this.SelectNode(node);
            }
            return node;
        }

        /// <summary>
        /// Returns the nearest publication definition at or above the node, or null when there is
        /// none.
        /// </summary>
        public AlfaCore.AlfaPublicationDef GetParentPublication(AlfaExplNode aNode)
        {
            PrideRen.AlfaExplNode publicationNode = GetParentPublicationNode(aNode);
            if (publicationNode != null)
            {
                return publicationNode.Tag as AlfaCore.AlfaPublicationDef;
            }
            return null;
        }

        /// <summary>
        /// Walks up from the node itself through its parents and stops at the first tag that is a
        /// publication entry.
        /// </summary>
        private AlfaCore.AlfaPublicationEntry GetParentEntry(AlfaExplNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is AlfaCore.AlfaPublicationEntry)
                {
                    return aNode.Tag as AlfaCore.AlfaPublicationEntry;
                }
                aNode = aNode.Parent as AlfaExplNode;
            }
            return null;
        }

        /// <summary>
        /// Returns the node itself when its own tag is a publication definition. The upward walk
        /// ends at a node without an AlfaExplNode parent.
        /// </summary>
        private PrideRen.AlfaExplNode GetParentPublicationNode(AlfaExplNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is AlfaCore.AlfaPublicationDef)
                {
                    return aNode;
                }
                aNode = aNode.Parent as AlfaExplNode;
            }
            return null;
        }

        /// <summary>
        /// The explorer root is not checked itself. The search starts at its children and returns
        /// an empty array when there are none.
        /// </summary>
        private PrideRen.AlfaExplNodeArray GetAllTreeNodesByTag(object aTag)
        {
            if (explorer.rootNode.HasSubNodes)
                return GetAllTreeNodesByTag(aTag, explorer.rootNode.Nodes);
            else
                return new AlfaExplNodeArray();
        }

        /// <summary>
        /// Depth-first and pre-order, and every match is kept. If a tag appears under two surveys,
        /// both nodes are returned, each parent before its descendants.
        /// </summary>
        private PrideRen.AlfaExplNodeArray GetAllTreeNodesByTag(object aTag, PrideRen.AlfaExplNodeArray aNodeCollection)
        {
            PrideRen.AlfaExplNodeArray coll = new AlfaExplNodeArray();
            if (aNodeCollection == null) return coll;
            for (int i = 0; i < aNodeCollection.Count; i++)
            {
                AlfaExplNode node = aNodeCollection[i];
                // Tags are compared by reference.
                if (node.Tag == aTag)
                {
                    coll.Add(node);
                }
                AlfaExplNodeArray foundItems = GetAllTreeNodesByTag(aTag, node.Nodes);
                if (foundItems.Count > 0)
                {
                    coll.AddRange(foundItems);
                }
            }
            return coll;
        }

        /// <summary>
        /// Returns the first match in the same pre-order walk, or null when nothing matches or the
        /// root has no children.
        /// </summary>
        private PrideRen.AlfaExplNode GetTreeNodeByTag(object aTag)
        {
            PrideRen.AlfaExplNode foundNode = null;
            if (explorer.rootNode.HasSubNodes)
                foundNode = GetTreeNodeByTag(aTag, explorer.rootNode.Nodes);
            return foundNode;
        }

        private PrideRen.AlfaExplNode GetTreeNodeByTag(object aTag, PrideRen.AlfaExplNodeArray aNodeCollection)
        {
            PrideRen.AlfaExplNode foundNode = null;
            if (aNodeCollection == null) return foundNode;
            for (int i = 0; i < aNodeCollection.Count; i++)
            {
                AlfaExplNode node = aNodeCollection[i];
                if (node.Tag == aTag)
                {
                    foundNode = node;
                    break;
                }
                // The recursive result replaces foundNode. A null result lets the loop move on to
                // the next sibling, and a hit ends the loop.
                foundNode = GetTreeNodeByTag(aTag, node.Nodes);
                if (foundNode != null)
                    break;
            }
            return foundNode;
        }

        /// <summary>
        /// GridChanged is set before the null checks, so the grid is flagged as changed even when
        /// there is no node or no grid.
        /// </summary>
        public override void SetPropertyGridObject(PrideRen.AlfaExplNode aNode)
        {
            state.GridChanged = true;
            if (aNode == null || this.grid == null) return;
            this.grid.SelectedObject = null;
            // Survey nodes deliberately leave the grid empty after it was cleared above.
            if (aNode.Tag is Survey)
            {
            }
            else if (wftm.IsManagerObject(aNode))
            {
                // The first sub-designer that claims the node fills the grid, in the order
                // workflow, report, class, PM (or SecondaryViewDef), then publication.
                wftm.SetPropertyGridObject(aNode);
            }
            else if (rdtm.IsManagerObject(aNode))
            {
                rdtm.SetPropertyGridObject(aNode);
            }
            else if (ctm.IsManagerObject(aNode))
            {
                ctm.SetPropertyGridObject(aNode);
            }
            else if (pmtm.IsManagerObject(aNode) || aNode.Tag is SecondaryViewDef)
            {
                pmtm.SetPropertyGridObject(aNode);
            }
            else if (aNode.Tag is AlfaPublicationDef)
            {
                this.pdtm.SetPropertyGridObject(aNode);
            }
        }

        /// <summary>
        /// Handles a change on the selected node. Nodes owned by the workflow, report, class or PM
        /// designers are passed on and nothing more happens. SecondaryViewDef and publication nodes
        /// are passed on and then continue, like survey and folder nodes, to the tech-info update
        /// and rename check.
        /// </summary>
        public void OnNodeChanged(object sender, PrideRen.AlfaDEventArgs e)
        {
            state.Clear();
            state.GridChanged = true;
            AlfaExplNode node = SelectedNode;
            state.Node = node;
            state.GridChanged = true;
            var parentNode = node.Parent;
            if (wftm.IsManagerObject(node))
            {
                wftm.OnNodeChanged(sender, e);
                return;
            }
            else if (rdtm.IsManagerObject(node))
            {
                rdtm.OnNodeChanged(sender, e);
                return;
            }
            else if (ctm.IsManagerObject(node))
            {
                ctm.OnNodeChanged(sender, e);
                return;
            }
            else if (pmtm.IsManagerObject(node))
            {
                pmtm.OnNodeChanged(sender, e);
                return;
            }
            else if (node.Tag is SecondaryViewDef)
            {
                // There is no return here, so a secondary view also goes through the rename check
                // below.
                pmtm.OnNodeChanged(sender, e);
            }
            else if (node.Tag is AlfaPublicationDef)
            {
                this.pdtm.OnNodeChanged(sender, e);
            }
            // Objects carrying tech info record the change through ChangeTechInfo.
            object o = node.Tag;
            if (o is IIxviDexInfo)
            {
                ((IIxviDexInfo)o).TechInfo.ChangeTechInfo();
            }
            // If the node text was edited, the object is renamed to match. Changing the label from
            // "Q1" to "Q2" calls RenameObject with "Q2".
            if (node.Tag is IDefAttributes)
            {
                IDefAttributes design = (IDefAttributes)node.Tag;
                if (!design.Name.Equals(node.Text))
                {
                    RenameObject(design, node.Text);
                }
            }
        }

        #region Context Menu
        /// <summary>
        /// Chooses who fills the context menu. The order here is report, class, PM, workflow,
        /// secondary view, publication, which differs from the other dispatchers, where workflow
        /// comes first. Nodes no sub-designer claims get this designer's own menu.
        /// </summary>
        public void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            if (aNode == null)
                return;
            if (this.rdtm.IsManagerObject(aNode))
            {
                this.rdtm.FillContextMenu(aMenu, aNode);
            }
            else if (this.ctm.IsManagerObject(aNode))
            {
                this.ctm.FillContextMenu(aMenu, aNode);

                // A class shown under a survey keeps its menu but loses delete. This matches
                // CanCreateDeleteEntry, and the survey's delete removes its classes instead.
                if (aNode.Tag is AlfaClass)
                {
                    var item = aMenu.Find(i => i.Command == "CmDelete");
                    if (item != null)
                    {
                        item.Enabled = false;
                    }
                }
            }
            else if (this.pmtm.IsManagerObject(aNode))
            {
                this.pmtm.FillContextMenu(aMenu, aNode);
            }
            else if (this.wftm.IsManagerObject(aNode))
            {
                wftm.FillContextMenu(aMenu, aNode);
            }
            else if (aNode.Tag is SecondaryViewDef)
            {
                this.pmtm.FillContextMenu(aMenu, aNode);
            }
            else if (aNode.Tag is AlfaPublicationDef)
            {
                this.pdtm.FillContextMenu(aMenu, aNode);
            }
            else
            {
                // Root, survey and folder nodes get the object menu, then cut, copy, paste and
                // delete items where allowed. Each item's Enabled value is then set from the
                // selected node.
                this.FillObjectContextMenu(aMenu, aNode);
                if (CanCreateCutEntry(aNode))
                {
                    WebDesignerMenuItem cutItem = aMenu.CreateCutItem();
                    CeCut(cutItem);
                }
                if (CanCreateCopyEntry(aNode))
                {
                    WebDesignerMenuItem copyItem = aMenu.CreateCopyItem();
                    CeCopy(copyItem);
                }
                if (CanCreatePasteEntry(aNode))
                {
                    WebDesignerMenuItem pasteItem = aMenu.CreatePasteItem();
                    CePaste(pasteItem);
                }
                if (CanCreateDeleteEntry(aNode))
                {
                    WebDesignerMenuItem deleteItem = aMenu.CreateDeleteItem();
                    CeDelete(deleteItem);
                }
                // The navigation entries are added last in this branch only.
                aMenu.CreateNavigationMenu();
            }
        }

        private void CeCut(WebDesignerMenuItem anItem)
        {
            anItem.Enabled = false;
            AlfaExplNode node = this.SelectedNode;
            if (node == null || node.Tag == null)
            {
                return;
            }
            if (this.rdtm.IsManagerObject(node))
            {
                this.rdtm.CeCut(anItem);
            }
            else if (this.ctm.IsManagerObject(node))
            {
                this.ctm.CeCut(anItem);
            }
            else if (this.pmtm.IsManagerObject(node))
            {
                pmtm.CeDelete(anItem);
            }
            else if (this.wftm.IsManagerObject(node))
            {
                anItem.Enabled = true;
            }
            else if (node.Tag is SecondaryViewDef)
            {
                this.pmtm.CeDelete(anItem);
            }
            else if (node.Tag is AlfaPublicationDef)
            {
                this.pdtm.CeDelete(anItem);
            }
            anItem.Enabled = false;
        }

        /// <summary>
        /// Copy starts disabled. Report, workflow and publication nodes are enabled here, and the
        /// class and PM designers decide for their own nodes. A missing node or tag leaves the item
        /// disabled.
        /// </summary>
        private void CeCopy(WebDesignerMenuItem anItem)
        {
            anItem.Enabled = false;
            AlfaExplNode node = this.SelectedNode;
            if (node == null || node.Tag == null)
            {
                return;
            }
            if (this.rdtm.IsManagerObject(node))
            {
                anItem.Enabled = true;
            }
            else if (this.ctm.IsManagerObject(node))
            {
                this.ctm.CeCopy(anItem);
            }
            else if (this.pmtm.IsManagerObject(node))
            {
                pmtm.CeCopy(anItem);
            }
            else if (this.wftm.IsManagerObject(node))
            {
                anItem.Enabled = true;
            }
            else if (node.Tag is SecondaryViewDef)
            {
                this.pmtm.CeCopy(anItem);
            }
            else if (node.Tag is AlfaPublicationDef)
            {
                anItem.Enabled = true;
            }
        }

        private void CePaste(WebDesignerMenuItem anItem)
        {
            anItem.Enabled = false;
            // An empty or whitespace clipboard disables paste before any node is looked at.
            if (string.IsNullOrWhiteSpace(ModelSource.ExpandManager.Clipboard))
            {
                return;
            }
            AlfaExplNode node = this.SelectedNode;
            if (node == null || node.Tag == null)
            {
                return;
            }
            if (this.rdtm.IsManagerObject(node))
            {
                this.rdtm.CePaste(anItem);
            }
            else if (this.ctm.IsManagerObject(node))
            {
                this.ctm.CePaste(anItem);
            }
            else if (this.pmtm.IsManagerObject(node))
            {
                pmtm.CePaste(anItem);
            }
            else if (this.wftm.IsManagerObject(node))
            {
                anItem.Enabled = true;
            }
            else if (node.Tag is SecondaryViewDef)
            {
                this.pmtm.CePaste(anItem);
            }
            else if (node.Tag is AlfaPublicationDef)
            {
                this.pdtm.CePaste(anItem);
            }
        }

        /// <summary>
        /// Delete starts disabled. A survey tag enables it here, and any sub-designer that claims
        /// the node may still change that in the chain that follows.
        /// </summary>
        private void CeDelete(WebDesignerMenuItem anItem)
        {
            anItem.Enabled = false;
            AlfaExplNode node = this.SelectedNode;
            if (node == null || node.Tag == null)
            {
                return;
            }
            if (node.Tag is Survey)
            {
                anItem.Enabled = true;
            }
            if (this.rdtm.IsManagerObject(node))
            {
                this.rdtm.CeDelete(anItem);
            }
            else if (ctm.IsManagerObject(node))
            {
                this.ctm.CeDelete(anItem);
            }
            else if (pmtm.IsManagerObject(node))
            {
                pmtm.CeDelete(anItem);
            }
            else if (this.wftm.IsManagerObject(node))
            {
                anItem.Enabled = true;
            }
            else if (node.Tag is SecondaryViewDef)
            {
                this.pmtm.CeDelete(anItem);
            }
            else if (node.Tag is AlfaPublicationDef)
            {
                this.pdtm.CeDelete(anItem);
            }
        }

        /// <summary>
        /// Adds the creation items for folder and survey nodes. Other nodes go to their
        /// sub-designer, whose SelectedNode is set first so that its handlers act on this node.
        /// </summary>
        public void FillObjectContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            var parentNode = aNode.Parent;

            // Only the Surveys folder offers New Survey. The outer root node is built with HasMenu
            // false.
            if (aNode == this.rootNode)
            {
                aMenu.AddItem(Tr.Translate("New Survey"), "CmAddSurvey");
                aMenu.AddSeparator();
            }

            else if (aNode.Tag is Survey)
            {
                // Each command name here matches a handler method in this class: CmAddEnum,
                // CmAddEditor, CmAddWizard, CmAddObjectView, CmAddClassSettings, CmAddWorkflow,
                // CmAddReport, CmGenerateEditor and CmAddSurveyAsCopy.
                Survey sur = (Survey)aNode.Tag;
                aMenu.AddItem(Tr.Translate("New Enum"), "CmAddEnum");
                aMenu.AddItem(Tr.Translate("New Editor"), "CmAddEditor");
                aMenu.AddItem(Tr.Translate("New Wizard"), "CmAddWizard");
                aMenu.AddItem(Tr.Translate("New Object View"), "CmAddObjectView");
                // The trailing "..." marks the one item here that opens a dialog first:
                // PreprocessEvent shows PM_Single_Selector for it.
                aMenu.AddItem(Tr.Translate("New Class Settings") + "...", "CmAddClassSettings");
                aMenu.AddItem(Tr.Translate("New Workflow"), "CmAddWorkflow");
                aMenu.AddItem(Tr.Translate("New Report"), "CmAddReport");
                aMenu.AddSeparator();
                aMenu.AddItem(Tr.Translate("Generate Editor"), "CmGenerateEditor");
                aMenu.AddSeparator();
                aMenu.AddItem(Tr.Translate("New Survey As Copy"), "CmAddSurveyAsCopy");
                aMenu.AddSeparator();
            }
            else if (this.wftm.IsManagerObject(aNode))
            {
                wftm.SelectedNode = aNode;
                this.wftm.FillObjectContextMenu(aMenu, aNode);
            }
            else if (this.rdtm.IsManagerObject(aNode))
            {
                this.rdtm.SelectedNode = aNode;
                this.rdtm.FillObjectContextMenu(aMenu, aNode);
            }
            else if (ctm.IsManagerObject(aNode))
            {
                ctm.SelectedNode = aNode;
                ctm.FillObjectContextMenu(aMenu, aNode);
            }
            else if (pmtm.IsManagerObject(aNode) || aNode.Tag is SecondaryViewDef)
            {
                pmtm.SelectedNode = aNode;
                pmtm.FillObjectContextMenu(aMenu, aNode);
            }
            else if (aNode.Tag is AlfaPublicationDef)
            {
                pdtm.SelectedNode = aNode;
                this.pdtm.FillObjectContextMenu(aMenu, aNode);
            }
        }

        /// <summary>
        /// Walks up from aNode itself to the first tag of the given type or one of its subclasses,
        /// and returns null after the topmost node. aNode must not be null.
        /// </summary>
        private PrideRen.AlfaExplNode GetCurrentTypeNode(AlfaExplNode aNode, System.Type aType)
        {
            while (true)
            {
                if (aNode.Tag != null)
                {
                    System.Type type = aNode.Tag.GetType();
                    if (type.Equals(aType) || type.IsSubclassOf(aType))
                        return aNode;
                }
                if (aNode.Parent == null)
                {
                    return null;
                }
                aNode = (AlfaExplNode)aNode.Parent;
            }
        }

        /// <summary>
        /// Gives the survey that encloses any node in its subtree, so survey commands also work
        /// when a child node is selected.
        /// </summary>
        private Survey GetCurrentSurvey(AlfaExplNode aNode)
        {
            AlfaExplNode foundNode = this.GetCurrentTypeNode(aNode, typeof(AlfaCore.Survey));
            if (foundNode != null)
            {
                return (AlfaCore.Survey)foundNode.Tag;
            }
            return null;
        }

        #endregion

        #region Implementation of events

        /// <summary>
        /// Builds an editor for the enclosing survey's base class and registers it twice: in the
        /// view manager's EditViews and in the survey's EditViews. A selected node with no
        /// enclosing survey, or a survey without a base class, does nothing.
        /// </summary>
        protected void CmGenerateEditor(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = this.SelectedNode;
                if (node == null) return;
                Survey sur = this.GetCurrentSurvey(node);
                if (sur == null || sur.BaseClass == null) return;
                AlfaPropertyArray properties;
                // In design-light mode only public global properties are used, and a class without
                // any sets an error and stops. Otherwise every global property is included.
                if (IsDesignLightMode)
                {
                    properties = sur.BaseClass.GetGlobalProperties(QuanoLix.AlfaAccessibility.Public);

                    if (properties.Count == 0)
                    {
                        state.Error = string.Format(Tr.Translate("There are no public properties in class {0}."), sur.BaseClass.Name);
                        return;
                    }
                }
                else
                {
                    properties = sur.BaseClass.GlobalProperties;
                }

                AlfaViewDef editDef = ms.ViewManager.GenerateEditor(sur.BaseClass, properties);
                this.ms.ViewManager.EditViews.Add(editDef);
                // Accessibility and visibility are set before PropagateDesignLightInfo runs.
                if (IsDesignLightMode)
                {
                    editDef.Accessibility = QuanoLix.AlfaAccessibility.Public;
                    editDef.Visibility = QuanoLix.Visibility.Visible;
                }
                editDef.PropagateDesignLightInfo();
                editDef.Changed = true;
                // The SystemTag links the editor to its survey by tech name.
                editDef.TechInfo.SystemTag = sur.TechName;
                sur.EditViews.Add(editDef);
                // The editor node is created under the selected node, which may be a child of the
                // survey rather than the survey node itself.
                this.pmtm.CreateEditViewNode(node, editDef, editDef);
                this.SetChanges(editDef);
                this.PrepareTreeUpdate(node, editDef);
            }
            catch (Exception exc)
            {
                // Only the message is kept here, unlike the handlers that call state.SetError.
                state.Error = exc.Message;
            }
        }

        /// <summary>
        /// Same steps as CmGenerateEditor, but with an empty property list, so the editor starts
        /// blank and there is no public-property check.
        /// </summary>
        protected void CmAddEditor(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = this.SelectedNode;
                if (node == null) return;
                Survey sur = this.GetCurrentSurvey(node);
                if (sur == null || sur.BaseClass == null) return;
                AlfaPropertyArray properties = new AlfaPropertyArray();
                AlfaViewDef editDef = ms.ViewManager.GenerateEditor(sur.BaseClass, properties);
                this.ms.ViewManager.EditViews.Add(editDef);
                if (IsDesignLightMode)
                {
                    editDef.Accessibility = QuanoLix.AlfaAccessibility.Public;
                    editDef.Visibility = QuanoLix.Visibility.Visible;
                }
                editDef.PropagateDesignLightInfo();
                editDef.Changed = true;
                editDef.TechInfo.SystemTag = sur.TechName;
                sur.EditViews.Add(editDef);
                this.pmtm.CreateEditViewNode(node, editDef, editDef);
                this.SetChanges(editDef);
                this.PrepareTreeUpdate(node, editDef);
            }
            catch (Exception exc)
            {
                state.Error = exc.Message;
            }
        }

        /// <summary>
        /// Workflow nodes are cut as a copy followed by a delete through the workflow designer, and
        /// other claimed nodes use their designer's CmCut. The finally block refreshes the state
        /// node, records changes and scrolls the selection into view, even on these early returns.
        /// No catch is present, so exceptions continue after the finally.
        /// </summary>
        public void CmCut(PresentationEvent ev)
        {
            state.Clear();
            AlfaExplNode node = this.SelectedNode;
            if (node == null || node.Tag == null)
            {
                return;
            }
            try
            {
                if (wftm.IsManagerObject(node))
                {
                    wftm.CmCopy(ev);
                    wftm.CmDelete(ev);
                    return;
                }
                else if (this.rdtm.IsManagerObject(node))
                {
                    this.rdtm.CmCut(ev);
                    return;
                }
                else if (this.ctm.IsManagerObject(node))
                {
                    this.ctm.CmCut(ev);
                    return;
                }
                else if (this.pmtm.IsManagerObject(node) || node.Tag is SecondaryViewDef)
                {
                    pmtm.CmCut(ev);
                    return;
                }
                else if (node.Tag is AlfaPublicationDef)
                {
                    this.pdtm.CmCut(ev);
                    return;
                }

            }
            finally
            {
                if (this.SelectedNode != null)
                {
                    state.Node = this.SelectedNode;
                    SetChanges(null);
                    this.SelectedNode.EnsureVisible();
                }
            }

            // Nodes no sub-designer claims, such as a survey, fall through to this class's own
            // copy then delete. The finally block above has already run by this point.
            this.CmCopy(ev);
            this.CmDelete(ev);
        }

        public bool CanCreateCutEntry(AlfaExplNode aNode)
        {
            // The root folder, surveys and classes can never be cut. Any other node gets
            // IsDesignMode as the result.
            if (aNode == this.rootNode) return false;
            else if (aNode.Tag is Survey || aNode.Tag is AlfaClass) return false;
            if (this.rdtm.IsManagerObject(aNode))
            {
                this.rdtm.CanCreateCutEntry(aNode);
            }
            if (this.ctm.IsManagerObject(aNode))
            {
                this.ctm.CanCreateCutEntry(aNode);
            }
            if (pmtm.IsManagerObject(aNode) || aNode.Tag is SecondaryViewDef)
            {
                this.pmtm.CanCreateCutEntry(aNode);
            }
            if (this.wftm.IsManagerObject(aNode))
            {
                this.wftm.CanCreateCutEntry(aNode);
            }
            if (aNode.Tag is AlfaPublicationDef)
            {
                this.pdtm.CanCreateCutEntry(aNode);
            }
            return this.IsDesignMode;
        }

        /// <summary>
        /// The root folder, surveys and classes cannot be copied. Claimed nodes ask their designer
        /// in the order report, class, PM (or secondary view), publication, workflow. Folder nodes
        /// get IsDesignMode.
        /// </summary>
        public bool CanCreateCopyEntry(AlfaExplNode aNode)
        {
            bool bRet = false;
            if (aNode == this.rootNode) return false;
            else if (aNode.Tag is Survey || aNode.Tag is AlfaClass)
            {
                return false;
            }
            else if (this.rdtm.IsManagerObject(aNode))
            {
                bRet = this.rdtm.CanCreateCopyEntry(aNode);
            }
            else if (this.ctm.IsManagerObject(aNode))
            {
                bRet = this.ctm.CanCreateCopyEntry(aNode);
            }
            else if (this.pmtm.IsManagerObject(aNode) || aNode.Tag is SecondaryViewDef)
            {
                bRet = this.pmtm.CanCreateCopyEntry(aNode);
            }
            else if (aNode.Tag is AlfaPublicationDef)
            {
                bRet = this.pdtm.CanCreateCopyEntry(aNode);
            }
            else if (this.wftm.IsManagerObject(aNode))
            {
                bRet = this.wftm.CanCreateCopyEntry(aNode);
            }
            else
            {
                bRet = this.IsDesignMode;
            }
            return bRet;
        }

        /// <summary>
        /// Unlike copy and cut, a survey can be deleted: CmDelete removes it with its members.
        /// Classes cannot be deleted on their own.
        /// </summary>
        public bool CanCreateDeleteEntry(AlfaExplNode aNode)
        {
            bool bRet = false;
            if (aNode == this.rootNode) return false;
            else if (aNode.Tag is AlfaClass)
            {
                return false;
            }
            else if (aNode.Tag is Survey)
            {
                return true;
            }
            else if (this.rdtm.IsManagerObject(aNode))
            {
                bRet = this.rdtm.CanCreateDeleteEntry(aNode);
            }
            else if (this.ctm.IsManagerObject(aNode))
            {
                bRet = this.ctm.CanCreateDeleteEntry(aNode);
            }
            else if (this.pmtm.IsManagerObject(aNode) || aNode.Tag is SecondaryViewDef)
            {
                bRet = this.pmtm.CanCreateDeleteEntry(aNode);
            }
            else if (aNode.Tag is AlfaPublicationDef)
            {
                bRet = this.pdtm.CanCreateDeleteEntry(aNode);
            }
            else if (this.wftm.IsManagerObject(aNode))
            {
                bRet = this.wftm.CanCreateDeleteEntry(aNode);
            }
            else
            {
                bRet = this.IsDesignMode;
            }
            return bRet;
        }

        /// <summary>
        /// The same rules as copy: the root folder, surveys and classes refuse paste, and every
        /// other node follows its designer or IsDesignMode.
        /// </summary>
        public bool CanCreatePasteEntry(AlfaExplNode aNode)
        {
            bool bRet = false;
            if (aNode == this.rootNode) return false;
            else if (aNode.Tag is Survey || aNode.Tag is AlfaClass)
            {
                return false;
            }
            else if (this.rdtm.IsManagerObject(aNode))
            {
                bRet = this.rdtm.CanCreatePasteEntry(aNode);
            }
            else if (this.ctm.IsManagerObject(aNode))
            {
                bRet = this.ctm.CanCreatePasteEntry(aNode);
            }
            else if (this.pmtm.IsManagerObject(aNode) || aNode.Tag is SecondaryViewDef)
            {
                bRet = this.pmtm.CanCreatePasteEntry(aNode);
            }
            else if (aNode.Tag is AlfaPublicationDef)
            {
                bRet = this.pdtm.CanCreatePasteEntry(aNode);
            }
            else if (this.wftm.IsManagerObject(aNode))
            {
                bRet = this.wftm.CanCreatePasteEntry(aNode);
            }
            else
            {
                bRet = this.IsDesignMode;
            }
            return bRet;
        }

        /// <summary>
        /// Returns the confirmation text for a command, and an empty string means no prompt.
        /// </summary>
        public override string GetCommandPrompt(string aCmd)
        {
            // Only these commands are forwarded to a sub-designer for a prompt. Any other command,
            // apart from the two file commands, gets no prompt.
            List<string> designerCommands = new List<string>(new string[] { "CmSetStateToPlan","CmSetStateToActive",
                "CmSetStateToRetired","CmPaste","CmDelete","CmCut","CmSetSelectorVisible","CmSetSelectorNotVisible",
                "CmResetWizardConfiguration", "CmEmptyInstanceTable","CmDeactivateInstanceTranslation" });
            // This guard runs first, so even the merge and replace prompts appear only while a
            // node with a tag is selected.
            if (this.SelectedNode == null || this.SelectedNode.Tag == null)
                return "";
            AlfaExplNode node = this.SelectedNode;
            var parentNode = node.Parent;
            if (aCmd == "CmMergeSurveysFromFile")
            {
                return Tr.Translate("Are you sure that you want to merge the surveys?");
            }
            else if (aCmd == "CmReplaceSurveysFromFile")
            {
                return Tr.Translate("Are you sure that you want to replace all surveys?");
            }
            else if (designerCommands.Contains(aCmd))
            {
                // The designer that claims the node writes its own prompt.
                if (wftm.IsManagerObject(node))
                {
                    return wftm.GetCommandPrompt(aCmd);
                }
                else if (this.rdtm.IsManagerObject(node))
                {
                    return this.rdtm.GetCommandPrompt(aCmd);
                }
                else if (ctm.IsManagerObject(node))
                {
                    return ctm.GetCommandPrompt(aCmd);
                }
                else if (pmtm.IsManagerObject(node) || node.Tag is SecondaryViewDef)
                {
                    return pmtm.GetCommandPrompt(aCmd);
                }
                else if (node.Tag is AlfaPublicationDef)
                {
                    return pdtm.GetCommandPrompt(aCmd);
                }
                else
                {
                    // For survey and folder nodes inside a survey, only CmDelete asks for
                    // confirmation.
                    Survey sur = this.GetCurrentSurvey(node);
                    if (sur == null) return "";
                    if (aCmd == "CmDelete")
                    {
                        return Tr.Translate("Would you like to delete the survey and all related objects from the database?");
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// True only when the Surveys folder itself, compared by reference, is the selected node.
        /// </summary>
        public bool IsRootSelected()
        {
            return this.SelectedNode != null && this.rootNode != null && this.rootNode == this.SelectedNode;
        }

        /// <summary>
        /// Claimed nodes are deleted by their designer. For other nodes, the enclosing survey and
        /// everything registered with it are removed from the metamodel, view manager, workflow
        /// manager and publication manager. The tree node is then removed and its parent selected.
        /// </summary>
        public void CmDelete(PresentationEvent ev)
        {
            state.Clear();
            if (SelectedNode == null || SelectedNode.Tag == null)
            {
                return;
            }
            try
            {
                AlfaExplNode node = this.SelectedNode;
                if (node == null) return;
                AlfaExplNode parentNode = node.Parent as AlfaExplNode;
                if (wftm.IsManagerObject(node))
                {
                    wftm.CmDelete(ev);
                }
                else if (this.rdtm.IsManagerObject(node))
                {
                    this.rdtm.CmDelete(ev);
                }
                else if (this.ctm.IsManagerObject(node))
                {
                    this.ctm.CmDelete(ev);
                }
                else if (this.pmtm.IsManagerObject(node) || node.Tag is SecondaryViewDef)
                {
                    pmtm.CmDelete(ev);
                }
                else if (node.Tag is AlfaPublicationDef)
                {
                    this.pdtm.CmDelete(ev);
                }
                else
                {
                    Survey sur = this.GetCurrentSurvey(node);
                    if (sur == null) return;
                    // Taking the survey out of srvArray comes first. The node is removed only
                    // after every member has been unregistered.
                    this.srvArray.RemoveObject(sur);
                    AlfaViewManager viewManager = ms.ViewManager;
                    // Each class is deleted from the metamodel and from the view manager, and
                    // ExpandManager is flagged as changed.
                    for (int i = 0; i < sur.Classes.Count; i++)
                    {
                        AlfaClass cl = sur.Classes[i];
                        this.MMManager.DeleteClass(cl.Name);
                        this.ms.ExpandManager.Changed = true;
                        viewManager.DeleteClass(cl.Name);
                    }
                    for (int i = 0; i < sur.Enums.Count; i++)
                    {
                        AlfaCore.AlfaEnum enm = sur.Enums[i];
                        this.MMManager.DeleteEnum(enm.Name);
                        this.ms.ExpandManager.Changed = true;
                    }
                    // Views, class settings, wizards and object views are removed both from their
                    // typed list and through RemoveObject.
                    for (int i = 0; i < sur.EditViews.Count; i++)
                    {
                        AlfaViewDef view = sur.EditViews[i];
                        viewManager.EditViews.Remove(view);
                        viewManager.RemoveObject(view);
                    }
                    for (int i = 0; i < sur.ClassSettingsArray.Count; i++)
                    {
                        AlfaClassSettings yourClass = sur.ClassSettingsArray[i];
                        viewManager.ClassSettingsArray.RemoveObject(yourClass);
                        viewManager.RemoveObject(yourClass);
                    }
                    for (int i = 0; i < sur.Wizards.Count; i++)
                    {
                        AlfaWizardDef wiz = sur.Wizards[i];
                        viewManager.Wizards.RemoveObject(wiz);
                        viewManager.RemoveObject(wiz);
                    }
                    for (int i = 0; i < sur.WorkflowTemplates.Count; i++)
                    {
                        AlfaWorkflowTemplate wt = sur.WorkflowTemplates[i];
                        ms.WorkflowManager.RemoveObject(wt);
                    }
                    for (int i = 0; i < sur.ObjectViews.Count; i++)
                    {
                        AlfaObjectViewDef view = sur.ObjectViews[i];
                        viewManager.ObjectViews.RemoveObject(view);
                        viewManager.RemoveObject(view);
                    }
                    for (short i = 0; i < sur.Publications.Count; i++)
                    {
                        AlfaCore.AlfaPublicationDef pub = sur.Publications[i];
                        this.ms.PublicationManager.RemovePublication(pub);
                    }
                    // The parent node is captured before removal so that the selection can move to
                    // it.
                    node.Remove();
                    this.SelectNode(parentNode);
                }
                // Whichever branch ran, the state is pointed at the current selection and changes
                // are recorded.
                if (this.SelectedNode != null)
                {
                    state.Node = this.SelectedNode;
                    SetChanges(null);
                    this.SelectedNode.EnsureVisible();
                }
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// The fallback path serializes the node's tag as UTF-8 XML into ExpandManager.Clipboard.
        /// Tags that are not ITorlafenXmlSerializable are left out of the clipboard without any
        /// error.
        /// </summary>
        internal void CmCopy(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaExplNode node = this.SelectedNode;
                if (node == null)
                {
                    return;
                }
                if (wftm.IsManagerObject(node))
                {
                    wftm.CmCopy(ev);
                    return;
                }
                if (this.rdtm.IsManagerObject(node))
                {
                    this.rdtm.CmCopy(ev);
                    return;
                }
                if (this.ctm.IsManagerObject(node))
                {
                    this.ctm.CmCopy(ev);
                    return;
                }
                if (this.pmtm.IsManagerObject(node) || node.Tag is SecondaryViewDef)
                {
                    pmtm.CmCopy(ev);
                    return;
                }
                if (node.Tag is AlfaPublicationDef)
                {
                    this.pdtm.CmCopy(ev);
                    return;
                }
                // A tag that no sub-designer claims and that cannot serialize itself leaves the
                // clipboard unchanged.
                if (node.Tag is IAlfaXmlSerializable)
                {
                    // Inside this block the local MemoryStream named ms hides the field of the
                    // same name, which is why the clipboard write below goes through this.ms.
                    MemoryStream ms = new MemoryStream(1024);
                    AlfaXmlWriter xw = new AlfaXmlWriter(ms, System.Text.Encoding.UTF8);

                    xw.WriteStartDocument();
                    ((IAlfaXmlSerializable)node.Tag).WriteXml(xw);
                    xw.WriteEndDocument();
                    xw.Flush();
                    // The writer leaves the stream at its end. Without rewinding, ReadToEnd would
                    // return an empty string.
                    ms.Position = 0;
                    StreamReader sr = new StreamReader(ms, System.Text.Encoding.UTF8);
                    string xmlStr = sr.ReadToEnd();
                    // The text has already been read, so closing the writer here does not affect
                    // xmlStr.
                    xw.Close();
                    this.ms.ExpandManager.Clipboard = xmlStr;
                }
            }
            catch (Exception exc)
            {
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Passes paste to the designer that claims the target node, and keeps the target's own
        /// SystemTag intact.
        /// </summary>
        internal void CmPaste(PresentationEvent ev)
        {
            state.Clear();
            AlfaExplNode node = this.SelectedNode;
            if (node == null)
            {
                return;
            }
            string xmlStr = this.ms.ExpandManager.Clipboard;
            // An empty clipboard gives an information message, not an error.
            if (string.IsNullOrWhiteSpace(xmlStr))
            {
                state.InfoMessage = Tr.Translate("Clipboard is empty");
                return;
            }
            try
            {
                // origTag is written back only when the tag implements IIxviDexInfo, because
                // techInfo stays null otherwise.
                IIxviDexInfo techInfo = null;
                string origTag = "";
                if (node.Tag is IIxviDexInfo)
                {
                    techInfo = (IIxviDexInfo)node.Tag;
                    origTag = techInfo.TechInfo.SystemTag;
                }
                // Each branch restores the saved SystemTag after the delegate's paste, so the
                // target keeps its tag whatever the pasted content carried.
                if (wftm.IsManagerObject(node))
                {
                    wftm.CmPaste(ev);
                    if (techInfo != null)
                    {
                        techInfo.TechInfo.SystemTag = origTag;
                    }
                    return;
                }
                if (this.rdtm.IsManagerObject(node))
                {
                    this.rdtm.CmPaste(ev);
                    if (techInfo != null)
                    {
                        techInfo.TechInfo.SystemTag = origTag;
                    }
                    return;
                }
                if (this.ctm.IsManagerObject(node))
                {
                    this.ctm.CmPaste(ev);
                    if (techInfo != null)
                    {
                        techInfo.TechInfo.SystemTag = origTag;
                    }
                    return;
                }
                if (this.pmtm.IsManagerObject(node) || node.Tag is SecondaryViewDef)
                {
                    pmtm.CmPaste(ev);
                    if (techInfo != null)
                    {
                        techInfo.TechInfo.SystemTag = origTag;
                    }
                    return;
                }
                if (node.Tag is AlfaPublicationDef)
                {
                    this.pdtm.CmPaste(ev);
                    if (techInfo != null)
                    {
                        techInfo.TechInfo.SystemTag = origTag;
                    }
                    return;
                }

                // For nodes no designer claims, the clipboard text is written into a UTF-8 memory
                // stream, rewound, and an XmlTextReader is opened on it. The stream is closed in
                // the finally block.
                MemoryStream strm = null;
                try
                {
                    strm = new MemoryStream(1024);
                    StreamWriter sw = new StreamWriter(strm, System.Text.Encoding.UTF8);
                    sw.Write(xmlStr);
                    sw.Flush();
                    strm.Position = 0;

                    XmlTextReader xreader = new XmlTextReader(strm);
                }
                catch (Exception exc)
                {
                    // Errors are wrapped in AlfaSolutionException unless they already are one, as
                    // in the other handlers.
                    if (!(exc is AlfaSolutionException))
                        exc = new AlfaSolutionException(exc);
                    state.SetError(exc);
                }
                finally
                {
                    if (strm != null) strm.Close();
                }
            }
            finally
            {
                // The outer finally refreshes state after every branch, including the early
                // returns.
                if (this.SelectedNode != null)
                {
                    state.Node = this.SelectedNode;
                    SetChanges(null);
                    this.SelectedNode.EnsureVisible();
                }
            }
        }

        /// <summary>
        /// The Cm*Add* handlers below share one pattern. Find the enclosing survey and require its
        /// base class, create the object, mark it changed, tag it with the survey's TechName, add
        /// it to the survey's list, add its node under the selected node with the object as
        /// selection, then record changes and refresh the tree.
        /// </summary>
        protected void CmAddReport(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = this.SelectedNode;
                if (node == null) return;
                Survey sur = this.GetCurrentSurvey(this.SelectedNode);
                if (sur == null || sur.BaseClass == null) return;
                // "Report" is the name template handed to the report designer.
                AlfaReport repDef = this.rdtm.CreateReport("Report");
                repDef.Changed = true;
                repDef.TechInfo.SystemTag = sur.TechName;
                sur.Reports.Add(repDef);
                this.rdtm.CreateReportNode(node, repDef, repDef);
                this.SetChanges(repDef);
                this.PrepareTreeUpdate(node, repDef);
            }
            catch (Exception exc)
            {
                if (!(exc is AlfaSolutionException))
                    exc = new AlfaSolutionException(exc);
                state.SetError(exc);
            }
        }


        protected void CmAddWorkflow(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = this.SelectedNode;
                if (node == null) return;
                Survey sur = this.GetCurrentSurvey(this.SelectedNode);
                if (sur == null || sur.BaseClass == null) return;
                AlfaWorkflowTemplate wfTemplate = this.wftm.CreateWorkflowTemplate("Workflow");
                wfTemplate.Changed = true;
                wfTemplate.TechInfo.SystemTag = sur.TechName;
                sur.WorkflowTemplates.Add(wfTemplate);
                this.wftm.CreateWorkflowTemplateNode(node, wfTemplate, wfTemplate);
                this.SetChanges(wfTemplate);
                this.PrepareTreeUpdate(node, wfTemplate);

            }
            catch (Exception exc)
            {
                if (!(exc is AlfaSolutionException))
                    exc = new AlfaSolutionException(exc);
                state.SetError(exc);
            }
        }

        /// <summary>
        /// The object view is bound to the survey's base class. It also gets a fixed profile and is
        /// not cached, and in design-light mode it is made public and visible.
        /// </summary>
        protected void CmAddObjectView(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = this.SelectedNode;
                if (node == null)
                {
                    return;
                }
                Survey sur = this.GetCurrentSurvey(this.SelectedNode);
                if (sur == null || sur.BaseClass == null) return;
                AlfaObjectViewDef objDef = this.pmtm.CreateObjectView(sur.BaseClass.Name, "");
                objDef.CachedDef = false;
                objDef.Changed = true;
                objDef.TechInfo.SystemTag = sur.TechName;
                objDef.Profile = "Generic_NoReviewNotify_Profile";
                if (IsDesignLightMode)
                {
                    objDef.Accessibility = QuanoLix.AlfaAccessibility.Public;
                    objDef.Visibility = QuanoLix.Visibility.Visible;
                }
                sur.ObjectViews.Add(objDef);
                this.pmtm.CreateObjectViewNode(node, objDef, objDef);
                this.SetChanges(objDef);
                this.PrepareTreeUpdate(node, objDef);

            }
            catch (Exception exc)
            {
                if (!(exc is AlfaSolutionException))
                    exc = new AlfaSolutionException(exc);
                state.SetError(exc);
            }
        }

        /// <summary>
        /// A wizard is bound to the survey's base class the same way object views are.
        /// </summary>
        protected void CmAddWizard(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = this.SelectedNode;
                if (node == null) return;
                Survey sur = this.GetCurrentSurvey(this.SelectedNode);
                if (sur == null || sur.BaseClass == null) return;
                AlfaWizardDef wizDef = this.pmtm.CreateWizard(sur.BaseClass.Name, "");
                wizDef.CachedDef = false;
                wizDef.Changed = true;
                wizDef.TechInfo.SystemTag = sur.TechName;
                if (IsDesignLightMode)
                {
                    wizDef.Accessibility = QuanoLix.AlfaAccessibility.Public;
                    wizDef.Visibility = QuanoLix.Visibility.Visible;
                }
                sur.Wizards.Add(wizDef);
                this.pmtm.CreateWizardNode(node, wizDef, wizDef);
                this.SetChanges(wizDef);
                this.PrepareTreeUpdate(node, wizDef);

            }
            catch (Exception exc)
            {
                if (!(exc is AlfaSolutionException))
                    exc = new AlfaSolutionException(exc);
                state.SetError(exc);
            }
        }

        /// <summary>
        /// The enum name comes from CreateNewEnum, so a second enum added to a model that already
        /// has "NewEnum" becomes "NewEnum_1".
        /// </summary>
        protected void CmAddEnum(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = this.SelectedNode;
                if (node == null) return;
                Survey sur = this.GetCurrentSurvey(this.SelectedNode);
                if (sur == null || sur.BaseClass == null) return;
                AlfaCore.AlfaEnum enumDef = this.CreateNewEnum("NewEnum");
                enumDef.Changed = true;
                enumDef.TechInfo.SystemTag = sur.TechName;
                sur.Enums.Add(enumDef);
                this.ctm.CreateEnumNode(node, enumDef, enumDef);
                this.SetChanges(enumDef);
                this.PrepareTreeUpdate(node, enumDef);

            }
            catch (Exception exc)
            {
                if (!(exc is AlfaSolutionException))
                    exc = new AlfaSolutionException(exc);
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Uses the class chosen in PM_Single_Selector, read back from "String". An empty choice or
        /// a null result from the PM designer adds nothing.
        /// </summary>
        protected void CmAddClassSettings(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = this.SelectedNode;
                if (node == null) return;
                Survey sur = this.GetCurrentSurvey(this.SelectedNode);
                if (sur == null || sur.BaseClass == null) return;
                AlfaViewManager viewManager = ModelSource.ViewManager;
                string className = ModelSource.Context.GetStrValue(tmpInstance, "String");
                if (string.IsNullOrWhiteSpace(className))
                {
                    return;
                }
                AlfaClassSettings classSettings = this.pmtm.CreateClassSettings(className);
                if (classSettings == null)
                {
                    return;
                }
                classSettings.CachedDef = false;
                classSettings.Changed = true;
                classSettings.TechInfo.SystemTag = sur.TechName;
                // Here the node is created before the settings are added to the survey, the
                // reverse of the other add handlers.
                this.pmtm.CreateClassSettingsNode(node, classSettings, classSettings);
                sur.ClassSettingsArray.Add(classSettings);
                this.SetChanges(classSettings);
                this.PrepareTreeUpdate(node, classSettings);

            }
            catch (Exception exc)
            {
                if (!(exc is AlfaSolutionException))
                    exc = new AlfaSolutionException(exc);
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Runs after a command to bring survey lists and the selection back in line with the tree.
        /// aSelectedNode is the node the command acted on.
        /// </summary>
        public void RefreshTreeNodes(PresentationEvent ev, AlfaExplNode aSelectedNode)
        {
            AlfaExplNode node = this.SelectedNode;
            if (node == null)
            {
                return;
            }
            if (node != this.rootNode)
            {
                if (node.Tag is Survey)
                {
                    // After a delete or cut while a survey is selected, the removed object's tag
                    // is taken out of the matching survey list: enums, wizards, reports, workflow
                    // templates, class settings or object views.
                    if (ev.XmlAttributes != null && (ev.XmlAttributes["cmd"] == "CmDelete" || ev.XmlAttributes["cmd"] == "CmCut") &&
                        aSelectedNode != null)
                    {
                        Survey sur = (Survey)node.Tag;
                        if (aSelectedNode.Tag is AlfaEnum)
                        {
                            sur.Enums.Remove((AlfaEnum)aSelectedNode.Tag);
                        }
                        else if (aSelectedNode.Tag is AlfaWizardDef)
                        {
                            sur.Wizards.Remove((AlfaWizardDef)aSelectedNode.Tag);
                        }
                        else if (aSelectedNode.Tag is AlfaReport)
                        {
                            sur.Reports.Remove((AlfaReport)aSelectedNode.Tag);
                        }
                        else if (aSelectedNode.Tag is AlfaWorkflowTemplate)
                        {
                            sur.WorkflowTemplates.Remove((AlfaWorkflowTemplate)aSelectedNode.Tag);
                        }
                        else if (aSelectedNode.Tag is AlfaClassSettings)
                        {
                            sur.ClassSettingsArray.Remove((AlfaClassSettings)aSelectedNode.Tag);
                        }
                        else if (aSelectedNode.Tag is AlfaObjectViewDef)
                        {
                            AlfaObjectViewDef testView = (AlfaObjectViewDef)aSelectedNode.Tag;
                            sur.ObjectViews.Remove(testView);
                        }

                        node.Tag = sur;
                    }
                }
                else if (this.wftm.IsManagerObject(node))
                {
                    // Claimed nodes take over their designer's SelectedNode, since the designer
                    // may have moved the selection while running the command.
                    this.SelectedNode = this.wftm.SelectedNode;
                }
                else if (this.rdtm.IsManagerObject(node))
                {
                    this.SelectedNode = this.rdtm.SelectedNode;
                }
                else if (this.ctm.IsManagerObject(node))
                {
                    this.SelectedNode = this.ctm.SelectedNode;
                    // After class keys are deleted, the selection moves up to the class node.
                    if (ev.XmlAttributes != null && ev.XmlAttributes["cmd"] == "CmDeleteClassKeys")
                    {
                        AlfaExplNode parentClassNode = (AlfaExplNode)node.Parent;
                        this.SelectedNode = parentClassNode;
                    }
                }
                else if (this.pmtm.IsManagerObject(node) || node.Tag is SecondaryViewDef)
                {
                    this.SelectedNode = this.pmtm.SelectedNode;
                }
                else if (node.Tag is AlfaPublicationDef)
                {
                    this.SelectedNode = this.pdtm.SelectedNode;
                }
                else
                {
                    // Folder and other unclaimed nodes move the selection to their parent.
                    this.SelectedNode = (AlfaExplNode)node.Parent;
                }
            }
            if (this.SelectedNode != null)
            {
                // Workflow templates placed directly under a survey need extra refresh work for
                // two commands.
                if (aSelectedNode != null &&
                    aSelectedNode.Tag is AlfaWorkflowTemplate &&
                    aSelectedNode.Parent.Tag is Survey)
                {
                    // Copying a template rebuilds the whole survey node so that the copy appears.
                    // The selection object is the tag of state.Node.
                    if (ev.XmlAttributes != null && ev.XmlAttributes["cmd"] == "CmCreateTemplateAsCopy")
                    {
                        AlfaExplNode sNode = state.Node;
                        this.BuildSurveyNode((AlfaExplNode)aSelectedNode.Parent, (Survey)aSelectedNode.Parent.Tag, sNode.Tag);
                        state.Node = (AlfaExplNode)this.SelectedNode.Parent;
                    }
                    else if (ev.XmlAttributes != null && ev.XmlAttributes["cmd"].StartsWith("CmSetStateTo"))
                    {
                        // A state change only updates the template's picture. StartsWith covers
                        // every CmSetStateTo* command, for example "CmSetStateToActive".
                        this.SelectedNode = aSelectedNode;
                        AlfaWorkflowTemplate wft = aSelectedNode.Tag as AlfaWorkflowTemplate;
                        aSelectedNode.Picture = ExpandUtils.GetWorkflowTemplateExplNodePicture(wft);
                        state.Node = (AlfaExplNode)this.SelectedNode.Parent;
                    }
                }
                else if (this.SelectedNode.Tag is Survey)
                {
                    // A selected survey is rebuilt from its lists, which shows any removals made
                    // above.
                    this.BuildSurveyNode((AlfaExplNode)this.SelectedNode, (Survey)this.SelectedNode.Tag, this.SelectedNode.Tag);
                }
                if (this.SelectedNode != null)
                {
                    this.SelectedNode.EnsureVisible();
                }
            }
        }

        /// <summary>
        /// Creates an audit key on a class. Works with the class node selected or one of its
        /// children selected. The survey is taken from the class node's parent, so the class must
        /// sit directly under a survey, or the cast throws and the error goes to the state.
        /// </summary>
        protected void CmCreateAuditKey(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = this.SelectedNode;
                if (node == null) return;
                Survey sur = null;
                AlfaClass aClass = null;
                AlfaExplNode node_Temp = null;
                if (node.Tag is AlfaClass)
                {
                    aClass = (AlfaClass)node.Tag;
                    sur = (Survey)node.Parent.Tag;
                    node_Temp = node;
                }
                else if (node.Parent.Tag is AlfaClass)
                {
                    aClass = (AlfaClass)node.Parent.Tag;
                    sur = (Survey)node.Parent.Parent.Tag;
                    node_Temp = (AlfaExplNode)node.Parent;
                }
                if (aClass == null)
                {
                    return;
                }
                // A null key means nothing was created, and the tree is left alone.
                AlfaCore.AlfaClassKey key = this.MMManager.CreateAuditKey(aClass);
                if (key == null)
                {
                    return;
                }
                if (IsDesignLightMode)
                {
                    key.Accessibility = QuanoLix.AlfaAccessibility.Public;
                    key.Visibility = QuanoLix.Visibility.Visible;
                }
                aClass.Changed = true;
                key.TechInfo.SystemTag = sur.TechName;
                // The class node is rebuilt with the new key as selection, then the key's node is
                // found by name, selected and expanded.
                this.BuildClassNode(node_Temp, key);
                AlfaExplNode foundNode = node_Temp.FindNode(key.Name);
                this.SelectNode(foundNode);
                node_Temp.IsExpanded = true;
                ((AlfaExplNode)foundNode.Parent).IsExpanded = true;
                // The node given to the state depends on where the command started: the class node
                // itself, or the parent of the new key's node.
                if (node.Tag is AlfaClass)
                {
                    state.Node = node_Temp;
                }
                else
                {
                    state.Node = (AlfaExplNode)foundNode.Parent;
                }
                SetChanges(null);
                this.SelectedNode.EnsureVisible();
                this.ms.ExpandManager.Changed = true;
            }
            catch (Exception exc)
            {
                if (!(exc is AlfaSolutionException))
                    exc = new AlfaSolutionException(exc);
                state.SetError(exc);
            }
        }

        /// <summary>
        /// The same steps as CmCreateAuditKey, but the key comes from CreateClassKey.
        /// </summary>
        protected void CmCreateClassKey(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = this.SelectedNode;
                if (node == null) return;
                Survey sur = null;
                AlfaClass aClass = null;
                AlfaExplNode node_Temp = null;
                if (node.Tag is AlfaClass)
                {
                    aClass = (AlfaClass)node.Tag;
                    sur = (Survey)node.Parent.Tag;
                    node_Temp = node;
                }
                else if (node.Parent.Tag is AlfaClass)
                {
                    aClass = (AlfaClass)node.Parent.Tag;
                    sur = (Survey)node.Parent.Parent.Tag;
                    node_Temp = (AlfaExplNode)node.Parent;
                }
                if (aClass == null)
                {
                    return;
                }
                AlfaCore.AlfaClassKey key = this.MMManager.CreateClassKey(aClass);
                if (key == null)
                {
                    return;
                }
                if (IsDesignLightMode)
                {
                    key.Accessibility = QuanoLix.AlfaAccessibility.Public;
                    key.Visibility = QuanoLix.Visibility.Visible;
                }
                aClass.Changed = true;
                key.TechInfo.SystemTag = sur.TechName;
                this.BuildClassNode(node_Temp, key);
                AlfaExplNode foundNode = node_Temp.FindNode(key.Name);
                this.SelectNode(foundNode);
                node_Temp.IsExpanded = true;
                ((AlfaExplNode)foundNode.Parent).IsExpanded = true;
                if (node.Tag is AlfaClass)
                {
                    state.Node = node_Temp;
                }
                else
                {
                    state.Node = (AlfaExplNode)foundNode.Parent;
                }
                SetChanges(null);
                this.SelectedNode.EnsureVisible();
                this.ms.ExpandManager.Changed = true;
            }
            catch (Exception exc)
            {
                if (!(exc is AlfaSolutionException))
                    exc = new AlfaSolutionException(exc);
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Lets the class designer create the property, then finds the new property through the
        /// "semantic_name" attribute. The property is tagged with the survey's TechName and
        /// selected.
        /// </summary>
        protected void CmCreateProperty(PresentationEvent ev)
        {
            try
            {
                AlfaExplNode node = this.SelectedNode;
                if (node == null) return;
                AlfaClass aClass = null;
                Survey sur = null;
                AlfaExplNode node_Temp = null;
                if (node.Tag is AlfaClass)
                {
                    aClass = (AlfaClass)node.Tag;
                    sur = (Survey)node.Parent.Tag;
                    node_Temp = node;
                }
                else if (node.Parent.Tag is AlfaClass)
                {
                    aClass = (AlfaClass)node.Parent.Tag;
                    sur = (Survey)node.Parent.Parent.Tag;
                    node_Temp = (AlfaExplNode)node.Parent;
                }
                if (aClass == null)
                {
                    return;
                }
                this.ClassDesigner.CmCreateProperty(ev);
                // The property is looked up by the same semantic_name the class designer was
                // given. When it cannot be found, nothing else changes.
                string semanticName = ev.XmlAttributes["semantic_name"];
                AlfaProperty prop = aClass.GetProperty(semanticName);
                if (prop == null)
                {
                    return;
                }

                aClass.Changed = true;
                prop.TechInfo.SystemTag = sur.TechName;
                // The node search uses prop.Name, and the later selection and expansion steps
                // allow for the search finding nothing.
                AlfaExplNode foundNode = node_Temp.FindNode(prop.Name);
                if (foundNode != null)
                {
                    this.SelectNode(foundNode);
                }
                node_Temp.IsExpanded = true;
                if (foundNode != null)
                {
                    ((AlfaExplNode)foundNode.Parent).IsExpanded = true;
                }
                if (node.Tag is AlfaClass)
                {
                    state.Node = node_Temp;
                }
                else if (foundNode != null)
                {
                    state.Node = (AlfaExplNode)foundNode.Parent;
                }
                this.SelectedNode = foundNode;
                SetChanges(null);
                this.SelectedNode.EnsureVisible();
                this.ms.ExpandManager.Changed = true;
            }
            catch (Exception exc)
            {
                if (!(exc is AlfaSolutionException))
                    exc = new AlfaSolutionException(exc);
                state.SetError(exc);
            }
        }
        #region SurveyDesigner
        /// <summary>
        /// Creates a survey as a new child class of TORLAFEN_QUESTIONARY. If that base class is
        /// missing, the method throws before anything is created. The tech name is upper-cased when
        /// it is given.
        /// </summary>
        protected void CmAddSurvey(PresentationEvent ev)
        {
            try
            {
                // The template class instance below only carries the name and the upper-cased tech
                // name. CreateChildClass builds the real class under the base class.
                string baseClassName = "ALFA_QUESTIONARY";
                AlfaClass baseCl = ms.FindClassByName(baseClassName);
                if (baseCl == null)
                    throw new Exception(string.Format(Tr.Translate("Class {0} not found"), baseClassName));
                // The free class id from MMManager is cast to short for the template.
                AlfaClass cl = new AlfaClass(ev.XmlAttributes["semantic_name"], (short)this.MMManager.GetFreeClassId());
                string aTechName = ev.XmlAttributes["tech_name"];
                if (!string.IsNullOrEmpty(aTechName))
                {
                    aTechName = aTechName.ToUpper();
                }
                cl.TechName = aTechName;
                AlfaClass newcl = this.MMManager.CreateChildClass(baseCl.Name, cl.Name);
                newcl.TechName = cl.TechName;
                if (IsDesignLightMode)
                {
                    newcl.Accessibility = QuanoLix.AlfaAccessibility.Public;
                    newcl.Visibility = QuanoLix.Visibility.Visible;
                }
                Survey sur = new Survey(newcl);
                newcl.Changed = true;
                newcl.TechInfo.SystemTag = sur.TechName;
                this.srvArray.Add(sur);
                // The new survey node goes under the selected node. New Survey is offered only on
                // the Surveys folder, so that is the usual parent.
                AlfaExplNode parentNode = this.SelectedNode;
                AlfaExplNode node = this.CreateSurveyNode(parentNode, sur, sur);
                this.SelectNode(node);
                parentNode.IsExpanded = true;
                state.Node = parentNode;
                SetChanges(null);
                this.SelectedNode.EnsureVisible();
                this.ms.ExpandManager.Changed = true;
            }
            catch (Exception exc)
            {
                if (!(exc is AlfaSolutionException))
                    exc = new AlfaSolutionException(exc);
                state.SetError(exc);
            }
        }

        /// <summary>
        /// The node is labelled with the item's native value and can have a menu.
        /// </summary>
        private void CreateEnumItemNode(AlfaExplNode aParentNode, AlfaEnumItem anItem, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(anItem.NativeValue) as AlfaExplNode;
            node.Tag = anItem;
            node.Picture = "OwnProperty";
            node.HasMenu = true;
        }

        /// <summary>
        /// The text is split into items by TorlafenStrArray.Set. Items whose native value already
        /// exists are skipped, so pasting the same list twice adds nothing. Change flags are set
        /// only when at least one item was added.
        /// </summary>
        protected void CmCreateNewEnumItems(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                AlfaExplNode node = this.SelectedNode;
                // The selected node must be an enum whose parent node is a survey. Otherwise the
                // casts throw and the error is stored in the state.
                AlfaEnum enm = (AlfaEnum)node.Tag;
                Survey systName = (Survey)node.Parent.Tag;
                string text = ms.Context.GetStrValue(tmpInstance, "Text");
                text = text.Trim();
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }
                AlfaStrArray textItems = new AlfaStrArray();
                textItems.Set(text);
                bool bChanged = false;
                for (int i = 0; i < textItems.Count; i++)
                {
                    // If "Red" already exists and the text yields "Red" and "Blue", only "Blue"
                    // gets an item and a node.
                    if (enm.Items.FindByNative(textItems[i]) == null)
                    {
                        bChanged = true;
                        AlfaEnumItem item = new AlfaEnumItem();
                        item.NativeValue = textItems[i];
                        enm.Items.Add(item);
                        this.CreateEnumItemNode(node, item, item);
                    }
                }
                if (bChanged)
                {
                    enm.TechInfo.ChangeTechInfo();
                    enm.Changed = true;
                    this.MMManager.EnumChanged = true;
                    this.SetChanges(enm);
                    node.IsExpanded = true;
                    this.SelectNode(node);
                }
            }
            catch (Exception exc)
            {
                if (!(exc is AlfaSolutionException))
                    exc = new AlfaSolutionException(exc);
                state.SetError(exc);
            }
        }

        /// <summary>
        /// Builds a Survey from the node's direct children rather than from the tagged survey's own
        /// lists, so the copy follows what the tree shows. A node without a survey tag gives an
        /// empty Survey.
        /// </summary>
        private Survey CreateSurveyFromSurveyNode(PrideRen.AlfaExplNode aNode)
        {
            Survey sur = new Survey();
            if (aNode.Tag != null && aNode.Tag is Survey)
            {
                Survey oldSur = (Survey)aNode.Tag;
                sur.BaseClass = oldSur.BaseClass;
                sur.TechName = oldSur.TechName;
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    AlfaExplNode node = aNode.Nodes[i];

                    // Each child is sorted into a list by its tag type. Only InstanceEditor views
                    // count as edit views.
                    if (node.Tag != null && node.Tag is AlfaClass)
                    {
                        sur.Classes.Add((AlfaClass)node.Tag);
                    }
                    else if (node.Tag != null && node.Tag is AlfaEnum)
                    {
                        sur.Enums.Add((AlfaEnum)node.Tag);
                    }
                    else if (node.Tag != null && node.Tag is AlfaViewDef &&
                        ((AlfaViewDef)node.Tag).Type == AlfaViewDef.Types.InstanceEditor)
                    {
                        sur.EditViews.Add((AlfaViewDef)node.Tag);
                    }
                    else if (node.Tag != null && node.Tag is AlfaWizardDef)
                    {
                        sur.Wizards.Add((AlfaWizardDef)node.Tag);
                    }
                    else if (node.Tag != null && node.Tag is AlfaClassSettings)
                    {
                        sur.ClassSettingsArray.Add((AlfaClassSettings)node.Tag);
                    }
                    else if (node.Tag != null && node.Tag is AlfaWorkflowTemplate)
                    {
                        sur.WorkflowTemplates.Add(((AlfaWorkflowTemplate)node.Tag));
                    }
                    else if (node.Tag != null && node.Tag is AlfaReport)
                    {
                        sur.Reports.Add((AlfaReport)node.Tag);
                    }
                    else if (node.Tag != null && node.Tag is AlfaObjectViewDef)
                    {
                        sur.ObjectViews.Add(((AlfaObjectViewDef)node.Tag));
                    }
                    else if (node.Tag != null && node.Tag is AlfaPublicationDef)
                    {
                        sur.Publications.Add(((AlfaPublicationDef)node.Tag));
                    }
                }
            }
            return sur;
        }

        /// <summary>
        /// Copies the selected survey under the name and tech name from the dialog. The new node is
        /// always added under the Surveys folder, whatever node is selected.
        /// </summary>
        protected void CmAddSurveyAsCopy(PresentationEvent ev)
        {
            try
            {
                string baseClassName = "ALFA_QUESTIONARY";
                AlfaClass baseCl = ms.FindClassByName(baseClassName);
                if (baseCl == null)
                    throw new Exception(string.Format(Tr.Translate("Class {0} not found"), baseClassName));
                string newSurName = ev.XmlAttributes["semantic_name"];
                string aTechName = ev.XmlAttributes["tech_name"];
                AlfaExplNode node = this.SelectedNode;
                Survey srcSurvey = this.CreateSurveyFromSurveyNode(node);
                Survey newSurvey = this.CreateSurveyCopy(srcSurvey, newSurName, aTechName);
                if (newSurvey == null)
                {
                    return;
                }

                this.srvArray.Add(newSurvey);
                AlfaExplNode parentNode = this.rootNode;
                AlfaExplNode newNode = this.CreateSurveyNode(parentNode, newSurvey, newSurvey);
                this.SelectNode(newNode);
                parentNode.IsExpanded = true;
                state.Node = parentNode;
                SetChanges(null);
                this.SelectedNode.EnsureVisible();
                this.ms.ExpandManager.Changed = true;
            }
            catch (Exception exc)
            {
                if (!(exc is AlfaSolutionException))
                    exc = new AlfaSolutionException(exc);
                state.SetError(exc);
            }
        }

        private Survey CreateSurveyCopy(Survey srcSurvey, string aNewName, string aTechName)
        {
            // Returns null without a base class. When the source has exactly one class, the base
            // class copy is made first.
            if (srcSurvey.BaseClass == null) return null;
            AlfaClass baseClass = null;
            if (srcSurvey.Classes.Count == 1)
            {
                baseClass = this.CreateClassCopy(srcSurvey.BaseClass, aNewName, aTechName);
                if (baseClass == null) return null;
            }

            // Every container of the source survey is loaded into a RemoteMetaModelUpdate by key,
            // and keys the update lacks are skipped. The update is then written to XML and read
            // into a fresh update, so the later renames work on objects read back from XML.
            AlfaCore.RemoteMetaModelUpdate remMMU = new RemoteMetaModelUpdate();

            AlfaNameObjectCollection allContainers = srcSurvey.GetAllContainers();
            AlfaNameObjectCollection allContainersNew = remMMU.GetAllContainers();

            for (int i = 0; i < allContainers.Count; i++)
            {
                IList arraySrc = (IList)allContainers[i];
                string key = allContainers.GetKey(i);
                IList arrayDst = (IList)allContainersNew[key];

                if (arrayDst != null)
                {
                    for (int j = 0; j < arraySrc.Count; j++)
                    {
                        object jobj = arraySrc[j];
                        arrayDst.Add(jobj);
                    }
                }
            }

            string xml = remMMU.GetXml();
            remMMU = new RemoteMetaModelUpdate();
            remMMU.ReadFromXml(xml);

            Survey newSurvey = new Survey();

            for (int i = 0; i < srcSurvey.Classes.Count; i++)
            {
                AlfaCore.AlfaClass srcClass = srcSurvey.Classes[i];
                AlfaCore.AlfaClass newClass = null;

                // A base class made up front is reused. Otherwise each class, the base included,
                // is copied here, as happens when the source has two or more classes.
                if (srcClass == srcSurvey.BaseClass && baseClass != null)
                {
                    newClass = baseClass;
                }
                else
                {
                    newClass = this.CreateClassCopy(srcClass, aNewName, aTechName);
                }

                if (srcClass == srcSurvey.BaseClass)
                {
                    newSurvey.BaseClass = newClass;
                }

                // Renaming inside the update makes the copied objects refer to the new class name
                // instead of the source one.
                remMMU.RenameClass(ms, srcClass.Name, newClass.Name);
                newClass.TechInfo.SystemTag = newSurvey.TechName;
                newSurvey.Classes.Add(newClass);
            }

            for (int i = 0; i < srcSurvey.Enums.Count; i++)
            {
                AlfaCore.AlfaEnum srcEnum = srcSurvey.Enums[i];
                // A new enum with a unique name is filled from the source with Set. Its own name
                // and guid are then restored, so copying "Colors" when "Colors" exists keeps
                // "Colors_1" and a fresh guid.
                AlfaCore.AlfaEnum newEnum = this.CreateNewEnum(srcEnum.Name);
                string oldName = newEnum.Name;
                string oldGuid = newEnum.Guid;
                newEnum.Set(srcEnum);
                newEnum.Name = oldName;
                newEnum.Guid = oldGuid;
                newEnum.TechInfo.SystemTag = newSurvey.TechName;
                newSurvey.Enums.Add(newEnum);
                remMMU.RenameEnum(srcEnum.Name, newEnum.Name);
            }

            // The second pass takes objects from the update, the matching containers of the model,
            // and the new survey. Only keys found in all three are copied.
            allContainers = remMMU.GetAllContainers();
            allContainersNew = remMMU.GetAllContainers(ms);
            AlfaNameObjectCollection allContainersNewSurvey = newSurvey.GetAllContainers();

            for (int i = 0; i < allContainers.Count; i++)
            {
                IList arraySrc = (IList)allContainers[i];
                string key = allContainers.GetKey(i);
                IList arrayDst = (IList)allContainersNew[key];
                IList arrayDstSurvey = (IList)allContainersNewSurvey[key];


                if (arrayDst != null && arrayDstSurvey != null)
                {
                    for (int j = 0; j < arraySrc.Count; j++)
                    {
                        object jobj = arraySrc[j];

                        if (jobj is IDefAttributes)
                        {
                            IDefAttributes def = (IDefAttributes)jobj;
                            string oldName = def.Name;
                            // Each definition gets a unique name and the update records the
                            // rename. It is then marked changed, tagged, and added both to the
                            // model and to the new survey.
                            string name = this.GetUniqueName(ms, def, oldName);
                            def.Name = name;
                            remMMU.RenameObject(def, key, oldName, aNewName);
                            def.Changed = true;

                            if (def is IIxviDexInfo)
                            {
                                ((IIxviDexInfo)def).TechInfo.SystemTag = newSurvey.TechName;
                            }

                            arrayDst.Add(def);
                            arrayDstSurvey.Add(def);
                        }
                    }
                }
            }
            return newSurvey;
        }

        /// <summary>
        /// Creates a child class of the named parent through MMManager. In design-light mode it
        /// becomes public and visible.
        /// </summary>
        private AlfaClass CreateNewClass(string aParentClassName, string aNameTemplate, string aTechName)
        {
            AlfaClass newClass = this.MMManager.CreateChildClass(aParentClassName, aNameTemplate);
            newClass.TechName = aTechName;
            if (IsDesignLightMode)
            {
                newClass.Accessibility = QuanoLix.AlfaAccessibility.Public;
                newClass.Visibility = QuanoLix.Visibility.Visible;
            }
            return newClass;
        }

        /// <summary>
        /// Clones a class under a newly allocated name. The parent is the first parent of the
        /// source class, or TORLAFEN_QUESTIONARY when the source has no parents. Returns null when
        /// the child class cannot be created.
        /// </summary>
        private AlfaClass CreateClassCopy(AlfaClass srcClass, string aNewName, string techName)
        {
            string parentName = "ALFA_QUESTIONARY";
            if (srcClass.Parents.Count > 0)
            {
                parentName = srcClass.Parents[0].Name;
            }
            AlfaClass newClass = this.CreateNewClass(parentName, aNewName, techName);
            if (newClass == null) return null;
            // Set copies everything from the source, so the new class's id, guid, name and tech
            // name are saved beforehand and restored afterwards.
            int id = newClass.Id;
            string oldGuid = newClass.Guid;
            string oldName = newClass.Name;
            string oldTechName = newClass.TechName;
            newClass.Set(srcClass);
            newClass.Id = id;
            newClass.Guid = oldGuid;
            newClass.Name = oldName;
            newClass.TechName = oldTechName;
            if (newClass.ParentNames != "")
            {
                // Parents named in ParentNames, split on commas and spaces, are added back when
                // they can be found, and unknown names are skipped. UpdateClass then stores the
                // finished class.
                AlfaStrArray parents = new AlfaStrArray(newClass.ParentNames, new char[] { ',', ' ' });
                for (int i = 0; i < parents.Count; i++)
                {
                    AlfaClass parent = ms.FindClassByName(parents[i]);
                    if (parent != null)
                    {
                        newClass.AddParent(parent);
                    }
                }
            }
            this.MMManager.UpdateClass(newClass);
            return newClass;
        }

        /// <summary>
        /// The name is made unique against the existing enums before the enum is registered with
        /// MMManager.
        /// </summary>
        private AlfaCore.AlfaEnum CreateNewEnum(string aNameTemplate)
        {
            AlfaEnum newEnum = new AlfaCore.AlfaEnum(this.GetUniqueName(ms.EnumManager.Enums, aNameTemplate));
            newEnum.Changed = true;
            this.MMManager.AddEnum(newEnum);
            if (IsDesignLightMode)
            {
                newEnum.Accessibility = QuanoLix.AlfaAccessibility.Public;
                newEnum.Visibility = QuanoLix.Visibility.Visible;
            }
            return newEnum;
        }

        /// <summary>
        /// Picks a unique-name generator by kind of definition. Object definitions use the field's
        /// view manager, while reports, report folders and workflow templates use targetMS. Any
        /// other kind gets "NewObject".
        /// </summary>
        private string GetUniqueName(AlfaModelSource targetMS, IDefAttributes aDef, string anOldName)
        {
            if (aDef is QuanoLix.AlfaObjectDef)
            {
                return ms.ViewManager.GetUniqueName((QuanoLix.AlfaObjectDef)aDef, anOldName);
            }
            else if (aDef is AlfaReport)
            {
                return targetMS.ReportManager.GetUniqueReportName(anOldName);
            }
            else if (aDef is AlfaReportFolder)
            {
                return targetMS.ReportManager.GetUniqueFolderName(anOldName);
            }
            else if (aDef is AlfaWorkflowTemplate)
            {
                return targetMS.WorkflowManager.DesignTimeTemplates.GetWorkflowTemplateUniqueName(anOldName);
            }
            return "NewObject";
        }

        protected string GetUniqueName(AlfaEnumArray enums, string aPrefix)
        {
            // Names go into a Hashtable, so the lookups compare the strings exactly, case
            // included.
            Hashtable ht = new Hashtable();
            for (int i = 0; i < enums.Count; i++)

            {
                ht[enums[i].Name] = enums[i];
            }
            // A free prefix is returned as it is.
            if (ht[aPrefix] == null)
                return aPrefix;
            int j = 1;
            for (; ; )
            {
                // Suffixes count up from 1 with invariant digits. With "NewEnum" and "NewEnum_1"
                // taken, the result is "NewEnum_2".
                string r = aPrefix + "_" + j.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (ht[r] == null)
                    return r;
                j++;
            }
        }

        #endregion
        #endregion
    }
}
