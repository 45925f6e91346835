/*
 * Finishes setting up a view after its controls exist, and answers questions about its tab pages,
 * navigation stack, stored settings and control visibility. CompleteInit first loads data into
 * root controls and, in editors, into condition masters on other tab pages. If that fails, it logs
 * the error and may rebuild the view from an error view definition. It then evaluates control
 * conditions and rebuilds the secondary views. The tab helpers treat the first top-level control
 * as the tab control only when its Type is "Tab", and treat that control's children as pages.
 * FilterControls removes controls by excluded properties and view scheme, then links each
 * remaining control to its masters.
 */
using QuanoLix;
using AlfaCore;
using PrideRen.AlfaViewRelatedClasses;
using PrideRen.DataWorkbench;
using PrideRen.Html;
using PrideRen.Model;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable VSTHRD200

namespace PrideRen
{
    /// <summary>
    /// View  Class. It supports the navigation capability of the system.
    /// It aggregates controls and defines the actions for the navigator buttons. The user gets a valid view through
    /// the application. It is formed by a set of control groups. The composition of these groups is described by objects
    /// containing information on how the objects are linked to each other, and how they should be displayed.
    /// This descriptive entity has the name of ViewDef. Finally, the controls within a view are themselves of other types,
    /// inheriting from the base class called AlfaControl.
    /// </summary>
    /// 
    public partial class AlfaView : AlfaPresentationObject, IAlfaView
    {

        #region IAlfaView implementation

        /// <summary>
        /// The loading steps run in a fixed order: workbench rescan, indicator and role prefetch,
        /// data for root controls, then the editor-only loading of condition masters. An exception
        /// in this block is logged. When bCreateErrorView is set and an Application exists, the
        /// view is disposed and reinitialized from an error definition. Everything after the try
        /// block runs whether loading succeeded or not.
        /// </summary>
        public void CompleteInit()
        {
            // Captured once here and reused both for the editor master lookup and for the
            // condition check further down.
            var allControls = GetAllControls();
            try
            {
                // For a data workbench view, the owning workbench rescans its main data set with
                // this view's filters before any control loads data; a view def whose OwnerTag is
                // not a workbench skips this.
                if (IsDataWorkbench && viewDef != null)
                {
                    var wb = viewDef.OwnerTag as DataWorkbench.AlfaDataWorkbench;
                    wb?.RescanMainDataSetWithFilters(this);
                }
                // The prefetch is given only the top-level controls and runs before any control
                // loads its data.
                PrefetchIndicatorsAndRolesValues(controls);
                var controls2Check = new AlfaControlArray();
                for (int i = 0; i < controls.Count; i++)
                {
                    var control = controls[i];
                    // Only root controls load here; controls with masters get their data once a
                    // master supplies a value. controls2Check only collects the slave controls
                    // already loaded, so none is loaded twice; conditions are checked on all
                    // controls after loading.
                    if (control.Masters.Count == 0)
                    {
                        GetControlData(control, controls2Check);
                    }
                }
                // In editors, controls that are not on the current tab page can still be condition
                // masters. Their names are gathered and their data loaded so that
                // CheckControlConditions below can read values for them.
                if (IsEditor)
                {
                    var ctrlNames = new AlfaStrArray();
                    for (int i = 0; i < allControls.Count; i++)
                    {
                        var control = allControls[i];
                        if (!control.IsOnCurrentViewPage())
                        {
                            control.GetConditionMasterControls(ctrlNames);
                        }
                    }
                    for (int i = 0; i < ctrlNames.Count; i++)
                    {
                        // Names are resolved by original name; a name that matches no control is
                        // skipped.
                        AlfaControl control = allControls.FindByOriginalName(ctrlNames[i]);
                        if (control != null)
                        {
                            GetControlData(control);
                        }
                    }
                }
                // Sits inside the try, so it runs only when every loading step above succeeded.
                OnInitCompleteMethod();
            }
            catch (Exception ex)
            {
                try
                {
                    LogHelper.WriteError(LogSubjects.Presentation, "AlfaView.CompleteInit Exception: ", ex);
                    // Recovery order matters: Dispose clears the controls and resets viewDef, then
                    // the error definition is installed and Init rebuilds the view from it. An
                    // exception during recovery is logged and swallowed, so CompleteInit continues
                    // below.
                    if (bCreateErrorView && Application != null)
                    {
                        AlfaViewDef newDef = CreateErrorViewDef(ex, Application.DebugMode);
                        Dispose();
                        SetViewDef(newDef);
                        Init();
                    }
                }
                catch (Exception ex2)
                {
                    LogHelper.WriteError(LogSubjects.Presentation, "CompleteInit : Exception was thrown " + ex2.Message, ex2);
                }
            }

            // Only a view that is not an included view clears the rescan flag.
            if (!isIncludedView)
            {
                ClearRescanFlag();
            }

            // ReadSettings never returns null; it falls back to a fresh ViewSettings, so
            // CollaborationRef can be read directly.
            var viewSettings = ReadSettings();

            // A collaboration object is created only when no AlfaWizard appears among the view's
            // parent objects; the search stops at the first wizard found.
            if (!viewSettings.CollaborationRef.IsEmpty)
            {
                var isWizardSimpleView = false;
                var parentObjects = new PresentationObjectArray();
                this.GetParentObjects(parentObjects);
                for (int i = 0; i < parentObjects.Count; i++)
                {
                    if (parentObjects[i] is AlfaWizard)
                    {
                        isWizardSimpleView = true;
                        break;
                    }
                }
                if (!isWizardSimpleView)
                {
                    CreateCollaborationPO(viewSettings.CollaborationRef);
                }
            }

            // Conditions are checked after data loading and collaboration creation, over every
            // control captured at the start.
            CheckControlConditions(allControls);

            // Secondary views are rebuilt from scratch on each call. Definitions come from the
            // view def when it has any, otherwise from the report that owns the view def. When the
            // parent is a wizard, the wizard's definitions are added on top, so both sets can
            // appear.
            secondaryViews.Clear();
            if (viewDef != null)
            {
                if (viewDef.SecondaryViews.Count > 0)
                {
                    foreach (SecondaryViewDef sec in viewDef.SecondaryViews)
                    {
                        SecondaryView secView = new SecondaryView(this, sec);
                        secondaryViews.Add(secView);
                    }
                }
                else if (viewDef.OwnerTag != null)
                {
                    var report = viewDef.OwnerTag as AlfaReport;
                    if (report != null)
                    {
                        foreach (SecondaryViewDef sec in report.SecondaryViews)
                        {
                            SecondaryView secView = new SecondaryView(this, sec);
                            secondaryViews.Add(secView);
                        }
                    }
                }

                if (Parent != null)
                {
                    var wiz = Parent as AlfaWizard;
                    if (wiz != null)
                    {
                        // The empty list is always replaced: by the current step's definitions
                        // when that step has any, otherwise by the wizard definition's list.
                        List<SecondaryViewDef> secondaryViewDefs = new List<SecondaryViewDef>();
                        if (wiz.CurrentStep.SecondaryViews.Count > 0)
                        {
                            secondaryViewDefs = wiz.CurrentStep.SecondaryViews;
                        }
                        else
                        {
                            secondaryViewDefs = wiz.WizardDef.SecondaryViews;
                        }

                        foreach (SecondaryViewDef sec in secondaryViewDefs)
                        {
                            SecondaryView secView = new SecondaryView(this, sec);
                            secondaryViews.Add(secView);
                        }
                    }
                }
            }

            // Prepare time is reported only when usage info is attached to the view.
            if (PresUsageInfo != null)
            {
                ms.PresUsageManager.UpdatePrepareTime(PresUsageInfo);
            }
        }

        /// <summary>
        /// Adds an export button to a console report view that does not have one yet.
        /// </summary>
        public void FinalizeAfterInitCompleted()
        {
            if (IsConsoleReportView && ExportButton == null)
            {
                CreateConsoleReportExportButton();
            }
        }

        /// <summary>
        /// Chooses the page to show, but only while the tab control has no current page. A
        /// candidate pageId comes from the solution bookmark's page index, or else from the stored
        /// view settings page; both are skipped for AV views. A page index handed over by the
        /// activator under LocalVarsCurrentPageKey takes precedence when that page is visible.
        /// Otherwise the first visible page matching pageId is used, or the first visible page at
        /// all.
        /// </summary>
        public void SetTabCurrentPage()
        {
            if (controls.Count != 0 && controls[0].Type == "Tab")
            {
                var tabControl = controls[0];

                // A tab control without pages leaves CurrentPageId untouched.
                if (tabControl.Controls == null || tabControl.Controls.Count == 0)
                {
                    return;
                }

                string pageId = tabControl.CurrentPageId;

                // An existing CurrentPageId is kept as is; the whole selection runs only when it
                // is empty.
                if (string.IsNullOrEmpty(pageId))
                {
                    if (viewType != AlfaViewType.AV)
                    {
                        if (ms.Solution.CurrentBookMark != null && ms.Solution.CurrentBookMark.PageSet)
                        {
                            // The bookmark holds a page index. GetPageIdByIndex returns "" for an
                            // index out of range, which lets the view settings lookup below supply
                            // the page.
                            pageId = GetPageIdByIndex(ms.Solution.CurrentBookMark.Page);
                        }

                        if (string.IsNullOrEmpty(pageId))
                        {
                            var viewSettings = (ViewSettings)ms.Solution.GetSettings(ViewSettings.CreateHashKey(this));
                            if (viewSettings != null && !string.IsNullOrEmpty(viewSettings.Page))
                            {
                                pageId = viewSettings.Page;
                            }
                        }
                    }

                    if (Activator != null && Activator is AlfaPresentationObject || Activator is AlfaWizard)
                    {
                        string index = "";
                        if (Activator is AlfaWizard)
                        {
                            // A wizard activator keeps the page index in its parent globals; the
                            // entry is removed after reading, so it applies to one view only.
                            var wizard = Activator as AlfaWizard;
                            if (wizard.Globals.Parent != null && wizard.Globals.Parent[LocalVarsCurrentPageKey] != null)
                            {
                                index = wizard.Globals.Parent[LocalVarsCurrentPageKey].ToString();
                                wizard.Globals.Parent.Remove(LocalVarsCurrentPageKey);
                            }
                        }
                        else
                        {
                            var po = (AlfaPresentationObject)Activator;
                            // For a presentation object activator the index lives in its
                            // LocalVars; it is removed once read, so the next view opened from it
                            // does not reuse it.
                            index = po.LocalVars[LocalVarsCurrentPageKey];
                            if (!string.IsNullOrEmpty(index))
                            {
                                po.LocalVars.Remove(LocalVarsCurrentPageKey);
                            }
                        }

                        if (!string.IsNullOrEmpty(index))
                        {
                            int pageIndex = -1;
                            // The index counts every page, hidden ones included. A hidden target,
                            // an out-of-range number or a non-numeric string leaves CurrentPageId
                            // empty, and the fallback below applies. Example: pages A, B (hidden),
                            // C with index "2" picks C; index "1" picks nothing.
                            if (int.TryParse(index, out pageIndex))
                            {
                                for (int i = 0; i < tabControl.Controls.Count; i++)
                                {
                                    var control = tabControl.Controls[i];
                                    if (i == pageIndex)
                                    {
                                        if (!control.Visible)
                                        {
                                            break;
                                        }

                                        tabControl.CurrentPageId = control.Id;
                                        break;
                                    }
                                }
                            }
                        }
                    }


                    // Fallback when the activator gave no usable page. Example: pageId "P2" with
                    // pages P1 visible, P2 hidden, P3 visible; this loop finds no match because P2
                    // is hidden, and the loop further down then picks P1.
                    if (string.IsNullOrEmpty(tabControl.CurrentPageId))
                    {
                        for (int i = 0; i < tabControl.Controls.Count; i++)
                        {
                            var control = tabControl.Controls[i];
                            if (control.Visible)
                            {
                                // An empty pageId matches the first visible page, so the second
                                // loop is needed only when a named page was not found among the
                                // visible pages.
                                if (control.Id == pageId || string.IsNullOrEmpty(pageId))
                                {
                                    tabControl.CurrentPageId = control.Id;
                                    break;
                                }
                            }
                        }

                        // Reached when pageId named a page that is hidden or absent; the first
                        // visible page is taken. With no visible page at all, CurrentPageId stays
                        // empty.
                        if (string.IsNullOrEmpty(tabControl.CurrentPageId) && !string.IsNullOrEmpty(pageId))
                        {
                            for (int i = 0; i < tabControl.Controls.Count; i++)
                            {
                                var control = tabControl.Controls[i];
                                if (control.Visible)
                                {
                                    tabControl.CurrentPageId = control.Id;
                                    break;
                                }
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// True only when the first control is a tab control with at least one visible page; a tab
        /// control whose pages are all hidden counts as no tabs.
        /// </summary>
        public bool HasTabs
        {
            get
            {
                bool result = false;
                if (controls.Count != 0 && controls[0].Type == "Tab")
                {
                    var tabControl = controls[0];
                    for (int i = 0; i < tabControl.Controls.Count; i++)
                    {
                        if (tabControl.Controls[i].Visible)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Needs a base instance, more than one culture, at least two cultures that are either
        /// default or have instance translation, instance translation enabled on the instance's
        /// class, and a top-level control reporting data translation. Example: cultures default,
        /// translated and plain give transCount 2, so the controls are checked.
        /// </summary>
        public bool NeedLanguageSelector()
        {
            if (baseInstance == null)
            {
                return false;
            }
            var multiCultureManager = ms.MultiCultureManager;

            if (multiCultureManager.MMCultures.Count > 1)
            {
                int transCount = 0;
                for (int i = 0; i < multiCultureManager.MMCultures.Count; i++)
                {
                    if (multiCultureManager.MMCultures[i].IsInstTrans || multiCultureManager.MMCultures[i].IsDefault)
                    {
                        transCount++;
                    }
                }

                if (transCount > 1)
                {
                    if (baseInstance.Class.EnableInstanceTranslation)
                    {
                        for (int i = 0; i < controls.Count; i++)
                        {
                            if (controls[i].HasDataTranslation())
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns CurrentPageId only when it matches one of the pages, so an id that matches no
        /// page yields ""; page visibility is not checked here.
        /// </summary>
        public string GetCurrentPageId()
        {
            if (controls.Count != 0 && controls[0].Type == "Tab")
            {
                var tabControl = controls[0];
                for (int i = 0; i < tabControl.Controls.Count; i++)
                {
                    if (tabControl.Controls[i].Id == tabControl.CurrentPageId)
                    {
                        return tabControl.Controls[i].Id;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// The index counts hidden pages too; a negative or out-of-range index, or a view without
        /// tabs, returns "".
        /// </summary>
        public string GetPageIdByIndex(int anIndex)
        {
            string result = "";
            if (controls.Count != 0 && controls[0].Type == "Tab")
            {
                var tabControl = controls[0];
                for (int i = 0; i < tabControl.Controls.Count; i++)
                {
                    if (i == anIndex)
                    {
                        result = tabControl.Controls[i].Id;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Counts only visible pages, unlike GetPageIdByIndex. Example: pages A (hidden), B, C with
        /// current page C return 1, while GetPageIdByIndex(1) returns B. Returns -1 without tabs,
        /// or when the current page is hidden or not found.
        /// </summary>
        public int GetCurrentPageIndex()
        {
            int result = -1;
            if (!AlfaControlArray.IsNullOrEmpty(controls) && controls[0].Type == "Tab")
            {
                var tabControl = controls[0];
                var idx = 0;
                for (int i = 0; i < tabControl.Controls.Count; i++)
                {
                    if (tabControl.Controls[i].Visible)
                    {
                        if (tabControl.Controls[i].Id == tabControl.CurrentPageId)
                        {
                            result = idx;
                            break;
                        }

                        idx++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// With tabs, returns every descendant of the current page, and an empty array when no page
        /// matches CurrentPageId. Without tabs, returns all controls of the view.
        /// </summary>
        public AlfaControlArray GetCurrentPageControls()
        {
            AlfaControlArray result = new AlfaControlArray();
            if (controls.Count != 0 && controls[0].Type == "Tab")
            {
                var tabControl = controls[0];
                for (int i = 0; i < tabControl.Controls.Count; i++)
                {
                    if (tabControl.Controls[i].Id == tabControl.CurrentPageId)
                    {
                        tabControl.Controls[i].GetAllChildControls(result);
                        break;
                    }
                }
            }
            else
            {
                return GetAllControls();
            }
            return result;
        }

        /// <summary>
        /// Returns the current page controls excluding the page wrapper control(e.g. panel or group box)
        /// </summary>
        /// <returns></returns>
        public AlfaControlArray GetCurrentPageFirstLevelControls()
        {
            // Takes only the direct children of the matching page; the loop does not stop at the
            // first match, so every page carrying that id contributes. Without tabs, the top-level
            // Controls are copied into a new array.
            AlfaControlArray result = new AlfaControlArray();
            if (controls.Count != 0 && controls[0].Type == "Tab")
            {
                var tabControl = controls[0];
                for (int i = 0; i < tabControl.Controls.Count; i++)
                {
                    if (tabControl.Controls[i].Id == tabControl.CurrentPageId)
                    {
                        var pageWrapper = tabControl.Controls[i];
                        for (int j = 0; j < pageWrapper.Controls.Count; j++)
                        {
                            result.Add(pageWrapper.Controls[j]);
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < Controls.Count; i++)
                {
                    result.Add(Controls[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// Holds the AlfaViewState entries read by GetNavigationSteps.
        /// </summary>
        public Stack ViewStack
        {
            get { return stack; }
            set { stack = value; }
        }

        /// <summary>
        /// A Stack enumerates from the most recently pushed entry down, and each step is inserted
        /// at the front, so the result runs oldest to newest. Index counts from the bottom.
        /// Example: states pushed A, B, C are read as C (2), B (1), A (0), giving [A0, B1, C2].
        /// Only guide steps get a Type set; a non-empty SubCaption is appended after " / ".
        /// </summary>
        public AlfaNavigationStepArray GetNavigationSteps()
        {
            AlfaNavigationStepArray result = new AlfaNavigationStepArray();
            if (stack.Count == 0)
            {
                return result;
            }

            var enumerator = stack.GetEnumerator();
            int idx = stack.Count - 1;
            while (enumerator.MoveNext())
            {
                AlfaViewState st = (AlfaViewState)enumerator.Current;
                AlfaNavigationStep step = new AlfaNavigationStep();
                if (st.ViewType == AlfaViewType.QVGuideStep)
                {
                    step.Type = AlfaNavigationStepType.GuideStep;
                }
                step.Name = st.Caption;
                if (st.SubCaption != "")
                {
                    step.Name = step.Name + " / " + st.SubCaption;
                }
                step.Index = idx;
                idx--;
                step.Id = st.Id;
                result.Insert(0, step);
            }
            return result;
        }

        /// <summary>
        /// Base cleanup runs first, then the context instance, the content-area lock finalizer, the
        /// controls and any views created for the content area. For a report whose view def is
        /// runtime, the links between that view def and the report are cut in both directions.
        /// viewDef is replaced with an empty definition rather than set to null, and temporary
        /// files are deleted last.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            DeleteContextInstance();

            _finalizerForContentAreaLock.Dispose();

            if (!AlfaControlArray.IsNullOrEmpty(controls))
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    controls[i].Dispose();
                }
                controls.Clear();
            }

            ObjectViewForContenArea?.DisposeCreatedViews();

            if (viewDef != null)
            {
                var report = viewDef.OwnerTag as AlfaReport;
                if (report != null && report.ViewDef != null && report.ViewDef.RunTime)
                {
                    viewDef.OwnerTag = null;
                    report.ViewDef = null;
                }
            }
            baseInstance = null;
            cntxValueHash.Clear();
            _associatedObjectPropertiesService.Value.Clear();
            objDef = null;
            viewDef = new AlfaViewDef();
            objectView = null;
            Caption = "";
            subCaption = "";
            navigator = null;
            bShowTabNavigator = false;
            tabDataSet = null;
            DeleteTmpFiles();
        }

        /// <summary>
        /// Drops the controls, cached context values, associated object properties, captions and
        /// temporary files, but keeps the view definition, base instance and navigator, so the view
        /// can be filled again.
        /// </summary>
        public void ClearContent()
        {
            if (!AlfaControlArray.IsNullOrEmpty(controls))
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    controls[i].Dispose();
                }
                controls.Clear();
            }
            cntxValueHash.Clear();
            _associatedObjectPropertiesService.Value.Clear();
            Caption = "";
            subCaption = "";
            DeleteTmpFiles();
        }


        #endregion

        #region MISC

        /// <summary>
        /// Stores a snapshot of the view under its hash key; ReadSettings finds it again through
        /// CreateHashKey(this).
        /// </summary>
        public void SaveSettings()
        {
            ViewSettings viewSettings = new ViewSettings(this);
            ms.Solution.SetSettings(viewSettings.HashKey, viewSettings);
        }

        /// <summary>
        /// Never returns null: a view without stored settings gets a new ViewSettings built from
        /// its current state.
        /// </summary>
        public ViewSettings ReadSettings()
        {
            var viewSettings = (ViewSettings)ms.Solution.GetSettings(ViewSettings.CreateHashKey(this));
            if (viewSettings == null)
            {
                return new ViewSettings(this);
            }
            else
            {
                return viewSettings;
            }
        }

        #endregion

        #region Properties

        public string HelpFile
        {
            get { return helpFile; }
            set { helpFile = value; }
        }

        public string AutomatedHelpFile
        {
            get { return automatedHelpFile; }
            set { automatedHelpFile = value; }
        }

        public string CustomHelpFile
        {
            get { return customHelpFile; }
            set { customHelpFile = value; }
        }

        public bool HasHeader
        {
            get { return bHasHeader; }
            set { bHasHeader = value; }
        }

        public string SubCaption
        {
            get { return subCaption; }
            set { subCaption = value; }
        }

        public string Comments
        {
            get { return comments; }
            set { comments = value; }
        }

        public bool ViewChanged
        {
            get { return bViewChanged; }
            set { bViewChanged = value; }
        }

        public AlfaButton Navigator
        {
            get { return navigator; }
            set { navigator = value; }
        }

        public string ConfirmMessage
        {
            get { return confirmMessage; }
            set { confirmMessage = value; }
        }

        /// <summary>
        /// Derived from primaryView alone; the setter ignores the assigned value.
        /// </summary>
        public override bool IsSecondaryView
        {
            get { return primaryView != null; }
            set { }
        }

        #endregion

        #region Local Methods




        /// <summary>
        /// Keeps a new AlfaSelectorInfo built from the argument rather than the passed object
        /// itself.
        /// </summary>
        public void SetSelectorInfo(AlfaSelectorInfo aSelInfo)
        {
            this.selectorInfo = new AlfaSelectorInfo(aSelInfo);
        }


        /// <summary>
        /// Removal by excluded properties and by view scheme runs before the visibility rules and
        /// master linking, so removed controls never become masters or slaves. A master name with
        /// no matching control is ignored.
        /// </summary>
        private void FilterControls()
        {
            ExcludeControlsByProperties();
            HideControlsByViewScheme();
            CheckControlsVisibilityRules();

            var allControls = GetAllControls();
            for (int i = 0; i < allControls.Count; i++)
            {
                var control = allControls[i];
                for (int j = 0; j < control.ControlDef.MasterNames.Count; j++)
                {
                    var master = allControls.Find(control.ControlDef.MasterNames[j]);
                    if (master != null)
                    {
                        master.AddSlaveControl(control);
                    }
                }

                // Open-diagram controls are hidden outside edit mode and for users without
                // diagram designer access.
                if (control.SubType == "OpenDiagram")
                {
                    if (viewMode != AppViewMode.Edit || !ms.User.HasDiagramDesignerAccess)
                    {
                        control.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Works in two passes. The first builds a map from original control names to values for
        /// every control that has a definition. The second evaluates visibility, read-only and
        /// presence conditions only for the controls in controls2Check, against that map.
        /// </summary>
        public void CheckControlConditions(AlfaControlArray controls2Check)
        {
            AlfaNameValueCollection controlNameValues = new AlfaNameValueCollection();
            var allControls = GetAllControls();
            for (int i = 0; i < allControls.Count; i++)
            {
                if (allControls[i].ControlDef == null)
                {
                    continue;
                }

                // Value controls and enum controls contribute their Data, checked combo boxes
                // contribute their selected items, and any other control type contributes
                // GetControlValue by name.
                var isEnum = allControls[i].SubType == "Enum";
                var value = "";

                if (allControls[i].Type == "ValueControl" || isEnum)
                {
                    value = allControls[i].Data;
                }
                else if (allControls[i].Type == "CheckedComboBox")
                {
                    // Selected items are comma-joined. Example: items X and Y selected and Z not
                    // give "X,Y".
                    if (!AlfaDataSet.IsNullOrEmpty(allControls[i].DataSet))
                    {
                        for (int j = 0; j < allControls[i].DataSet.Count; j++)
                        {
                            if (allControls[i].DataSet[j].IsSelected)
                            {
                                if (!string.IsNullOrEmpty(value))
                                {
                                    value += ",";
                                }
                                value += allControls[i].DataSet[j].ToString(true);
                            }
                        }
                    }
                }
                else
                {
                    value = GetControlValue(allControls[i].Name);
                }

                // Blank values are left out of the map instead of being added as empty entries.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    var originaName = allControls[i].ControlDef.GetControlOriginalName();
                    controlNameValues.Add(originaName, value);
                }
            }

            for (int i = 0; i < controls2Check.Count; i++)
            {
                var control = controls2Check[i];
                // A hidden control with no visibility conditions stays hidden and is not
                // evaluated. Any other control's Visible is overwritten with the result of its
                // visibility conditions.
                if (control.Visible ||
                    (control.ControlDef.VisibilityConditions != null && control.ControlDef.VisibilityConditions.Count != 0))
                {
                    var res = ModelSource.ExecuteConditions(control.ControlDef.VisibilityConditions, string.Format(Tr.Translate("Control {0}"), control.ControlDef, Name),
                        controlNameValues, BaseReference, ContextReference);
                    control.Visible = res.IsOk;

                    if (control.Visible)
                    {
                        // Evaluated only for visible controls; a true read-only condition disables
                        // the control.
                        if (control.ControlDef.ReadOnlyCondition != null && !control.ControlDef.ReadOnlyCondition.IsEmpty)
                        {
                            res = ModelSource.ExecuteCondition(control.ControlDef.ReadOnlyCondition, string.Format(Tr.Translate("Control {0}"), control.ControlDef, Name),
                                controlNameValues, BaseReference, ContextReference);
                            control.Enabled = !res.IsOk;
                        }

                        // Presence is evaluated only for controls that are visible and enabled.
                        // True sets the definition's Presence to Always, false sets it to None.
                        if (control.Enabled)
                        {
                            if (control.ControlDef.PresenceCondition != null && !control.ControlDef.PresenceCondition.IsEmpty)
                            {
                                res = ModelSource.ExecuteCondition(control.ControlDef.PresenceCondition, string.Format(Tr.Translate("Control {0}"), control.ControlDef, Name),
                                controlNameValues, BaseReference, ContextReference);
                                control.ControlDef.Presence = res.IsOk ? QuanoLix.PropPresence.Always : QuanoLix.PropPresence.None;
                            }

                            if (control.PresentationObject != null)
                            {
                                CVSetVisibility(control.PresentationObject);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A customization from the local view scheme takes priority; the name without
        /// "_Customized" is tried as a fallback. When one is found, its excluded controls are
        /// removed and solution settings are not consulted. Otherwise the solution's report, editor
        /// or view settings, chosen by view kind, remove controls marked NoAccess and may replace
        /// the caption. Exceptions are logged at debug level and swallowed, so removals made before
        /// a failure remain.
        /// </summary>
        public void HideControlsByViewScheme()
        {
            try
            {
                AlfaViewCstm viewCstm = null;
                string viewObjectName = viewDef.Name;
                string classAndStereotypeName = "";

                if (!baseReference.IsEmpty)
                {
                    classAndStereotypeName = ms.GetClassAndStereotypeName(baseReference);
                }

                if (classAndStereotypeName != "")
                {
                    // Example: view name "V" with class-and-stereotype name "C" gives "V:C".
                    viewObjectName = viewObjectName + ":" + classAndStereotypeName;
                }

                if (localViewScheme != null)
                {
                    viewCstm = localViewScheme.GetViewCustomization(ViewDef.Name, viewDef.Type, true);
                    if (viewCstm == null && ViewDef.Name.EndsWith("_Customized"))
                    {
                        viewCstm = localViewScheme.GetViewCustomization(ViewDef.Name.Replace("_Customized", ""), viewDef.Type, true);
                    }

                    if (viewCstm != null)
                    {
                        for (int i = 0; i < viewCstm.ExcludedControls.Count; i++)
                        {
                            var control = FindControlByName(viewCstm.ExcludedControls[i]);
                            // A control is removed from whichever parent holds it; one whose
                            // parent is neither an AlfaControl nor an AlfaView stays.
                            if (control != null && control.Parent != null)
                            {
                                var containerControl = control.Parent as AlfaControl;
                                if (containerControl != null)
                                {
                                    containerControl.Controls.Remove(control);
                                }
                                else
                                {
                                    var parentView = control.Parent as AlfaView;
                                    if (parentView != null)
                                    {
                                        parentView.Controls.Remove(control);
                                    }
                                }
                            }
                        }
                        return;
                    }
                }

                AlfaView settingsview = null;
                string settingsClassAndSterotypeName = "";

                // When the view field is set, its name is used with the combined view and class
                // key; otherwise this view's own name is used with the class key only.
                if (view != null)
                {
                    settingsview = view;
                    settingsClassAndSterotypeName = viewObjectName;
                }
                else
                {
                    settingsview = this;
                    settingsClassAndSterotypeName = classAndStereotypeName;
                }

                if (settingsview != null)
                {
                    QuanoLix.ClassViewSettings config = null;
                    if (IsReportView)
                    {
                        config = ms.Solution.GetClassReportSettings(settingsClassAndSterotypeName, settingsview.Name);
                    }
                    else if (IsEditor)
                    {
                        config = ms.Solution.GetClassEditorSettings(settingsClassAndSterotypeName, settingsview.Name);
                    }
                    else
                    {
                        config = ms.Solution.GetClassViewSettings(settingsClassAndSterotypeName, settingsview.Name);
                    }

                    if (config != null)
                    {
                        // A blank caption in the settings keeps the current caption.
                        Caption = string.IsNullOrWhiteSpace(config.Caption) ? Caption : config.Caption;
                        config.Controls.ForEach(cSet =>
                        {
                            if (cSet.AccessRight == ViewAccessRight.NoAccess)
                            {
                                var control = FindControlByName(cSet.Name);
                                if (control != null && control.Parent != null)
                                {
                                    var containerControl = control.Parent as AlfaControl;
                                    if (containerControl != null)
                                    {
                                        containerControl.Controls.Remove(control);
                                    }
                                    else
                                    {
                                        var parentView = control.Parent as AlfaView;
                                        if (parentView != null)
                                        {
                                            parentView.Controls.Remove(control);
                                        }
                                    }
                                }
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
        }

        /// <summary>
        /// Skipped when a context instance exists, the base reference is empty, or no instance
        /// resolves from it. The excluded set is the solution's excluded properties for the class,
        /// minus the local solution's base properties when the local solution has class settings.
        /// </summary>
        public void ExcludeControlsByProperties()
        {
            if (contextInstance != null)
            {
                return;
            }

            if (baseReference.IsEmpty)
            {
                return;
            }


            var baseInstance = GetActualInstance(baseReference);
            if (baseInstance == null)
            {
                return;
            }

            var className = baseInstance.ClassAndStereotypeName;

            var excludedProperties = ms.Solution.GetClassExcludedProperties(className);
            if (LocalSolution?.ClassSettings.Count > 0)
            {
                var basePropertiesHash = LocalSolution.GetClassBaseProperties(className);
                if (basePropertiesHash.Count > 0)
                {
                    excludedProperties = excludedProperties.Difference(basePropertiesHash);
                }
            }

            if (excludedProperties.Count == 0)
            {
                return;
            }

            // Iterates backwards so that RemoveAt does not shift controls that have not been
            // visited yet.
            for (int i = controls.Count - 1; i >= 0; i--)
            {
                AlfaControl control = controls[i];


                if (!string.IsNullOrEmpty(control.PropertyName) && !string.IsNullOrEmpty(viewDef.ClassName))
                {
                    var viewClass = ModelSource.FindClassByName(viewDef.ClassName);
                    // A control bound to a mandatory property of the view's class is kept, and its
                    // children are not filtered either.
                    if (viewClass != null && viewClass.IsPropertyMandatory(control.PropertyName))
                    {
                        continue;
                    }
                }

                if (excludedProperties.Contains(control.PropertyName))
                {
                    controls.RemoveAt(i);
                    continue;
                }

                // Controls that stay pass the excluded set on so their nested controls are
                // filtered the same way.
                control.ExcludeControlsByProperties(excludedProperties);
            }
        }

        #endregion
    }
}
