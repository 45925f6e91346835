/*
 * Builds the view's content from a view link string. CreateFromString passes the link to
 * PrepareViewFromViewLink, which returns the view type, name and whether show mode is forced. It
 * then dispatches on the type: object-like views are rebuilt through RecreateObjectView, and the
 * other types go to a Prepare*ViewDef helper that returns an AlfaViewDef and also sets caption,
 * header, help and viewType fields as side effects. SetupViewByViewDef then applies the
 * definition: it opens a new "View" globals scope, copies data workbench entries from the parent
 * scope, applies rights, runs Init and attaches the workbench toolbar menu. ms.CacheInstancesTmp
 * stays true for the whole sequence and is reset in a finally block.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using AlfaCore.DataQualityRules;
using static AlfaCore.Design.ExpandModule;
using ObdaLix;
using PrideRen.DataWorkbench;
using PrideRen.Expand;
using PrideRen.Helpers;
using MibeNor;
using ObveVo;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen
{
    /// <summary>
    /// Implements view logic.
    /// </summary>
    public partial class AlfaView : AlfaPresentationObject, IAlfaView
    {
        /// <summary>
        /// Acts only for views that are not data workbenches themselves and whose globals hold a
        /// non-empty DataWorkbench_Name. The workbench object stored under DataWorkbench_Object
        /// then adds its toolbar menu to the first presentation object. SetupViewByViewDef calls
        /// this after Init, once presentation objects exist. A missing workbench or a missing
        /// presentation object makes it do nothing.
        /// </summary>
        private void CheckAndCreateVisualizeButtonFromDataWorkbench()
        {
            if (IsDataWorkbench)
                return;
            if (string.IsNullOrEmpty((string?)Globals["DataWorkbench_Name"]))
                return;
            AlfaDataWorkbench? wb = Globals["DataWorkbench_Object"] as AlfaDataWorkbench;
            if (wb != null)
            {
                AlfaPresentationObject? po = GetFirstPresentationObject();
                if (po != null)
                    wb.CreateToolbarMenu(po);
            }
        }


        /// <summary>
        /// Runs right after SetupViewByViewDef replaces globals with a new scope, so Parent is the
        /// previous scope and the copies land in the new one.
        /// </summary>
        private void CheckAndCopyGlobalsFromParent()
        {
            if (Globals.Parent != null)
            {
                // When the parent carries ShowDWBMenu, the workbench name and object, both base
                // keys and every InternalCntxParam_ key are carried over. Otherwise only the
                // workbench object is passed on, so the next view can navigate within the same
                // session.
                if (Globals.Parent.AllKeys.Contains("ShowDWBMenu"))
                {
                    foreach (string s in Globals.Parent.AllKeys)
                    {
                        if (s == "DataWorkbench_Name" || s == "@BASES" ||
                            s == "DataWorkbench_Object" || s == ":BASES" || s.StartsWith("InternalCntxParam_"))
                        {
                            // Only keys the parent actually has are visited, so absent keys are
                            // never created here.
                            Globals[s] = globals.Parent[s];
                        }
                    }
                }
                else if (Globals.Parent.AllKeys.Contains("DataWorkbench_Object"))
                {
                    //
                    // Clone the data workbench session for possible navigation to the next view
                    //
                    Globals["DataWorkbench_Object"] = globals.Parent["DataWorkbench_Object"];
                }

                // The drill-down navigation flag is copied on its own, whichever branch ran above.
                if (Globals.Parent.AllKeys.Contains(AlfaDataWorkbench.IsNavToDrillDown))
                {
                    Globals[AlfaDataWorkbench.IsNavToDrillDown] = globals.Parent[AlfaDataWorkbench.IsNavToDrillDown];
                }
            }
        }

        /// <summary>
        /// Creates a view from the specified string.
        /// </summary>
        /// <param name="aStr">The view specification.</param>
        public void CreateFromString(string aStr)
        {
            AlfaViewManager vm = ms.ViewManager;
            AlfaViewDef? aViewDef = null;
            // Set before the link is parsed and cleared only in the finally block, so it stays on
            // through SetupViewByViewDef and Init, and is reset even when parsing throws.
            ms.CacheInstancesTmp = true;
            try
            {
                string aViewName;
                AlfaViewType aViewType;
                bool bShowModeLocal;
                (aViewName, aViewType, aStr, bShowModeLocal) = PrepareViewFromViewLink(aStr);
                try
                {
                    // Types not listed here leave aViewDef null, and SetupViewByViewDef then
                    // returns without doing anything.
                    switch (aViewType)
                    {
                        // Object view or class hierarchy view
                        case AlfaViewType.ObjectView:
                        case AlfaViewType.HierarchyView:
                        case AlfaViewType.GuidedDataView:
                            {
                                // These branches build an AlfaObjectView directly and never assign
                                // aViewDef. The later SetupViewByViewDef call therefore returns at
                                // once, and the ViewType set here is the only view-level state
                                // updated.
                                RecreateObjectView(aStr);
                                ViewType = aViewType;
                                break;
                            }
                        // Picture
                        case AlfaViewType.Picture:
                            {
                                // The caption is the base reference image. The definition holds a
                                // single Html control docked to fill the view, with the view name
                                // as its Source and a fresh runtime ID.
                                Caption = CreateBaseRefImage(baseReference);
                                aViewDef = new AlfaViewDef();
                                aViewDef.SetRunTimeId(AlfaViewManager.GetNextRuntimeID());
                                aViewDef.Name = "ShowView_" + aViewName;
                                AlfaControlDef aControlDef = new AlfaControlDef();
                                aControlDef.Name = "_torlafenInstanceShow";
                                aControlDef.Type = "Html";
                                aControlDef.Dock = "Fill";
                                aControlDef.TabIndex = 0;
                                aControlDef.Source = aViewName;
                                aViewDef.Controls.Add(aControlDef);
                                break;
                            }
                        // Report
                        case AlfaViewType.Report:
                            {
                                // A configuration part in the name is moved into ConfigName, and
                                // only the bare report name is used for lookup.
                                aViewName = SetViewConfigName(aViewName, aViewType);
                                AlfaReport? photonReport = ms.ReportManager.GetReport(aViewName);
                                // A missing report, or an admin-only report opened by a non-admin
                                // profile, yields an error view definition instead of the report.
                                if (photonReport == null)
                                {
                                    aViewDef = AlfaReport.GetReportErrorView(photonReport, aViewName, false);
                                    viewType = AlfaViewType.GraphicView;
                                }
                                else if (photonReport.IsRestrictedToAdminProfiles && ms.User != null && ms.User.CurrentProfile != null && !ms.User.CurrentProfile.IsAdmin)
                                {
                                    aViewDef = AlfaReport.GetReportErrorView(photonReport, aViewName, true);
                                    viewType = AlfaViewType.GraphicView;
                                }
                                else
                                {
                                    aViewDef = PrepareReportViewDef(photonReport, aViewName);
                                    // chartViewsSupport is taken from the definition's OwnerTag
                                    // only when that tag is an AlfaReport; otherwise it becomes
                                    // null.
                                    this.chartViewsSupport = (aViewDef?.OwnerTag as AlfaReport)?.ChartVewsSupport;
                                    PresUsageInfo = ms.PresUsageManager.RegisterReport(photonReport, BaseReference);
                                    // Read-only users always get rights checking, even when the
                                    // definition turned it off.
                                    if (!aViewDef.CheckRights && ms.User.IsReadOnlyUser)
                                        aViewDef.CheckRights = true;
                                }
                                break;
                            }
                        // Graphic view
                        case AlfaViewType.GraphicView:
                            {
                                aViewName = SetViewConfigName(aViewName, aViewType);

                                aViewDef = PrepareGraphicViewDef(aViewName);
                                PresUsageInfo = ms.PresUsageManager.RegisterView(aViewDef, BaseReference, true);
                                break;
                            }
                        // Data Workbench
                        case AlfaViewType.DataWorkbench:
                            {
                                // Passes the manager's lookup and a factory lambda, so
                                // PrepareDataWorkbenchViewDef can also be driven by other loaders
                                // and factories.
                                aViewDef = PrepareDataWorkbenchViewDef(
                                    aViewName,
                                    ms.DataWorkbenchManager.GetDataWorkbench,
                                    (AlfaModelSource ms, DataWorkbenchDef wbDef, bool bEmbedded, string perspectiveName) => new AlfaDataWorkbench(ms, wbDef, bEmbedded, perspectiveName, false)
                                );
                                PresUsageInfo = ms.PresUsageManager.RegisterDataWorkbench(aViewName, BaseReference);
                                break;
                            }
                        //Expand Designer
                        case AlfaViewType.ExpandDesigner:
                            {
                                aViewDef = PrepareExpandDesignerViewDef(aViewName);
                                break;
                            }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the branches is logged. It is replaced by an error view
                    // only when Application is set; otherwise aViewDef keeps whatever value it
                    // had, which is null if the throw came before assignment.
                    LogHelper.WriteError(LogSubjects.Presentation, "AlfaView.CreateFromString Exception: ", e, false);
                    if (Application != null)
                    {
                        aViewDef = CreateErrorViewDef(e, Application.DebugMode);
                    }
                }

                // The forced show-mode flag from an offline report result becomes the
                // hide-command-buttons argument.
                SetupViewByViewDef(aViewDef, aViewType, bShowModeLocal);
            }
            finally
            {
                ms.CacheInstancesTmp = false;
            }
        }

        /// <summary>
        /// Splits a view link into type and trimmed name, fills in the class default view when the
        /// link names no target, and records creationInfo. Returns the link, possibly rebuilt, and
        /// whether show mode was forced.
        /// </summary>
        internal (string viewName, AlfaViewType viewType, string link, bool bShowModeLocal) PrepareViewFromViewLink(string viewLink)
        {
            bool shouldForceShowMode = false;
            string aViewName = viewLink;
            // ParseViewLink removes the type part from aViewName through the ref parameter and
            // returns the type.
            AlfaViewType viewType = AlfaObjectDef.ParseViewLink(ref aViewName);
            aViewName = aViewName.Trim();
            // With an empty name and a base instance, object and guided-data links get the class's
            // default view name. The link is rebuilt so creationInfo stores the resolved target.
            // Other types keep the empty name and fail the check below.
            if (string.IsNullOrEmpty(aViewName) &&
                (null != baseInstance))
            {
                if (viewType == AlfaViewType.ObjectView)
                {
                    // no navigation target, use default object view
                    aViewName = this.ms.Solution.GetClassContentArea(baseInstance.ClassAndStereotypeName);
                    viewLink = AlfaObjectDef.CreateViewLink(viewType, aViewName);
                }

                if (viewType == AlfaViewType.GuidedDataView)
                {
                    // no navigation target, use default object view
                    aViewName = this.ms.Solution.GetClassGuidedDataView(baseInstance.ClassAndStereotypeName);
                    viewLink = AlfaObjectDef.CreateViewLink(viewType, aViewName);
                }
            }

            if (string.IsNullOrEmpty(aViewName))
            {
                throw new PrideRenException(Tr.Translate("Invalid URL"));
            }

            // Report-result links switch on the captured context. The offline state manager then
            // supplies the real view type and name, and when it demands show mode the view becomes
            // read-only in show mode.
            if (viewType == AlfaViewType.ReportResult)
            {
                _bUseCapturedContext = true;
                (viewType, aViewName, shouldForceShowMode) = OfflineExecutionStateManager.PrepareOfflineResultView(this, aViewName);

                if (shouldForceShowMode)
                {
                    bShowMode = true;
                    viewMode = AppViewMode.ReadOnly;
                    shouldForceShowMode = true;
                }
            }

            // For a view that is itself a data workbench, the link is rebuilt from the parsed type
            // and the trimmed name.
            if (IsDataWorkbench && viewType == AlfaViewType.DataWorkbench)
            {
                viewLink = AlfaObjectDef.CreateViewLink(viewType, aViewName);
            }
            // Built after any forced show mode is applied, so IsShowMode already reflects it.
            creationInfo = new ViewCreationInfo(viewLink, baseReference, IsShowMode, null);

            return (aViewName, viewType, viewLink, shouldForceShowMode);
        }

        /// <summary>
        /// A null definition, which is the case for object-like views and failed creations without
        /// an Application, leaves every field unchanged.
        /// </summary>
        internal void SetupViewByViewDef(AlfaViewDef? aViewDef, AlfaViewType aViewType, bool bHideCommandButtons)
        {
            if (aViewDef == null)
                return;

            viewType = aViewType;
            SetViewDef(aViewDef);

            // Chains a new "View" scope onto the current globals. CheckAndCopyGlobalsFromParent
            // depends on this step having run first.
            globals = globals.CreateNext("View");

            //
            // Data Workbench INITIAL_DAMA_EMBEDDED
            //
            CheckAndCopyGlobalsFromParent();

            // The current bookmark's local variables are merged into the view's LocalVars before
            // Init runs.
            if (ms.Solution.CurrentBookMark != null)
            {
                // add view's logvars to the global logvars
                LocalVars.Set(ms.Solution.CurrentBookMark.LocalVars);
            }

            //
            // Add current user accessibility to the view
            //
            SetRightsMode();

            // SetRightsMode runs before Init, and the workbench menu is added only after Init.
            Init();
            CheckAndCreateVisualizeButtonFromDataWorkbench();

            if (bHideCommandButtons)
            {
                // Every traversed control of type "Button" is hidden, leaving a display-only view.
                foreach (var ctrl in TraverseControls().Where(ctrl => ctrl.Type == "Button"))
                {
                    ctrl.Visible = false;
                }
            }

            // Only views not embedded in a content area load data quality rule violations from the
            // database for their base reference.
            if (this.HostingContentAreaItemType == HostingContentAreaItemTypes.NotEmbedded)
            {
                this.ViolatedDataQualityRules = DataQualityRulesManager.ReadDataQualityFromDB(
                    this.BaseReference,
                    this.ModelSource);
            }
        }

        /// <summary>
        /// ConfigName is overwritten only when the name carries a configuration part, so an earlier
        /// value survives otherwise. Returns the name with that part removed.
        /// </summary>
        private string SetViewConfigName(string aViewName, AlfaViewType aViewType)
        {
            var result = AlfaObjectView.ParseViewNameForConfiguration(aViewName, aViewType);
            if (!string.IsNullOrEmpty(result.configName))
            {
                ConfigName = result.configName;
            }

            return result.name;
        }

        /// <summary>
        /// Recreates the object view.
        /// </summary>
        public void RecreateObjectView()
        {
            // Rebuilds the link from the current ObjectView, which must not be null. A workspace
            // definition gives a hierarchy link, else a guided-data definition gives a guided
            // link, else the object view definition name gives an object view link.
            string viewName = AlfaObjectDef.CreateViewLink(
                ObjectView!.WorkSpaceDef != null ? AlfaViewType.HierarchyView : ObjectView!.GuidedDataViewDef != null ? AlfaViewType.GuidedDataView : AlfaViewType.ObjectView,
                ObjectView!.WorkSpaceDef != null ? ObjectView!.WorkSpaceDef.Name : ObjectView!.GuidedDataViewDef != null ? ObjectView!.GuidedDataViewDef.Name : ObjectView!.ObjectViewDef!.Name);

            RecreateObjectView(viewName);
        }

        /// <summary>
        /// Recreates the object view with the specified view name.
        /// </summary>
        /// <param name="objViewName">The name of the object view to re-create.</param>
        public void RecreateObjectView(string objViewName)
        {
            // The initial selection comes from contextArgs, read as "|"-separated name:value
            // pairs. For "a:1|argselectedbuttonkey:Tab2" it becomes "Tab2". Pairs that do not
            // split into exactly two parts are skipped, and the first matching pair wins.
            string selectedViewEntry = "";
            if (!string.IsNullOrEmpty(contextArgs))
            {
                foreach (string s in new AlfaStrArray(contextArgs, "|"))
                {
                    AlfaStrArray sa = new AlfaStrArray(s, ":");
                    if (sa.Count == 2)
                    {
                        string aNome = sa[0]; //nome
                        string aValor = sa[1]; //valor
                        if (aNome == "argselectedbuttonkey")
                        {
                            selectedViewEntry = aValor;
                            break;
                        }
                    }
                }
            }
            //
            // maintain the state of the object view
            //
            string lastActionViewEntry = "";
            List<string> visibleViewEntries = new List<string>();
            // State carried into the new view: the last action entry, and the qualified names of
            // the view entries under the selected tab.
            if (objectView != null)
            {
                lastActionViewEntry = objectView.LastActionViewEntry;
                int selectedIndex = -1;
                if (objectView.TabRoot.MenuItems.Count > 0)
                {
                    for (int i = 0; i < objectView.TabRoot.MenuItems.Count; i++)
                    {
                        if (objectView.TabRoot.MenuItems[i].Selected)
                        {
                            selectedIndex = i;
                            break;
                        }
                    }
                }
                // With no selected tab, index 0 is used. ContentRoot must have an item at the
                // chosen index.
                if (selectedIndex == -1)
                {
                    selectedIndex = 0;
                }

                AlfaButton tabCB = objectView.ContentRoot.MenuItems[selectedIndex];
                for (int i = 0; i < tabCB.MenuItems.Count; i++)
                {
                    AlfaViewEntry? viewEntry = tabCB.MenuItems[i].OvRuntimeOptions().ViewEntry;
                    visibleViewEntries.Add(viewEntry.QualifiedName);
                }
            }

            // A tab selected in the existing view overrides the selection taken from the context
            // arguments.
            if (objectView != null)
            {
                if (objectView.TabRoot.MenuItems.Count > 0)
                {
                    for (int i = 0; i < objectView.TabRoot.MenuItems.Count; i++)
                    {
                        AlfaButton cbTab = objectView.TabRoot.MenuItems[i];
                        if (cbTab.Selected)
                        {
                            selectedViewEntry = cbTab.Name;
                            break;
                        }
                    }
                }
            }

            // The old view is cleared before it is replaced. The preserved state is assigned
            // before CreateFromString so the new view can use it while it builds.
            if (objectView != null)
            {
                objectView.Clear();
            }

            objectView = new AlfaObjectView(this);
            objectView.LastActionViewEntry = lastActionViewEntry;
            objectView.VisibleViewEntries = visibleViewEntries;
            objectView.CreateFromString(objViewName, selectedViewEntry);
        }

        /// <summary>
        /// Loads and authorizes the workbench definition, then either reuses or creates the
        /// workbench object and stores it in globals. Returns the object's view definition, and
        /// sets header, caption and viewType as side effects.
        /// </summary>
        internal AlfaViewDef? PrepareDataWorkbenchViewDef(string aViewName, Func<string, DataWorkbenchDef?> loadWorkBenchDef, Func<AlfaModelSource, DataWorkbenchDef, bool, string, AlfaDataWorkbench> createNewWorkBench)
        {
            // The name is parsed twice. The first call stores ConfigName and gives the bare name
            // for lookup, and the second supplies the variant (perspective) and configuration
            // parts.
            var viewName = SetViewConfigName(aViewName, AlfaViewType.DataWorkbench);
            var viewNameInfo = AlfaObjectView.ParseViewNameForConfiguration(aViewName, AlfaViewType.DataWorkbench);

            DataWorkbenchDef? wbDef = loadWorkBenchDef.Invoke(viewName);
            if (wbDef == null)
            {
                throw new AlfaException(AlfaError.GenericError_DataWorkbenchNotFound, string.Format(Tr.Translate("Data Workbench'{0}' is not found."), viewName));
            }

            // Throws when the solution's workspaces do not match the definition and its class.
            if (!ms.Solution.IsMatchWorkspaces(wbDef, wbDef.ClassName))
            {
                throw new AlfaException(Tr.Translate("You are not authorized to view this Data Workbench."));
            }
            string perspective = string.Empty;
            bool perspectiveDataCollected = false;
            perspective = viewNameInfo.variantName;
            // A variant equal to the OnSwitchToDatabasePerspective event name means no
            // perspective. It also sets perspectiveDataCollected, which disables both reuse paths
            // below, so a new workbench is always created.
            if (perspective == DataWorkbench.AlfaDataWorkbench.EventType.OnSwitchToDatabasePerspective.ToString())
            {
                perspective = string.Empty;
                perspectiveDataCollected = true;
            }

            string? configName = viewNameInfo.configName;
            // A new definition built from the loaded one, carrying its Reference and the
            // configuration name from the link.
            wbDef = new DataWorkbenchDef(wbDef) { Reference = wbDef.Reference, ConfigName = configName };

            AlfaDataWorkbench? dataWorkbench = null;

            AlfaDataWorkbench? globalDataWorkbench = (AlfaDataWorkbench?)Globals["DataWorkbench_Object"];
            bool? initialEmbeddingMode = (bool?)Globals["Initial_DataWorkbench_Embedded"];

            var embedded = HostingContentAreaItemType != HostingContentAreaItemTypes.NotEmbedded;
            bool createNewWorkBenchObject = true;
            if (!embedded)
            {
                // Reuse happens only for non-embedded views. An existing global workbench that
                // started embedded and has the same name is set up again without persisting
                // changes.
                if (globalDataWorkbench != null && !perspectiveDataCollected && globalDataWorkbench.InitialEmbedded && globalDataWorkbench.Def.Name.Equals(wbDef.Name))
                {
                    globalDataWorkbench.PersistChanges = false;
                    dataWorkbench = AlfaDataWorkbench.SetupDataWorkbenchFromExisting(globalDataWorkbench, embedded, perspective);

                    createNewWorkBenchObject = false;
                }
                else if (!perspectiveDataCollected && initialEmbeddingMode == true)
                {
                    dataWorkbench = createNewWorkBench.Invoke(ms, wbDef, embedded, perspective);
                    dataWorkbench.InitialEmbedded = true;
                    dataWorkbench.PersistChanges = false;

                    createNewWorkBenchObject = false;
                }
            }

            // Embedded views and every case not reused above get a plain new workbench.
            if (createNewWorkBenchObject)
            {
                dataWorkbench = createNewWorkBench.Invoke(ms, wbDef, embedded, perspective);
            }

            // Stored so the toolbar menu step and child views (through
            // CheckAndCopyGlobalsFromParent) can reach this workbench.
            Globals["DataWorkbench_Object"] = dataWorkbench;

            AlfaViewDef aViewDef = dataWorkbench!.CreateViewDef();

            bHasHeader = aViewDef.HasObjectCaption && aViewDef.ShowHeader;
            viewType = AlfaViewType.GraphicView;
            Caption = aViewDef.Caption;
            SubCaption = aViewDef.Comment;

            return aViewDef;
        }

        private AlfaViewDef PrepareExpandDesignerViewDef(string aViewName)
        {
            // The name must parse as a Designers value, and a numeric string also parses. The
            // factory comes from the service provider; GetRequiredService throws when it is not
            // registered.
            if (!Enum.TryParse(aViewName, out Designers designer))
                throw new AlfaException(string.Format(Tr.Translate("Unknown Expand Designer '{0}'"), aViewName));
            var viewDef = this.ms.ServiceProvider
                .GetRequiredService<IExpandDesignerFactory>()
                .CreateViewDef(this.ms, designer);
            // As with workbenches, the header is shown only when the definition has both an object
            // caption and a visible header.
            bHasHeader = viewDef.HasObjectCaption && viewDef.ShowHeader;
            viewType = AlfaViewType.GraphicView;
            Caption = viewDef.Caption;
            SubCaption = viewDef.Comment;
            return viewDef;
        }

        private AlfaViewDef? PrepareReportViewDef(AlfaReport aReport, string aViewName)
        {
            // Both captions are cleared first, so an inactive report shows none of the previous
            // view's text.
            Caption = "";
            subCaption = "";

            AlfaViewDef? aViewDef;
            // An inactive report gets an error view, and the base reference and help fields are
            // left as they were.
            if (aReport.State != AlfaReport.States.Active)
            {
                aViewDef = AlfaReport.GetReportErrorView(aReport, aViewName, false);
            }
            else
            {
                aViewDef = aReport.CreateTmpView(ms);
                if (aViewDef == null)
                {
                    throw new PrideRenException(Tr.Translate("Cannot create the report view."));
                }
                formatStr = aViewDef.FormatString;
                bHasHeader = aViewDef.HasObjectCaption && aViewDef.ShowHeader;
                // When the report defines a base reference query, the first result row's reference
                // replaces the base reference.
                AlfaReference reportBaseReference = GetReportBaseReference(aReport, baseReference);
                if (!reportBaseReference.Equals(baseReference))
                {
                    SetBaseReference(reportBaseReference);
                }

                // If the base reference is still empty, contextArgs is tried as a reference
                // string. Parse failures are only logged at debug level.
                if (baseReference.IsEmpty && !string.IsNullOrEmpty(contextArgs))
                {
                    try
                    {
                        AlfaReference r = new AlfaReference(contextArgs);
                        if (!r.IsEmpty)
                            SetBaseReference(r);
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e, false);
                    }
                }

                // The caption is the base reference image with the view caption. The translated
                // caption is used directly when that result is empty.
                SetViewCaption(aViewDef);
                if (Caption == "")
                {
                    Caption = Tr.TranslateMM(aViewDef.Caption);
                }
                subCaption = aViewDef.Comment;

                if (aViewDef.StandardHelpVisible)
                {
                    helpFile = AlfaHelpManager.GetHelpFile(ms, aViewDef.HelpFile, aViewDef.HelpIndex);
                }

                string help = aViewDef.CustomHelpIndex;
                help = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, help);

                // A custom help link is kept only as a well-formed absolute URI; a relative link
                // such as "help/x.html" becomes "".
                if (!string.IsNullOrEmpty(help) && Uri.IsWellFormedUriString(help, UriKind.Absolute))
                {
                    customHelpFile = help;
                }
                else
                {
                    customHelpFile = "";
                }

                string automatedHelp = aViewDef.AutomatedHelpIndex;
                automatedHelp = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, automatedHelp);
                automatedHelp = AutomatedHelp.GetAutomatedHelpFile(ms, automatedHelp);
                if (!string.IsNullOrEmpty(automatedHelp))
                {
                    automatedHelpFile = automatedHelp;
                }
                else
                {
                    automatedHelpFile = "";
                }
            }

            viewType = AlfaViewType.GraphicView;
            // Activity is recorded with today's date for active and inactive reports alike.
            ms.UserActivityTracking.RegisterReport(aReport, ms.User, DateTime.Today);
            return aViewDef;
        }

        private AlfaViewDef? PrepareGraphicViewDef(string aViewName)
        {
            // When the view manager does not know the name, a splash screen name gives the splash
            // view. Otherwise, with a guided project loaded, a matching start view is used and is
            // bound to this view.
            AlfaViewDef? aViewDef = ms.ViewManager.GetGraphicViewDef(aViewName);

            if (aViewDef == null)
            {
                if (AlfaPresentationSplashScreenBuilder.IsSplashScreenView(aViewName))
                {
                    aViewDef = SplashScreen.GetViewDef(ms);
                }
                else if (ms.GPManager?.MainRuntimeProject != null)
                {
                    // Guided projects use the GP start view definition (adhoc created)

                    GPStartView? guidedStartView = GetStarViewForNavigation(ms, aViewName);

                    if (guidedStartView != null)
                    {
                        aViewDef = guidedStartView.ViewDef;
                        guidedStartView.View = this;
                    }
                }
            }

            // Checked in order: missing definition, admin-only restriction, solution exclusion,
            // then form views, which cannot be a navigation target.
            if (aViewDef == null)
            {
                throw new PrideRenException(String.Format(Tr.Translate("Cannot find the view {0}."), aViewName));
            }
            else if (IsViewProfileRestricted(ms, aViewDef))
            {
                throw new AlfaException(Tr.Translate("Your current user profile does not permit navigating to the selected view."));
            }
            else if (ms.Solution.IsViewExcluded(aViewDef))
            {
                throw new PrideRenException(String.Format(Tr.Translate("Access to the view {0} is denied."), aViewName));
            }
            else if (aViewDef.Type == AlfaViewDef.Types.FormView)
            {
                throw new PrideRenException(Tr.Translate("Cannot navigate to the editor."));
            }

            formatStr = aViewDef.FormatString;
            this.bHasHeader = aViewDef.HasObjectCaption && aViewDef.ShowHeader;
            // Caption and subcaption are set here only when the header is shown. For base image
            // "Order 42" and caption "Details", Caption becomes "Order 42 (Details)".
            if (this.bHasHeader)
            {
                SetViewCaption(aViewDef);
                if (Caption == "")
                {
                    Caption = Tr.TranslateMM(aViewDef.Caption);
                }
                else
                {
                    // When a caption exists, the subcaption comes from the class's caption
                    // settings for this view. It falls back to the translated view caption when
                    // those settings are blank.
                    var currentClassName = ms.GetClassAndStereotypeName(baseReference);
                    subCaption = ms.Solution.GetClassViewCaptionSettings(currentClassName, aViewDef.Name);
                    if (string.IsNullOrWhiteSpace(subCaption))
                    {
                        subCaption = Tr.TranslateMM(aViewDef.Caption);
                    }
                }
            }

            if (aViewDef.StandardHelpVisible)
            {
                helpFile = AlfaHelpManager.GetHelpFile(ms, aViewDef.HelpFile!, aViewDef.HelpIndex!);
            }

            string help = aViewDef.CustomHelpIndex;
            help = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, help);

            if (!string.IsNullOrEmpty(help) && Uri.IsWellFormedUriString(help, UriKind.Absolute))
            {
                customHelpFile = help;
            }
            else
            {
                customHelpFile = "";
            }

            string automatedHelp = aViewDef.AutomatedHelpIndex;
            automatedHelp = AlfaHelpManager.CreateUrlFromUserCustomHelpLink(ms, automatedHelp);
            automatedHelp = AutomatedHelp.GetAutomatedHelpFile(ms, automatedHelp);
            if (!string.IsNullOrEmpty(automatedHelp))
            {
                automatedHelpFile = automatedHelp;
            }
            else
            {
                automatedHelpFile = "";
            }

            // A view whose header is hidden, or whose subcaption stayed empty, gets its translated
            // comment as the subcaption.
            if (string.IsNullOrEmpty(subCaption))
            {
                subCaption = Tr.TranslateMM(aViewDef.Comment);
            }
            viewType = AlfaViewType.GraphicView;
            return aViewDef;
        }

        private void SetViewCaption(AlfaViewDef aViewDef)
        {
            Caption = GetViewCaption(aViewDef);
        }

        /// <summary>
        /// This method gets the view caption.
        /// </summary>
        public string GetViewCaption()
        {
            return GetViewCaption(this.ViewDef);
        }

        /// <summary>
        /// This method gets the view caption.
        /// </summary>
        public string GetViewCaption(AlfaViewDef? aViewDef)
        {
            // The image is empty on any formatting error, and the caption is then the translated
            // view caption alone.
            string aBaseRefImage = CreateBaseRefImage(baseReference);
            string viewCaption = Tr.TranslateMM(aViewDef.Caption);
            if (string.IsNullOrEmpty(aBaseRefImage))
            {
                return viewCaption;
            }
            else
            {
                return aBaseRefImage + " (" + viewCaption + ")";
            }
        }

        /// <summary>
        /// Returns true if the view is restricted to admin profile.
        /// </summary>
        public static bool IsViewProfileRestricted(AlfaModelSource ms, AlfaViewDef? aViewDef)
        {
            // The definition's admin-only flag is passed to the overload below.
            return IsViewProfileRestricted(ms, aViewDef.RestrictToAdminProfiles);
        }

        /// <summary>
        /// Returns true if the view is restricted to admin profile.
        /// </summary>
        public static bool IsViewProfileRestricted(AlfaModelSource ms, bool restrictedByObject)
        {
            // Admin profiles are never restricted. A missing user or profile returns the object's
            // own flag.
            if (ms.User?.CurrentProfile?.IsAdmin == true)
            {
                return false;
            }
            return restrictedByObject;
        }

        /// <summary>
        /// Gets the star view for the specified name.
        /// </summary>
        /// <param name="aViewName">The view name.</param>
        public static GPStartView? GetStarViewForNavigation(AlfaModelSource ms, string aViewName)
        {
            // Searches the guided project's start views first by their ViewDef name, and only if
            // none matches by the start view's own name. A match on the view definition therefore
            // wins.
            GPStartView? aStartViewFound = null;

            if (ms.GPManager?.MainRuntimeProject != null)
            {
                GPStartView? aStartView = null;
                aStartView = aStartView ?? ms.GPManager.MainRuntimeProject.StartViews.FirstOrDefault(aStartView => aStartView?.ViewDef.Name == aViewName);
                aStartView = aStartView ?? ms.GPManager.MainRuntimeProject.StartViews.FirstOrDefault(aStartView => aStartView?.Name == aViewName);

                // A found start view that the profile blocks throws instead of returning null. A
                // null result means no project was loaded or nothing matched.
                if (aStartView != null)
                {
                    if (!ms.User.CurrentProfile.IsGuideViewAllowed(aStartView.Name))
                    {
                        throw new AlfaException(AlfaError.GenericError_BlockedExecutableAccess, String.Format(Tr.Translate("Your current user profile has no access to {0}."), aStartView.Name));
                    }
                    else
                    {
                        aStartViewFound = aStartView;
                    }
                }
            }
            return aStartViewFound;
        }

        /// <summary>
        /// Without a base reference query the given reference is returned. Otherwise the query runs
        /// with row references enabled and the given reference as context, and the first row's
        /// reference is returned, or the original when the result is empty.
        /// </summary>
        private AlfaReference GetReportBaseReference(AlfaReport aReport, AlfaReference aBaseRef)
        {
            if (string.IsNullOrEmpty(aReport.BaseRefQuery))
            {
                return aBaseRef;
            }
            else
            {
                CustomReportExecutor re = new CustomReportExecutor(ms);
                re.SetRowReference = true;
                AlfaDataSet? ds = re.ExecuteQuery(aReport.BaseRefQuery, "", aBaseRef, AlfaReference.Empty);
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    return aBaseRef;
                }
                else
                {
                    var row = ds[0];
                    return row.Reference;
                }
            }
        }

        /// <summary>
        /// Creates the display image of the specified base reference.
        /// </summary>
        public string CreateBaseRefImage(AlfaReference aBaseRef)
        {
            // Any formatting exception is logged at debug level and turned into "", so callers
            // fall back to the plain caption.
            try
            {
                return GetBaseRefImage(ms, aBaseRef, formatStr!, String.Empty);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e, false);
                return "";
            }
        }

        /// <summary>
        /// Returns the base reference image.
        /// </summary>
        public static string GetBaseRefImage(AlfaModelSource ms, AlfaReference aBaseRef, string aFormatStr, string aFormatSql)
        {
            // Forwards to the five-argument overload with true as its last argument.
            return GetBaseRefImage(ms, aBaseRef, aFormatStr, aFormatSql, true);
        }
    }
}
