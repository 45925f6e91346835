/*
 * Runs a report whose query text is stored on a report definition, in one of three dialects: AQL
 * 4.0, AQL 5.0 or native SQL. When the view is entered, it prepares parameter and selector
 * controls for that dialect and adds configuration and chart navigation buttons. When the
 * presentation asks for data, it runs the query directly or through staged offline execution, then
 * applies the result to the grid. A group of OnGetControlData handlers fills list controls and
 * preselects the values already held in the view context. The report, artifactRef and column
 * preference fields are shared state, set on entry and refreshed on each data request, so later
 * handlers rely on earlier ones having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using ITPlanSolution.Helpers;
using PivotTableManager = ITPlanSolution.PivotTableManager;
using AlfaCore.Exceptions;

namespace ITPlanSolution
{
    /// <summary>
    /// Registered in the ViewHandler role, so the framework invokes its AlfaMethod-attributed
    /// members as view events; the instance fields below carry state from one of those event calls
    /// to the next.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class DataWorkbenchReport_ViewHandler : AlfaExecutable
    {
        /// <summary>
        /// The report definition read from the presentation definition's OwnerTag; it is re-read on
        /// every data request, and GetSqlType, SetResult, ExecuteSqlOffline and the button helpers
        /// all read it.
        /// </summary>
        protected AlfaReport report;
        /// <summary>
        /// The base artifact that the query runs against. It starts empty and takes the view's base
        /// reference on entry; before each query it is replaced by the selector value, and then by
        /// a non-empty master reference.
        /// </summary>
        protected AlfaReference artifactRef = AlfaReference.Empty;
        /// <summary>
        /// Set by the Configure, StructureColumns and DsReorderCols actions; while it is true,
        /// ApplyDataSetUserConfiguration writes both column lists back into the view context on
        /// every data load.
        /// </summary>
        protected bool bSveContext;
        protected bool bInitialized;
        /// <summary>
        /// Controls whether OnGetSqlDataSet runs the query. OnEnterView sets it from
        /// ShallExecuteReportOnEnter, OnClickSubmit sets it to true, and the Standard chart view
        /// mode forces it to true on each data request.
        /// </summary>
        protected bool bExecute = true;
        /// <summary>
        /// Temporary instance created on the first Configure or StructureColumns action and reused
        /// on later ones as the target of the column configuration editor.
        /// </summary>
        protected AlfaInstance dsConfigInst = null;
        /// <summary>
        /// Column names the user chose to show, loaded from the ":VISIBLE_COLUMNS" context value;
        /// when the list is empty, no column is hidden.
        /// </summary>
        protected AlfaStrArray visibleColumns = new AlfaStrArray();
        /// <summary>
        /// Display order of the columns, loaded from ":REORDERED_COLUMNS"; when that value is
        /// absent on entry, the list is reset to empty.
        /// </summary>
        protected AlfaStrArray reorderedColumns = new AlfaStrArray();
        
        /// <summary>
        /// Prefix of chart navigation button names, joined to the view name with a colon, e.g.
        /// "ReportChartNavigation:Costs"; OnBeforeNavigate recognises these buttons by the prefix
        /// followed by the colon.
        /// </summary>
        protected const string ChartNavigationPrefix = "ReportChartNavigation";
        /// <summary>
        /// The two pivot table buttons are enabled only when the result has rows, hidden when the
        /// report's analysis mode is Never, and get global parameters set in OnBeforeNavigate.
        /// </summary>
        private const string ActAnPivotTableButtonName = "ShowPivotTable";
        private const string DevExpPivotTableButtonName = "ShowDevExpPivotTable";
        private const string DynamicWebLinksButtonName = "OpenDynamicWebLink";

        /// <summary>
        /// Follows the InnerException chain to its innermost exception and returns that one. An
        /// exception with no inner exception is returned unchanged.
        /// </summary>
        protected Exception GetException(Exception ex)
        {
            while (true)
            {
                if (ex.InnerException == null)
                    return ex;
                ex = ex.InnerException;
            }
        }

        /// <summary>
        /// Runs when the view is entered. It resolves the report, records the base artifact and
        /// decides whether the first data request executes the query. It adds the configure and
        /// chart navigation buttons and prepares the parameter controls for the query dialect.
        /// Finally it restores the user's column preferences from the view context. Any exception
        /// goes into the view's error state instead of propagating.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The report travels in the OwnerTag of the presentation definition; if a view has
                // none, it returns before any controls, buttons or column lists are touched.
                report = (AlfaReport)((AlfaPresentationDef)aView.ViewDef).OwnerTag;
                if (report == null)
                    return;

                artifactRef = aView.BaseReference;
                // When this is false, OnGetSqlDataSet returns without running the query until
                // OnClickSubmit sets the flag.
                bExecute = AlfaView.ShallExecuteReportOnEnter((AlfaView)aView, report);

                // Set user-specific UI hints. For reports, they are specified on the report definition (assigned report) but can be overridden based on user profile on report instance
                new CustomReportExecutor(Cntx.ModelSource, AlfaDbRestrictedUserType.Report, report).CreateControlUserHints((AlfaView)aView);

                // Copies the view's base reference into the selector context value, which is where
                // GetSqlDataSet reads the artifact back for the AQL 5.0 and native paths.
                if (!artifactRef.IsEmpty)
                    PutBaseArtifactToSelector(aView, artifactRef);

                if (report == null)
                    return;
                
                // For AQL queries, the Configure button is added only when the view is bound to
                // the SqlReport handler class. Chart navigation buttons are added only in Custom
                // chart view mode, and only if the report's navigations validate.
                if (report.IsAQLQuery())
                {
                    if (aView.ViewDef.AssemblyClass.Equals("ITPlanSolution.SqlReport_ViewHandler"))
                        CreateConfigButton((AlfaView)aView);

                    if (report is { ChartViewMode: AlfaReport.ChartViewModeType.Custom })
                    {
                        // CheckReportNavigations returns whether navigation is possible and the
                        // name of the class whose graphic views become buttons; the third value is
                        // discarded.
                        var (isOk, className, _) = AlfaReport.CheckReportNavigations(Cntx.ModelSource, ((AlfaView)aView).ViewDef);
                            if (isOk)
                                CreateNavigateButtons((AlfaView)aView, className);
                      
                    }

                    // The 5.0 dialect wires object selectors into search controls. The 4.0 dialect
                    // instead shows one positional edit per query parameter and resizes the
                    // layout.
                    if (report.IsQuery500())
                        OnEnterView_50(aView);
                    else
                        OnEnterView_40(aView);
                }
                // Native SQL follows the same Configure button rule, then wires selectors like the
                // 5.0 path, but with a stricter parameter format.
                if (report.IsNativeQuery())
                {
                    if (aView.ViewDef.AssemblyClass.Equals("ITPlanSolution.SqlReport_ViewHandler"))
                        CreateConfigButton((AlfaView)aView);

                    AlfaNativeSql aNsql = new AlfaNativeSql();
                    aNsql.SetText(report.Query);
                    string instr = aNsql.Instructions;
                    OnEnterView_NativeSql(aView);
                }
                // Stored preferences are '|'-joined names: "Name|Owner|Status" gives three
                // entries. An empty visible value keeps the current list, whereas an empty reorder
                // value resets the order to empty.
                string s = aView.GetCntxStrValue(":VISIBLE_COLUMNS");
                if (!string.IsNullOrEmpty(s))
                    visibleColumns = new AlfaStrArray(s, '|');

                s = aView.GetCntxStrValue(":REORDERED_COLUMNS");
                if (!string.IsNullOrEmpty(s))
                    reorderedColumns = new AlfaStrArray(s, '|');
                else
                    reorderedColumns = new AlfaStrArray();
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Adds a "Configure" button with the Customize operation to the first presentation object.
        /// It adds nothing if the view has no presentation objects, if the button already exists,
        /// if the presentation is not configurable, or if the view sits inside a wizard. The name
        /// check keeps repeated entries into the view from adding duplicates.
        /// </summary>
        protected virtual void CreateConfigButton(AlfaView aView)
        {
            if (aView.ViewDef.PresentationObjects.Count == 0)
                return;

            AlfaPresentationDef presentationDef = aView.ViewDef.PresentationObjects[0];
            if (presentationDef.Buttons.FindByName("Configure") != null)
                return;

            if (!presentationDef.IsConfigurable)
                return;

            // Views hosted as a step of a wizard get no configure button.
            if (((AlfaPresentationObject)aView).Parent != null && ((AlfaPresentationObject)aView).Parent is AlfaWizard)
                return;

            AlfaButton alfaButton = new AlfaButton();
            alfaButton.Caption = SolTr.Translate("Configure");
            alfaButton.Name = "Configure";
            alfaButton.Picture = "Configure";
            alfaButton.DisableInShowMode = false;
            alfaButton.Operation = ButtonOperation.Customize;
            alfaButton.ApplyTo = "System";
            presentationDef.Buttons.Add(alfaButton);

        }

        /// <summary>
        /// Builds a "Chart Views" menu button whose children drill through to the graphic views of
        /// the given class. Candidate views come from the report manager; a view is dropped if the
        /// solution excludes it or if it has no graphic view definition. If no view remains, or a
        /// NavigationViews button already exists, no button is added.
        /// </summary>
        protected virtual void CreateNavigateButtons(AlfaView aView, string aClassName)
        {
            // Index 0 is read without checking the count, so this requires at least one
            // presentation object on the view definition.
            AlfaPresentationDef presentationDef = aView.ViewDef.PresentationObjects[0];
            if (presentationDef.Buttons.FindByName("NavigationViews") == null)
            {
                AlfaReportManager reportManager = new AlfaReportManager(Cntx.ModelSource);
                // Loads the report definitions from the database so that GetClassViews works on
                // the runtime set.
                reportManager.ReadFromDatabaseForRuntime();
                AlfaStrArray viewList = reportManager.GetClassViews(aClassName);
                // Both filter loops walk backwards so that RemoveAt does not shift entries that
                // have not been visited yet.
                for (int index = viewList.Count - 1; index >= 0; --index)
                {
                    string aViewName = viewList[index];
                    if (Cntx.ModelSource.Solution.IsViewExcluded(aViewName))
                        viewList.RemoveAt(index);
                }
                for (int index = viewList.Count - 1; index >= 0; --index)
                {
                    string aGViewName = viewList[index];
                    AlfaViewDef graphicViewDef = Cntx.ModelSource.ViewManager.GetGraphicViewDef(aGViewName);
                    if (graphicViewDef == null)
                        viewList.RemoveAt(index);
                }
                if (viewList.Count == 0)
                    return;
                // isPortfolioView stays true when report is null or its chart view mode is Custom;
                // any other mode skips creating the buttons.
                var isPortfolioView = true;
                if (report is { ChartViewMode: not AlfaReport.ChartViewModeType.Custom })
                    isPortfolioView = false;

                if (isPortfolioView)
                {
                    // create Chart Views menu button
                    AlfaButton chartButton = new AlfaButton();
                    chartButton.Caption = SolTr.Translate("Chart Views");
                    chartButton.Name = "NavigationViews";
                    chartButton.Picture = "Chart";
                    chartButton.DisableInShowMode = false;
                    presentationDef.Buttons.Add(chartButton);

                    // create buttons for every view about the class
                    for (int i = 0; i < viewList.Count; i++)
                    {
                        string viewName = viewList[i];
                        // The definition is fetched again to read its caption; the null check
                        // guards against a view that was filtered in but now has no definition.
                        AlfaViewDef viewDef = Cntx.ModelSource.ViewManager.GetGraphicViewDef(viewName);
                        if (viewDef != null)
                        {
                            // If a button with this name already exists anywhere in the button
                            // tree, it is skipped, so a present "ReportChartNavigation:Costs" is
                            // not created a second time.
                            string btnName = ChartNavigationPrefix + ":" + viewName;
                            AlfaButton viewButton = presentationDef.Buttons.FindByNameRecursive(btnName);
                            if (viewButton != null)
                                continue;

                            viewButton = chartButton.CreateChildButton();
                            viewButton.Name = ChartNavigationPrefix + ":" + viewName;
                            viewButton.Caption = Tr.TranslateMM(viewDef.Caption);
                            viewButton.Operation = ButtonOperation.AnalyticalDrillThrough;
                            // The drill-through target is addressed as "GraphicView:" plus the
                            // view name and applies to the base instance.
                            viewButton.View = "GraphicView:" + viewName;
                            viewButton.ApplyTo = "BaseInstance";
                            viewButton.DisableInShowMode = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Translates the caption and hint of every control. For each EditSearch control other than
        /// the base artifact selector, it resolves the class referenced through the control's
        /// "class|attribute|type" parameters. If that class's settings name a selector, the control
        /// is enabled and given that selector. A failed lookup skips only that control; later
        /// controls are still processed.
        /// </summary>
        protected void OnEnterView_50(IAlfaView aView)
        {
            AlfaControlArray controls = ((AlfaView)aView).GetAllControls();

            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControl ctrl = controls[i];

                ctrl.Caption = Tr.TranslateMM(ctrl.Caption);
                ctrl.Hint = Tr.TranslateMM(ctrl.Hint);

                // valuated control
                if (ctrl.Type != "EditSearch")
                    continue;

                if (ctrl.Name == AlfaReport.BASEARTIFACTSELECTOR)
                    continue;

                if (ctrl.ControlDef.ValueType != AlfaValueType.Reference &&
                    ctrl.ControlDef.ValueType != AlfaValueType.Reference)
                    continue;

                // Parameters are split on '|': "Application|Owner|Reference" yields class
                // "Application" and attribute "Owner". Fewer than three parts skips the control,
                // while extra parts are tolerated.
                AlfaStrArray sa = new AlfaStrArray(ctrl.Parameters, '|');
                if (sa.Count < 3)
                    continue;

                string cName = (string)sa[0];	//  Class name
                string attrName = (string)sa[1];  //  Attr. name
                string type = (string)sa[2];               //  Attr. type

                AlfaClass ac = Cntx.ModelSource.FindClassByName(cName);
                if (ac == null)
                    continue;

                AlfaProperty prop = ac.GetProperty(attrName);
                if (prop == null)
                    continue;

                // A REFSTR attribute refers to its own class, so the owning class supplies the
                // selector. Otherwise, the first type entry of a reference attribute names the
                // target class; a non-reference attribute yields no class.
                string refClassName = "";
                if (prop.Name.ToUpperInvariant() == "REFSTR")
                    refClassName = ac.Name;
                else if (prop.IsReference() && prop.TypeInfo.Count > 0)
                    refClassName = prop.TypeInfo[0];

                if (refClassName == "")
                    continue;

                // A class without settings, or with an empty selector, leaves the control as it
                // was defined.
                AlfaClassSettings cSet = Cntx.ModelSource.Solution.GetClassSettings(refClassName, false);
                if (cSet == null)
                    continue;

                if (cSet.Selector == "")
                    continue;

                ctrl.Enabled = true;
                ctrl.ControlDef.ObjectSelector = cSet.Selector;
            }
        }
        
        /// <summary>
        /// Prepares controls the same way as OnEnterView_50, except that the parameters must split
        /// into exactly three parts. "Class|Attr" or "Class|Attr|Type|Extra" is therefore skipped
        /// here, though the second form would pass the 5.0 check.
        /// </summary>
        protected void OnEnterView_NativeSql(IAlfaView aView)
        {
            AlfaControlArray controls = ((AlfaView)aView).GetAllControls();

            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControl ctrl = controls[i];

                ctrl.Caption = Tr.TranslateMM(ctrl.Caption);
                ctrl.Hint = Tr.TranslateMM(ctrl.Hint);

                // valuated control
                if (ctrl.Type != "EditSearch")
                    continue;

                if (ctrl.Name == AlfaReport.BASEARTIFACTSELECTOR)
                    continue;

                if (ctrl.ControlDef.ValueType != AlfaValueType.Reference &&
                    ctrl.ControlDef.ValueType != AlfaValueType.Reference)
                    continue;

                AlfaStrArray sa = new AlfaStrArray(ctrl.Parameters, '|');
                if (sa.Count != 3)
                    continue;

                string cName = (string)sa[0];	//  Class name
                string attrName = (string)sa[1];  //  Attr. name

                AlfaClass ac = Cntx.ModelSource.FindClassByName(cName);
                if (ac == null)
                    continue;

                AlfaProperty prop = ac.GetProperty(attrName);
                if (prop == null)
                    continue;

                string refClassName = "";
                if (prop.Name.ToUpperInvariant() == "REFSTR")
                    refClassName = ac.Name;
                else if (prop.IsReference() && prop.TypeInfo.Count > 0)
                    refClassName = prop.TypeInfo[0];

                if (refClassName == "")
                    continue;

                AlfaClassSettings cSet = Cntx.ModelSource.Solution.GetClassSettings(refClassName, false);
                if (cSet == null)
                    continue;

                if (cSet.Selector == "")
                    continue;

                ctrl.Enabled = true;
                ctrl.ControlDef.ObjectSelector = cSet.Selector;
            }            
        }

        /// <summary>
        /// Fills a list control from the enum of the attribute named by the "Class|Attribute"
        /// parameters. It drops the first empty-valued row, prepends a blank row for combo boxes
        /// and selects the values held in the view context. It translates the captions when the
        /// attribute is multilingual and then assigns the dataset. A missing class, attribute or
        /// enum definition returns without assigning any data.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetEnumDataSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray saParams = new AlfaStrArray(aCtrl.Parameters, '|');
                if (saParams.Count < 2)
                    return;

                string enumTableName = saParams[0];

                AlfaClass ac = Cntx.ModelSource.FindClassByName(saParams[0]);
                if (ac == null)
                    return;

                AlfaProperty p = ac.GetProperty(saParams[1]);
                if (p == null || p.EnumInfo == "")
                    return;

                AlfaDataSet ds = Cntx.CreateEnumDataSet(p.EnumInfo, false, false);
                // Only the first row with an empty value is removed; the break stops the loop
                // right after RemoveAt, so no index shift matters.
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds.GetString(i, ds.Columns[0], false) == "")
                    {
                        ds.Rows.RemoveAt(i);
                        break;
                    }
                }

                // Combo boxes get an empty first row, which acts as the "no value" choice.
                if (aCtrl.ControlDef.Type == "ComboBox")
                    ds.InsertRow(0);

                // The stored value may be a comma-separated string ("A,B" selects A and B), a
                // string array, or a single enum value; any other type selects nothing.
                AlfaValue val = aView.GetCntxValue(aCtrl.Name);
                if (!AlfaValue.IsNullOrEmpty(val))
                {
                    saParams = new AlfaStrArray();
                    if (val.Type == AlfaValueType.String)
                    {
                        saParams = new AlfaStrArray(val.ToString(), ',');
                    }
                    else if (val.Type == AlfaValueType.StringArray)
                    {
                        saParams = ((AlfaStrCValue)val).Datum;
                    }
                    else if (val.Type == AlfaValueType.Enum)
                    {
                        saParams.Set(val.ToString());
                    }

                    for (int i = 0; i < saParams.Count; i++)
                        ds.Select(saParams[i], true);
                }

                if (p.TranslatableMM)
                    CommonUtil.TranslateMMDataSet(ds);

                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Lists mandate names read with their IDs from the mandate table. Each ID is moved into
        /// its row's Tag before the ID column is dropped, so the grid shows only names while
        /// GetMandateMaskFromDataSet can still read the IDs. References held in the view context
        /// preselect the matching rows.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetMandatesDataSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaSql aSql = new AlfaSql("ALFA_MANDATE", "NAME,ID", "NAME");
                AlfaDataSet ds = Cntx.GetDataSet(aSql);

                for (int i = 0; i < ds.Count; i++)
                {
                    // The tags must be filled before RemoveColumn, because the ID values cannot be
                    // read once the column is gone.
                    ds[i].Tag = ds.GetInt(i, "ID");
                }
                ds.RemoveColumn("ID");

                AlfaValue val = aView.GetCntxValue(aCtrl.Name);
                if (!AlfaValue.IsNullOrEmpty(val))
                {
                    AlfaRefArray da = val.GetReferences();
                    for (int i = 0; i < da.Count; i++)
                        ds.Select(da[i], true);
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Lists the stereotypes of the class named by the first parameter, using stereotype names
        /// as values and running them through TranslateStringDataSet for display. Combo boxes get a
        /// blank first row, and a comma-separated context value such as "Core,Legacy" preselects
        /// two entries. An unknown class returns without data.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetStereotypeDataSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray saParams = new AlfaStrArray(aCtrl.Parameters, '|');
                if (saParams.Count < 1)
                    return;

                string enumTableName = saParams[0];

                AlfaClass ac = Cntx.ModelSource.FindClassByName(saParams[0]);
                if (ac == null)
                    return;

                AlfaStrArray values = new AlfaStrArray();
                AlfaStrArray displayValues = new AlfaStrArray();
                for (int i = 0; i < ac.Stereotypes.Count; i++)
                {
                    values.Add(ac.Stereotypes[i].Name);
                    displayValues.Add(Tr.TranslateMM(ac.Stereotypes[i].Caption));
                }
                AlfaDataSet ds = Cntx.CreateStringDataSet(values, false, false, false);
                CommonUtil.TranslateStringDataSet(ds, values);

                if (aCtrl.ControlDef.Type == "ComboBox")
                    ds.InsertRow(0);

                string sVal = aView.GetCntxStrValue(aCtrl.Name);
                if (!string.IsNullOrEmpty(sVal))
                {
                    values = new AlfaStrArray(sVal, ',');
                    for (int i = 0; i < values.Count; i++)
                        ds.Select(values[i], true);
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Same list as GetStereotypeDataSet, but fixed to the class "Project"; if that class is
        /// not in the model, the control gets no data.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetProjectStereotypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaClass ac = Cntx.ModelSource.FindClassByName("Project");
                if (ac == null)
                    return;

                AlfaStrArray values = new AlfaStrArray();
                AlfaStrArray displayValues = new AlfaStrArray();
                for (int i = 0; i < ac.Stereotypes.Count; i++)
                {
                    values.Add(ac.Stereotypes[i].Name);
                    displayValues.Add(Tr.TranslateMM(ac.Stereotypes[i].Caption));
                }
                AlfaDataSet ds = Cntx.CreateStringDataSet(values, false, false, false);
                CommonUtil.TranslateStringDataSet(ds, values);

                if (aCtrl.ControlDef.Type == "ComboBox")
                    ds.InsertRow(0);

                string sVal = aView.GetCntxStrValue(aCtrl.Name);
                if (!string.IsNullOrEmpty(sVal))
                {
                    values = new AlfaStrArray(sVal, ',');
                    for (int i = 0; i < values.Count; i++)
                        ds.Select(values[i], true);
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Lists the release statuses for the object type given in the first parameter. When the
        /// control's custom attribute is set, the type is qualified with it, so type "Application"
        /// with attribute "BUS" queries "Application:BUS". Combo boxes pass true as the third
        /// CreateStringDataSet flag instead of inserting a row. Context values preselect entries as
        /// in GetEnumDataSet, and the captions are translated last.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetReleaseStatusDataSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray saParams = new AlfaStrArray(aCtrl.Parameters, '|');
                if (saParams.Count < 1)
                    return;

                string obType = saParams[0];
                string catCode = aCtrl.CustomAttribute;
                if (catCode != "")
                    obType = obType + ":" + catCode;
                saParams = Cntx.ReleaseStatusManager.GetObjectStatusSet(obType);

                AlfaDataSet dataSet = null;
                if(aCtrl.ControlDef.Type == "ComboBox")
                    dataSet = Cntx.CreateStringDataSet(saParams, false, true, false);
                else
                    dataSet = Cntx.CreateStringDataSet(saParams, false, false, false);

                AlfaValue val = aView.GetCntxValue(aCtrl.Name);
                if (!AlfaValue.IsNullOrEmpty(val))
                {
                    saParams = new AlfaStrArray();
                    if (val.Type == AlfaValueType.String)
                    {
                        saParams = new AlfaStrArray(val.ToString(), ',');
                    }
                    else if (val.Type == AlfaValueType.StringArray)
                    {
                        saParams = ((AlfaStrCValue)val).Datum;
                    }
                    else if (val.Type == AlfaValueType.Enum)
                    {
                        saParams.Set(val.ToString());
                    }

                    for (int i = 0; i < saParams.Count; i++)
                        dataSet.Select(saParams[i], true);
                }
                CommonUtil.TranslateMMDataSet(dataSet);
                aCtrl.DataSet = dataSet;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Same pattern as the release status list, but over every state name the object state
        /// manager returns; no control parameters are read.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetObjectStateDataSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray statusNames = ObjectStateManager.GetStateNames(Cntx);

                AlfaDataSet dataSet = null;
                if (aCtrl.ControlDef.Type == "ComboBox")
                    dataSet = Cntx.CreateStringDataSet(statusNames, false, true, false);
                else
                    dataSet = Cntx.CreateStringDataSet(statusNames, false, false, false);

                AlfaValue val = aView.GetCntxValue(aCtrl.Name);
                if (!AlfaValue.IsNullOrEmpty(val))
                {
                    statusNames = new AlfaStrArray();
                    if (val.Type == AlfaValueType.String)
                    {
                        statusNames = new AlfaStrArray(val.ToString(), ',');
                    }
                    else if (val.Type == AlfaValueType.StringArray)
                    {
                        statusNames = ((AlfaStrCValue)val).Datum;
                    }
                    else if (val.Type == AlfaValueType.Enum)
                    {
                        statusNames.Set(val.ToString());
                    }

                    for (int i = 0; i < statusNames.Count; i++)
                        dataSet.Select(statusNames[i], true);
                }
                CommonUtil.TranslateMMDataSet(dataSet);
                aCtrl.DataSet = dataSet;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Lists the life cycle statuses of the class named in the control's custom attribute. An
        /// unknown class, a class without a life cycle, or a life cycle with no statuses returns
        /// without data. Preselection here accepts only a comma-separated string from the context.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetObjectLifeCycleDataSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string className = aCtrl.CustomAttribute;
                if (Cntx.ModelSource.FindClassByName(className) == null)
                    return;

                ObjectLifeCycle lc = ObjectLifeCycleManager.GetClassLifeCycle(Cntx, className);
                if (lc == null)
                    return;

                AlfaStrArray statusNames = lc.GetStatusNames();
                if (statusNames.Count == 0)
                    return;

                AlfaDataSet dataSet = null;
                if (aCtrl.ControlDef.Type == "ComboBox")
                    dataSet = Cntx.CreateStringDataSet(statusNames, false, true, false);
                else
                    dataSet = Cntx.CreateStringDataSet(statusNames, false, false, false);

                string sVal = aView.GetCntxStrValue(aCtrl.Name);
                if (!string.IsNullOrEmpty(sVal))
                {
                    statusNames = new AlfaStrArray(sVal, ',');
                    for (int i = 0; i < statusNames.Count; i++)
                        dataSet.Select(statusNames[i], true);
                }
                CommonUtil.TranslateMMDataSet(dataSet);
                aCtrl.DataSet = dataSet;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Sets the execution flag, so the next data request runs the query even if execution was
        /// deferred when the view was entered.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public virtual void OnClickSubmit(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                bExecute = true;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Data request handler. It re-reads the report, resets the navigation references in
        /// Standard mode and returns early when the execution flag is not set. It then picks an
        /// offline stage: None for reports that do not run offline, otherwise the view's stage, or
        /// Preparation when the view has no offline info. Only the stages listed in
        /// _stagesAffectedSqlDataSet reach the switch; the others show a filter prompt.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetSqlDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                report = (AlfaReport)((AlfaPresentationDef)anObject.View.ViewDef).OwnerTag;
                // Standard mode clears the row references from the previous run and always
                // executes. Because of this, the chart navigation context is rebuilt from the
                // fresh result on every call.
                if (report.ChartViewMode == AlfaReport.ChartViewModeType.Standard)
                {
                    ReportChartViewsSupport.RemoveRefsContextParam(anObject.View.ContextValueHash);
                    bExecute = true;
                }

                // When the flag is not set, the presentation's current dataset is left untouched.
                if (!bExecute)
                    return;

                // Clears the ReportRefs global and adds default navigable item definitions before
                // anything runs.
                InitPresentationObject(anObject);

                if (report == null)
                    return;

                // Clears the grid first, so a deferred, prompted or failing run does not leave the
                // previous result on screen.
                anObject.DataSet = null;

                var offlineExecutionInfo = anObject.View.OfflineExecutionInfo;
                
                // If no information for OfflineExecution then force user interaction
                // This handles MasterReference (nav cntx) not being set when navigating from Report to ReportResults view
                var offlineExecutionStage = report.ExecuteOffline
                    ? offlineExecutionInfo?.Stage ?? OfflineExecutionStateManager.OfflineExecutionStage.Preparation
                    : OfflineExecutionStateManager.OfflineExecutionStage.None;

                // An offline report with no execution info lands on Preparation, which is not in
                // the list, so only the filter prompt appears. A report that does not run offline
                // takes the None stage and runs at once.
                if (!_stagesAffectedSqlDataSet.Contains(offlineExecutionStage))
                {
                    anObject.CaptionBarString = SolTr.Translate("Please provide filter for offline execution.");
                    return;
                }

                switch (offlineExecutionStage)
                {
                    case OfflineExecutionStateManager.OfflineExecutionStage.None:
                        {
                            // The None stage runs the query synchronously on this request.
                            var resData = GetSqlDataSet(anObject);
                            // In Portfolio view mode set references from rows into context variable
                            // which will be used for second level navigation to the chart analysis navigation buttons
                            if (report!.ChartViewMode == AlfaReport.ChartViewModeType.Standard)
                            {
                                // In Standard mode, when the navigations validate and the result
                                // has rows, every row reference must belong to the navigation
                                // class. The collected references are stored in the view context,
                                // where the chart navigation buttons pick them up.
                                var (isOkNav, navClassName, _) = AlfaReport.CheckReportNavigations(Cntx.ModelSource, anObject.View.ViewDef);
                                if (isOkNav && !AlfaDataSet.IsNullOrEmpty(resData))
                                {
                                    var rowsRefs = resData!.GetRowsReferences();
                                    if (rowsRefs.Count > 0)
                                    {
                                        var aClass = Cntx.ModelSource.FindClassByName(navClassName);
                                        // If ten rows include one object of another class, this
                                        // throws; the catch below turns the exception into the
                                        // error state and the caption bar exception.
                                        if (rowsRefs.Count(r => r.ClassId != aClass.Id) > 0)
                                            throw new AlfaSolutionException(string.Format(Tr.Translate("All objects of root report must be of the class {0}."), navClassName));
                                    }
                                    ReportChartViewsSupport.SetRefsContextParam(
                                        anObject.View.ContextValueHash, 
                                        new AlfaRefCValue(rowsRefs));
                                }
                            }

                            ApplySqlDataSetToPresentationObject(resData, anObject);
                        }
                        break;
                    case OfflineExecutionStateManager.OfflineExecutionStage.Preparation:
                        {
                            // A missing execution name shows as empty text after the queued
                            // message.
                            var aName = offlineExecutionInfo.ExecutionName ?? string.Empty;
                            anObject.CaptionBarString = SolTr.Translate("The report has been queued for offline execution as ") + aName;
                        }
                        break;
                    case OfflineExecutionStateManager.OfflineExecutionStage.ExecutionResultExpired:
                        anObject.CaptionBarString = SolTr.Translate(
                            "The previously executed and viewed report has expired. You must execute the report again to see the relevant information.");
                        break;

                    // The Procurement stage runs the query and stores the result in the offline
                    // data store instead of displaying it.
                    case OfflineExecutionStateManager.OfflineExecutionStage.Procurement:
                        ExecuteSqlOffline(anObject);
                        break;
                    // The Presentation stage reads the stored result. On success, it deserializes
                    // the result into a new dataset, drawing any separate rows buffer from the
                    // auxiliary result, and applies it as if the query had just run. A notice is
                    // shown when the result was produced under a different culture than the
                    // current one.
                    case OfflineExecutionStateManager.OfflineExecutionStage.Presentation:
                        var dataStore = anObject.View.OfflineExecutionInfo.DataStore;
                        using (var offlineResult = dataStore.GetResult())
                        {
                            if (offlineResult.IsSuccessful)
                            {
                                var dataSet = Cntx.CreateDataSet();
                                if (offlineResult.Result is AlfaSerializedDataSet serializedDataSet)
                                {
                                    AlfaDataSet.AlfaDataSetBufferSerializer.DeserializeDataSet(serializedDataSet, dataSet,
                                        aRowsBufferProvider: dataStore.GetAuxiliaryResult);

                                    CustomizeForTestMode(anObject);
                                    ApplySqlDataSetToPresentationObject(dataSet, anObject);

                                    // Show conditional message for language differences
                                    var resultCulture =
                                        OfflineExecutionStateManager.GetOfflineResultCultureLCID(offlineResult);
                                    if (resultCulture != Cntx.ModelSource.MMCulture)
                                    {
                                        var displayName = System.Globalization.CultureInfo.GetCultureInfo(resultCulture)
                                            .DisplayName;
                                        var cultureHintMessage = SolTr.Translate("The offline execution for this report was requested in language: " + displayName + ". Results will be displayed in this language.");
                                        anObject.View.CurrentSubmitMessage
                                            .SetInfo(cultureHintMessage);
                                    }
                                }
                                // This break leaves the switch from inside the using block, so the
                                // stored result is disposed before the handler returns.
                                break;
                            }

                            // On failure, a non-empty error message is thrown into the catch
                            // below. An unsuccessful result without a message ends the case with
                            // no data and no error shown.
                            var msgFailure = offlineResult.ErrorMessage.HasContent()
                                ? SolTr.Translate("Offline execution exception:") + offlineResult.ErrorMessage
                                : SolTr.Translate("Unknown offline execution exception.");

                            if (offlineResult.ErrorMessage.HasContent())
                                throw new AlfaSolutionException(msgFailure);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // The exception is recorded both in the error state and in the caption bar.
                anObject.ErrorState.Set(ex, AppError.Error);
                anObject.CaptionBarException = ex;
            }
        }

        /// <summary>
        /// Runs the query and stores a result whether or not the query succeeded. On an exception,
        /// IsSuccessful is false and the error message is the exception text plus its inner message
        /// joined with " // ", e.g. "Query failed // Timeout". The dataset is serialized, and a
        /// separate rows buffer is passed to SaveResult only when the serializer did not produce a
        /// single buffer.
        /// </summary>
        private void ExecuteSqlOffline(AlfaPresentationDataSet anObject)
        {
            var requestBegin = true;
            string errorMessage = null;
            AlfaDataSet dataSet = null;
            try
            {
                dataSet = GetSqlDataSet(anObject);
            }
            catch (Exception ex)
            {
                requestBegin = false;
                errorMessage = ex.Message;

                var errorInnerMessage = ex.InnerException?.Message;
                if (errorInnerMessage.HasContent())
                    errorMessage += " // " + errorInnerMessage;
            }

            // When the query threw, dataSet is still null at this point and is wrapped as it is.
            using (var serializedDataSet = new AlfaSerializedDataSet(dataSet))
            {
                var serializationInfo = AlfaDataSet.AlfaDataSetBufferSerializer.Serialize(dataSet, serializedDataSet);

                try
                {
                    // The retention time counts in hours from local time: a retention of 24 set at
                    // 09:00 expires at 09:00 the next day.
                    var offlineResult = new OfflineExecutionResult
                    {
                        IsSuccessful = requestBegin,
                        ErrorMessage = errorMessage,
                        ExpirationDateTime = DateTime.Now + TimeSpan.FromHours(report.OfflineResultRetentionTime),
                        Result = serializedDataSet
                    };

                    anObject.View.OfflineExecutionInfo.DataStore.SaveResult(offlineResult, serializationInfo.IsSingleBuffer ? null : serializationInfo.RowsBuffer);
                }
                finally
                {
                    // The serialization info is disposed even when SaveResult throws; the
                    // serialized dataset is disposed by the enclosing using.
                    serializationInfo?.Dispose();
                }
            }
        }

        /// <summary>
        /// The three query dialects that the data path dispatches on.
        /// </summary>
        private enum SqlType
        {
            AQL_40, AQL_50, Native
        };

        /// <summary>
        /// Reports that are not AQL map to Native; AQL reports map to AQL_50 when IsQuery500 holds
        /// and to AQL_40 otherwise. The report must be non-null.
        /// </summary>
        private SqlType GetSqlType()
        {
            if (!report.IsAQLQuery())
                return SqlType.Native;
            return report.IsQuery500() ? SqlType.AQL_50 : SqlType.AQL_40;
        }

        /// <summary>
        /// In the CustomizeReport test mode, trims the root menu to its Export item, walking
        /// backwards so that removals do not skip items.
        /// </summary>
        private void CustomizeForTestMode(AlfaPresentationDataSet anObject)
        {
            if (anObject.View.TestMode == AlfaViewTestMode.CustomizeReport)
            {
                for (int i = anObject.RootButton.MenuItems.Count - 1; i >= 0; --i)
                    if (anObject.RootButton.MenuItems[i].Name != "Export")
                        anObject.RootButton.MenuItems.RemoveAt(i);
            }
        }

        /// <summary>
        /// Runs the query for the current dialect and returns the dataset, or null. The 4.0 path
        /// keeps artifactRef unless a master reference overrides it. The other paths first re-read
        /// the selector and then let a master reference override it. If the report has an
        /// ApplyToClass but no artifact was chosen, the query is not run and null is returned.
        /// </summary>
        private AlfaDataSet GetSqlDataSet(AlfaPresentationDataSet anObject)
        {
            CheckCriticalOperation(anObject);

            AlfaDataSet dataSet = null;
            var sqlType = GetSqlType();
            if (sqlType == SqlType.AQL_40)
            {
                CustomizeForTestMode(anObject);
                bool bIgnoreCase = anObject.View.GetCntxBoolValue("IgnoreCase");

                var refMaster = anObject.MasterReference;
                if (!refMaster.IsEmpty)
                    artifactRef = refMaster;

                dataSet = SqlReportHelper.GetDataSet_40(anObject, report, artifactRef, Cntx, bIgnoreCase);
            }
            else
            {
                artifactRef = GetBaseArtifactFromSelector(anObject.View);

                var refMaster = anObject.MasterReference;
                if (!refMaster.IsEmpty)
                    artifactRef = refMaster;

                // With ApplyToClass "Application", an empty selector and no master reference, the
                // result is null; ApplySqlDataSetToPresentationObject ignores null, so the grid
                // stays empty.
                if (QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(report.ApplyToClass) || !AlfaReference.IsNullOrEmpty(artifactRef))
                {
                    CustomizeForTestMode(anObject);

                    if (sqlType == SqlType.AQL_50)
                    {
                        var query = SqlReportHelper.PrepareAlfaSqlQuery_50(anObject, report.Query, artifactRef, Cntx);
                        dataSet = SqlReportHelper.GetDataSet_50(query, Cntx, report);
                    }
                    else
                    {
                        dataSet = SqlReportHelper.GetDataSet_NativeSql(anObject, report, artifactRef, Cntx);
                    }
                }
                else
                {
                    dataSet = null;
                }
            }

            return dataSet;
        }

        /// <summary>
        /// Applies a finished dataset to the grid; null does nothing. The 4.0 path shows row
        /// numbers and a row-select column, puts the record count in the caption bar, then applies
        /// the user configuration, web links and pivot buttons. The other paths process web links
        /// first, report the count through SetResult, sort native results by all columns, and also
        /// update the navigation and analysis buttons.
        /// </summary>
        private void ApplySqlDataSetToPresentationObject(AlfaDataSet? dsRes, AlfaPresentationDataSet anObject)
        {
            if (dsRes == null)
                return;

            var sqlType = GetSqlType();

            AlfaDataSetInfo info = dsRes.Info;
            if (sqlType == SqlType.AQL_40)
            {
                if (info != null)
                {
                    info.ShowRowNumbers = true;
                    // The row number column is visible only when the view is not embedded in a
                    // hosting content area.
                    info.IsRowNumberColVisible = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
                    info.ShowSelectRowColumn = true;

                    anObject.CaptionBarString = string.Format(SolTr.Translate("{0} records have been found."), dsRes.Count);
                }

                ApplyDataSetUserConfiguration(anObject.View, dsRes);
                anObject.ProcessDataSetWebLinks(dsRes);
                anObject.DataSet = dsRes;
                EnablePivotTableButtons(anObject);
                return;
            }

            anObject.ProcessDataSetWebLinks(dsRes);
            if (info != null)
            {
                info.ShowRowNumbers = true;
                info.IsRowNumberColVisible = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
            }
            if (sqlType == SqlType.AQL_50)
            {
                // The query is prepared again only to read MaxRecCount for the truncation notice;
                // native SQL passes -1, which means no limit.
                var query = SqlReportHelper.PrepareAlfaSqlQuery_50(anObject, report.Query, artifactRef, Cntx);
                SetResult(anObject, dsRes, query.MaxRecCount);
            }
            else
            {
                SetResult(anObject, dsRes, -1);
                // Native results use every column, in column order, as their sort columns.
                dsRes.SortColumns.Set(dsRes.Columns);
            }
            ApplyDataSetUserConfiguration(anObject.View, dsRes);
            anObject.DataSet = dsRes;
            EnablePivotTableButtons(anObject);
            EnableButtons(anObject);
        }

        /// <summary>
        /// Applies the user's column choices to a dataset. If any saved visible column is missing
        /// from the dataset, the visible list is cleared: saved "Name|Cost" against columns Name
        /// and Owner shows every column. When bSveContext is set, both lists are written to the
        /// context. Then, for a dataset with more than one column, column infos are hidden or
        /// shown, and their order is rebuilt when an order list exists.
        /// </summary>
        protected virtual void ApplyDataSetUserConfiguration(PrideRen.AlfaView aView, AlfaDataSet? ds)
        {
            bool equals = true;
            for (int i = visibleColumns.Count - 1; i >= 0; --i)
            {
                string aColumn = (string)visibleColumns[i];
                if (ds.Columns.IndexOf(aColumn) == -1)
                {
                    equals = false;
                    break;
                }
            }
            ;
            if (!equals)
                visibleColumns.Clear();
            if (bSveContext)
            {
                aView.PutCntxValue(":VISIBLE_COLUMNS", new AlfaStrValue(visibleColumns.ToString("|")));
                aView.PutCntxValue(":REORDERED_COLUMNS", new AlfaStrValue(reorderedColumns.ToString("|")));
                aView.UpdateContextInstance();
            }
            if (ds.Columns.Count > 1 && ds.Info != null && visibleColumns.Count > 0)
            {
                AlfaDataSetColInfoArray removed = new AlfaDataSetColInfoArray();
                Dictionary<string, AlfaDataSetColInfo> dictionary = new Dictionary<string, AlfaDataSetColInfo>();
                // Walking backwards fills the hidden list in reverse info order. Infos whose
                // ColIndex is out of range are left as they are, and they are not re-added when
                // the order is rebuilt.
                for (int index = ds.Info.Columns.Count - 1; index >= 0; --index)
                {
                    AlfaDataSetColInfo alfaDataSetColInfo = ds.Info.Columns[index];
                    if (alfaDataSetColInfo.ColIndex >= 0 && alfaDataSetColInfo.ColIndex < ds.Columns.Count)
                    {
                        string column = ds.Columns[alfaDataSetColInfo.ColIndex];
                        if (!visibleColumns.Contains((object)column))
                        {
                            alfaDataSetColInfo.IsVisible = false;
                            removed.Add(alfaDataSetColInfo);
                        }
                        else
                        {
                            alfaDataSetColInfo.IsVisible = true;
                            // If two infos map to the same column name, Dictionary.Add throws
                            // ArgumentException, which reaches the caller's catch.
                            dictionary.Add(column, alfaDataSetColInfo);
                        }
                    }
                }
                if (reorderedColumns != null && reorderedColumns.Count > 0)
                {
                    // With visible {A, C}, order [C, B, A] and infos A, B, C, the result is C, A,
                    // then the hidden B. Names in the order list that are not visible are skipped.
                    ds.Info.Columns.Clear();
                    for (int index = 0; index < reorderedColumns.Count; ++index)
                    {
                        AlfaDataSetColInfo alfaDataSetColInfo;
                        if (dictionary.TryGetValue(reorderedColumns[index], out alfaDataSetColInfo))
                        {
                            ds.Info.Columns.Add(alfaDataSetColInfo);
                        }
                    }
                    ds.Info.Columns.AddRange(removed);
                }
            }
        }

        /// <summary>
        /// Enables NavigationViews only when the grid has rows and then checks the portfolio chart
        /// button. When the report's analysis mode is Never, both pivot buttons are hidden.
        /// </summary>
        protected virtual void EnableButtons(AlfaPresentationObject anObject)
        {
            AlfaButton btn = anObject.FindButtonByName("NavigationViews");
            if (btn != null)
            {
                bool enabled = !AlfaDataSet.IsNullOrEmpty(((AlfaPresentationDataSet)anObject).DataSet);
                btn.Enabled = enabled;
                if (enabled)
                    EnablePortfolioButton(anObject);
            }

            if (report?.AnalysisMode == AlfaReport.AnalysisModes.Never)
            {
                var buttonDevExp = anObject.FindButtonByName(DevExpPivotTableButtonName);
                if (buttonDevExp != null)
                    buttonDevExp.Visible = false;
                var buttonAct = anObject.FindButtonByName(ActAnPivotTableButtonName);
                if (buttonAct != null)
                    buttonAct.Visible = false;
            }
        }
        /// <summary>
        /// Clears the ReportRefs global on every run. If the object has no item definitions, it
        /// adds Artifact, Person and UserGroup as navigable items.
        /// </summary>
        protected virtual void InitPresentationObject(AlfaPresentationObject anObject)
        {
            anObject.Globals["ReportRefs"] = null;

            if (anObject.ObjectDef.Items.Count == 0)
            {
                string definiions = "Artifact,Person,UserGroup";
                AlfaStrArray aDefs = new AlfaStrArray(definiions, ',');
                for (int i = 0; i < aDefs.Count; ++i)
                {
                    AlfaPresentationItemDef obj = new AlfaPresentationItemDef(aDefs[i]);
                    obj.CanNavigate = true;
                    anObject.ObjectDef.Items.Add(obj);
                }
            }
        }

        /// <summary>
        /// Both pivot buttons are enabled only when a dataset exists and has at least one row.
        /// </summary>
        protected void EnablePivotTableButtons(AlfaPresentationDataSet anObject)
        {
            var enabled = anObject.DataSet != null && anObject.DataSet.Count != 0;
            anObject.EnableButton(ActAnPivotTableButtonName, enabled);
            anObject.EnableButton(DevExpPivotTableButtonName, enabled);
        }

        /// <summary>
        /// Enables the portfolio chart button only when the class and stereotype of the first row's
        /// object have at least one "ITPortfolios" configuration left after filtering by user
        /// profile. Only the first row decides; a missing button or an empty grid leaves things
        /// unchanged.
        /// </summary>
        protected void EnablePortfolioButton(AlfaPresentationObject anObject)
        {
            var btn = anObject.FindButtonByName(ChartNavigationPrefix + ":ReportPortfolio");
            if (btn == null) return;
            var refs = ((AlfaPresentationDataSet)anObject).DataSet;
            if (AlfaDataSet.IsNullOrEmpty(refs)) return;
            var mRef = refs![0].Reference;
            var cstName = Cntx.ModelSource.GetClassAndStereotypeName(mRef);
            var confReports = new ClassConfigurationManager(Cntx).GetConfRefArray(cstName, "ITPortfolios");
            confReports =  PortfolioManager.FilterPotfoliosByUserProfiles(Cntx, confReports);
            btn.Enabled = confReports.Count > 0;
            
        }

        /// <summary>
        /// Reads the base artifact chosen in the selector from the view context.
        /// </summary>
        public AlfaReference GetBaseArtifactFromSelector(PrideRen.IAlfaView aView)
        {
            return aView.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
        }

        /// <summary>
        /// Stores the reference in the selector's context value and, if the selector control
        /// exists, refreshes its displayed image to match.
        /// </summary>
        public void PutBaseArtifactToSelector(PrideRen.IAlfaView aView, AlfaReference aRef)
        {
            aView.PutCntxValue(AlfaReport.BASEARTIFACTSELECTOR, new AlfaRefValue(aRef));

            AlfaControl? ctrl = (AlfaControl)aView.FindControl(AlfaReport.BASEARTIFACTSELECTOR);
            if (ctrl != null)
                ctrl.RefImage = new AlfaRefImage(aRef);
        }

        /// <summary>
        /// Runs the 5.0 query in one step. It returns without data when ApplyToClass is set but no
        /// artifact is available. Otherwise it runs the query, applies web links and row numbers
        /// with a select column, reports the count against MaxRecCount, applies the column choices
        /// and enables the pivot buttons.
        /// </summary>
        protected void OnGetSqlDataSet_50(AlfaPresentationDataSet anObject)
        {
            // Check for Core mode (Client, Server nav...)
            CheckCriticalOperation(anObject);

            artifactRef = GetBaseArtifactFromSelector(anObject.View);

            var refMaster = anObject.MasterReference;
            if (!refMaster.IsEmpty)
                artifactRef = refMaster;

            if (!String.IsNullOrEmpty(report.ApplyToClass))
            {
                if (artifactRef.IsEmpty)
                {
                    return;
                }
            }

            if (anObject.View.TestMode == AlfaViewTestMode.CustomizeReport)
            {
                for (int i = anObject.RootButton.MenuItems.Count - 1; i >= 0; --i)
                    if (anObject.RootButton.MenuItems[i].Name != "Export")
                        anObject.RootButton.MenuItems.RemoveAt(i);
            }
            AlfaSqlQuery query = SqlReportHelper.PrepareAlfaSqlQuery_50(anObject, report.Query, artifactRef, Cntx);

            AlfaDataSet? dsRes = SqlReportHelper.GetDataSet_50(query, Cntx, report);
            anObject.ProcessDataSetWebLinks(dsRes);

            if (dsRes.Info != null)
            {
                dsRes.Info.ShowRowNumbers = true;
                dsRes.Info.IsRowNumberColVisible = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
                dsRes.Info.ShowSelectRowColumn = true;
            }

            SetResult(anObject, dsRes, query.MaxRecCount);
            ApplyDataSetUserConfiguration(anObject.View, dsRes);

            anObject.DataSet = dsRes;
            EnablePivotTableButtons(anObject);
        }

    
        /// <summary>
        /// Same single-step flow for native SQL: SetResult gets no record limit, and the result is
        /// sorted by every column before the user's column choices are applied.
        /// </summary>
        protected void OnGetSqlDataSet_NativeSql(AlfaPresentationDataSet anObject)
        {
            // Check for Core mode (Client, Server nav...)
            CheckCriticalOperation(anObject);

            artifactRef = GetBaseArtifactFromSelector(anObject.View);

            var refMaster = anObject.MasterReference;
            if (!refMaster.IsEmpty)
                artifactRef = refMaster;

            if (!String.IsNullOrEmpty(report.ApplyToClass))
            {
                if (artifactRef.IsEmpty)
                {
                    return;
                }
            }

            if (anObject.View.TestMode == AlfaViewTestMode.CustomizeReport)
            {
                for (int i = anObject.RootButton.MenuItems.Count - 1; i >= 0; --i)
                    if (anObject.RootButton.MenuItems[i].Name != "Export")
                        anObject.RootButton.MenuItems.RemoveAt(i);
            }

            AlfaDataSet? dsRes = SqlReportHelper.GetDataSet_NativeSql(anObject, report, artifactRef, Cntx);

            if (dsRes.Info != null)
            {
                dsRes.Info.ShowRowNumbers = true;
                dsRes.Info.IsRowNumberColVisible = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
                dsRes.Info.ShowSelectRowColumn = true;
            }

            SetResult(anObject, dsRes, -1);
            dsRes.SortColumns.Set(dsRes.Columns);
            ApplyDataSetUserConfiguration(anObject.View, dsRes);

            anObject.DataSet = dsRes;
            EnablePivotTableButtons(anObject);
        }

        /// <summary>
        /// Reports the row count. aLimit -1 means no limit; otherwise the "first N results" notice
        /// is added only when the count equals the limit exactly, e.g. 500 rows with a limit of
        /// 500. The text goes into a StaticText control named RESULT, split across two lines, or
        /// otherwise into the caption bar with a leading space.
        /// </summary>
        protected virtual void SetResult(AlfaPresentationObject anObject, AlfaDataSet dsRes, int aLimit)
        {
            string res = string.Format(SolTr.Translate("Found: {0}"), dsRes.Count.ToString());
            string more = string.Format(SolTr.Translate("The first {0} results are displayed."), aLimit);
            AlfaControl ctrl = anObject.View.FindControlByName("RESULT");
            if (ctrl != null && ctrl.Type == "StaticText")
            {
                ctrl.Data = res;
                if (aLimit != -1 && dsRes.Count == aLimit)
                    ctrl.Data += "\r\n" + more;
            }
            else
            {
                anObject.CaptionBarString = " " + res;
                if (aLimit != -1 && dsRes.Count == aLimit)
                    anObject.CaptionBarString += " " + more;
            }
        }

        /// <summary>
        /// Before navigation, the pivot buttons require a non-empty grid and hand the dataset,
        /// report and artifact to the pivot manager. Chart navigation buttons collect the row
        /// references into the ReportRefs global. They throw when a ReportRefsActivator global is
        /// present, which marks a second navigation level.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public virtual void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anObject is AlfaPresentationDataSet anObjectDs)
                {
                    var aName = anInfo.Name;
                    if (aName == DevExpPivotTableButtonName || aName == ActAnPivotTableButtonName)
                    {
                        if (anObjectDs.DataSet == null || anObjectDs.DataSet.Count == 0)
                            throw new AlfaSolutionException(SolTr.Translate("The dataset is empty"));

                        PivotTableManager.SetPivotTableGlobalParameters(anObjectDs, anObjectDs.DataSet, report, artifactRef);
                        PivotTableManager.SetDevExpressNavigationContext(anInfo);
                    }
                    else if (anInfo.Name.StartsWith(ChartNavigationPrefix + ":"))
                    {
                        if (anObject.Globals["ReportRefsActivator"] != null)
                            throw new AlfaSolutionException(SolTr.Translate("Second level report navigation is impossible"));
                        AlfaRefArray refs = new AlfaRefArray();
                        if (!AlfaDataSet.IsNullOrEmpty(((AlfaPresentationDataSet)anObject).DataSet))
                        {
                            refs = ((AlfaPresentationDataSet)anObject).DataSet.GetRowsReferences();
                        }
                        refs.RemoveEmpty();
                        // Empty references and duplicates are removed, so rows referring to A, A,
                        // empty and B give [A, B].
                        refs.RemoveDuplications();
                        anObject.Globals["ReportRefs"] = refs;
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Handles the column configuration actions. Each one sets bSveContext so that the next
        /// data load persists the lists to the context.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    // Opens the DataWorkbench column customisation, passing the columns, the
                    // visible list, the order and the dataset info through globals. Datasets with
                    // fewer than two columns are ignored. An empty order list is first seeded from
                    // the dataset's column order.
                    case "StructureColumns":
                        {
                            if (!(anObject is AlfaPresentationDataSet))
                                return;
                            AlfaDataSet? ds = ((AlfaPresentationDataSet)anObject).DataSet;
                            if (ds == null || ds.Columns.Count < 2)
                                return;
                            if (dsConfigInst == null)
                                dsConfigInst = Cntx.CreateTmpInstance("CntxEmptyEditor");
                            anObject.Globals["ObjConfInst"] = dsConfigInst;
                            anInfo.NextOperation = ButtonOperation.CustomizeDWColumns;
                            anObject.Globals["StructureOperation"] = "CustomSelectorConfiguration";
                            anObject.Globals["DataSetColumns"] = new AlfaStrArray(ds.Columns);
                            anObject.Globals["VisibleColumns"] = visibleColumns;
                            if (reorderedColumns != null && reorderedColumns.Count > 0)
                            {
                                anObject.Globals["ReorderedColumns"] = reorderedColumns;
                            }
                            else
                            {
                                reorderedColumns = new AlfaStrArray(ds.Columns);
                                anObject.Globals["ReorderedColumns"] = reorderedColumns;
                            }
                            anObject.Globals["DataSetInfo"] = ds.Info;
                            bSveContext = true;
                            return;
                        }
                    // Opens the CustomSelectorConfiguration_Editor in Create mode on the temporary
                    // instance, with the same globals as StructureColumns but no structure
                    // operation entry.
                    case "Configure":
                        {
                            if (!(anObject is AlfaPresentationDataSet))
                                return;
                            AlfaDataSet? ds = ((AlfaPresentationDataSet)anObject).DataSet;
                            if (ds == null || ds.Columns.Count < 2)
                                return;

                            if (dsConfigInst == null)
                                dsConfigInst = Cntx.CreateTmpInstance("CntxEmptyEditor");

                            anInfo.Instance = dsConfigInst;
                            anInfo.NextOperation = ButtonOperation.Create;
                            anInfo.View = "CustomSelectorConfiguration_Editor";
                            anObject.Globals["DataSetColumns"] = new AlfaStrArray(ds.Columns);
                            anObject.Globals["VisibleColumns"] = visibleColumns;

                            if (reorderedColumns != null && reorderedColumns.Count > 0)
                            {
                                anObject.Globals["ReorderedColumns"] = reorderedColumns;
                            }
                            else
                            {
                                reorderedColumns = new AlfaStrArray(ds.Columns);
                                anObject.Globals["ReorderedColumns"] = reorderedColumns;
                            }

                            anObject.Globals["DataSetInfo"] = ds.Info;
                            bSveContext = true;
                            return;
                        }
                    // Reorders reorderedColumns from the action info, but only when the dataset
                    // has more than one column.
                    case "DsReorderCols":
                        {
                            var ds = ((AlfaPresentationDataSet)anObject).DataSet;
                            if (ds != null && ds.Columns.Count > 1)
                            {
                                AlfaSolutionPresentationObject.ReorderCols(anInfo, reorderedColumns);
                                bSveContext = true;
                            }
                            return;
                        }
                }

            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Builds a bit mask from the selected mandate rows, whose Tag holds the ID set in
        /// GetMandatesDataSet. Each selected ID from 1 to 31 adds 2^ID: IDs 1 and 3 give 2 + 8 =
        /// 10, returned as "10". If nothing qualifies, the result is the empty string.
        /// </summary>
        protected string GetMandateMaskFromDataSet(AlfaDataSet ds)
        {
            int iVal = 0;
            for (int i = 0; i < ds.Count; ++i)
            {
                if (ds[i].IsSelected)
                {
                    int mId = (int)ds[i].Tag;
                    if (mId >= 1 && mId <= 31)
                        iVal += (int)Math.Pow(2, mId);
                }
            }
            if (iVal == 0)
                return "";

            return iVal.ToString();
        }

        /// <summary>
        /// Prepares the 4.0 parameter edits: hides them all, shows one per query parameter, then
        /// resizes the panel and moves the buttons for that count.
        /// </summary>
        protected void OnEnterView_40(IAlfaView aView)
        {
            try
            {
                HideControls_40(aView);
                int paramCount = 0;
                paramCount = CreateQueryParameterControls_40(aView);
                UpdateLayout_40(aView, paramCount);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// The edits are named edt1 to edt10; names that are not in the view are ignored.
        /// </summary>
        protected void HideControls_40(IAlfaView aView)
        {
            IAlfaControl ctrl = null;
            for (int i = 0; i < 10; ++i)
            {
                ctrl = aView.FindControl("edt" + (i + 1).ToString());
                if (ctrl != null)
                {
                    ctrl.Visible = false;
                }
            }
        }

        /// <summary>
        /// index is 1-based, so index 1 targets "edt1".
        /// </summary>
        protected void ShowControl_40(IAlfaView aView, int index, string aCaption)
        {
            IAlfaControl ctrl = aView.FindControl("edt" + index.ToString());
            if (ctrl != null)
            {
                ctrl.Visible = true;
                ctrl.Caption = aCaption;
            }
        }

        /// <summary>
        /// Parses the report query with empty base and context references, and throws if the parse
        /// gives no search root. Each parameter other than :BASE and :CONTEXT is counted and labels
        /// the next edit with its colon stripped, e.g. ":Owner" becomes "Owner" on edt1. Returns
        /// the count; parameters beyond the tenth are counted but have no edit to show.
        /// </summary>
        protected int CreateQueryParameterControls_40(IAlfaView aView)
        {
            //Get SQL text from the report query
            string sSql = AlfaSql.GetParametrizedSql(Cntx, report.Query, AlfaReference.Empty, AlfaReference.Empty);

            //get parser for sql
            AlfaSqlQuery query = AlfaSqlParser.GetParser(sSql, Cntx.ModelSource).CreateQuery(sSql);

            //check for valid query.SearchRoot
            if (query == null || query.SearchRoot == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again."));
            }

            //GetParameters
            AlfaStrArray paramNames = query.GetParameters().GetParamNames();

            //enable and set captions of query parameters
            int paramCount = 0;

            for (int i = 0; i < paramNames.Count; ++i)
            {
                //get parameter name without the leading colon
                string paramName = paramNames[i];
                if (paramName == ":BASE" || paramName == ":CONTEXT")
                    continue;
                // Single-character names are kept as they are.
                if (paramName.Length > 1)
                    paramName = paramName.Substring(1);
                ++paramCount;

                //enable and set captions of query parameters
                ShowControl_40(aView, paramCount, paramName);
            }
            return paramCount;
        }

        /// <summary>
        /// Lays out the 4.0 parameter area. With no parameters, it hides IgnoreCase, sets the panel
        /// height to 40 and moves Submit to left 2. With one to three parameters, it sets
        /// IgnoreCase top to 48 and the panel height to 114. With one or two, Submit goes right of
        /// the edits: an edt1 width of 150 gives left 154 or 308. Those two cases require edt1 to
        /// exist.
        /// </summary>
        protected void UpdateLayout_40(IAlfaView aView, int paramCount)
        {
            int pp_h = 20;
            if (paramCount == 0)
            {
                IAlfaControl ctrl_temp = aView.FindControl("IgnoreCase");

                if (ctrl_temp != null)
                    ctrl_temp.Visible = false;

                ctrl_temp = aView.FindControl("ParametersPanel");
                if (ctrl_temp != null)
                {
                    ((AlfaControl)ctrl_temp).Height = 20 + pp_h;
                }

                ctrl_temp = aView.FindControl("SubmitButton");
                if (ctrl_temp != null)
                {
                    ((AlfaControl)ctrl_temp).Left = 2;
                }
            }
            else
            {
                if (paramCount <= 3)
                {
                    IAlfaControl ctrl_temp = aView.FindControl("IgnoreCase");
                    if (ctrl_temp != null)
                    {
                        ((AlfaControl)ctrl_temp).Top = 28 + 20;
                    }

                    ctrl_temp = aView.FindControl("ParametersPanel");
                    if (ctrl_temp != null)
                    {
                        ((AlfaControl)ctrl_temp).Height = 70 + pp_h + 24;
                    }
                }

                if (paramCount == 2)
                {
                    AlfaControl ctrl_temp1 = (AlfaControl)aView.FindControl("SubmitButton");
                    if (ctrl_temp1 != null)
                    {
                        AlfaControl ctrl_temp = (AlfaControl)aView.FindControl("edt1");
                        ctrl_temp1.Left = ctrl_temp.Width * 2 + 8;
                    }
                }

                if (paramCount == 1)
                {
                    AlfaControl ctrl_temp1 = (AlfaControl)aView.FindControl("SubmitButton");
                    if (ctrl_temp1 != null)
                    {
                        AlfaControl ctrl_temp = (AlfaControl)aView.FindControl("edt1");
                        ctrl_temp1.Left = ctrl_temp.Width + 4;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the 4.0 query in one step, clearing the grid first. It uses the IgnoreCase context
        /// flag and lets a master reference override the artifact, then shows the count in the
        /// caption bar and applies the column choices, web links and pivot buttons.
        /// </summary>
        protected void OnGetSqlDataSet_40(AlfaPresentationDataSet anObject)
        {
            // Check for Core mode (Client, Server nav...)
            CheckCriticalOperation(anObject);

            if (anObject.View.TestMode == AlfaViewTestMode.CustomizeReport)
            {
                for (int i = anObject.RootButton.MenuItems.Count - 1; i >= 0; --i)
                    if (anObject.RootButton.MenuItems[i].Name != "Export")
                        anObject.RootButton.MenuItems.RemoveAt(i);
            }

            anObject.DataSet = null;

            bool bIgnoreCase = anObject.View.GetCntxBoolValue("IgnoreCase");

            var refMaster = anObject.MasterReference;
            if (!refMaster.IsEmpty)
                artifactRef = refMaster;

            AlfaDataSet? dsRes = SqlReportHelper.GetDataSet_40(anObject, report, artifactRef, Cntx, bIgnoreCase);

            if (dsRes.Info != null)
            {
                dsRes.Info.ShowRowNumbers = true;
                dsRes.Info.IsRowNumberColVisible = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
                dsRes.Info.ShowSelectRowColumn = true;

                anObject.CaptionBarString = string.Format(SolTr.Translate("{0} records have been found."), dsRes.Count);
            }

            ApplyDataSetUserConfiguration(anObject.View, dsRes);
            anObject.ProcessDataSetWebLinks(dsRes);
            anObject.DataSet = dsRes;
            EnablePivotTableButtons(anObject);
        }

        /// <summary>
        /// Delegates parameter binding for 4.0 queries to SqlReportHelper.
        /// </summary>
        protected void SetQueryParameters_40(AlfaPresentationDataSet anObject, AlfaSqlQuery aQuery)
        {
            SqlReportHelper.SetQueryParameters_40(anObject, aQuery);
        }

        /// <summary>
        /// Empty hook called before each query run. An override that throws stops the run, and the
        /// calling handler records the exception in the error state.
        /// </summary>
        protected virtual void CheckCriticalOperation(AlfaPresentationObject anObject)
        {
        }

        /// <summary>
        /// True only when the solution's object view mode is Cockpit.
        /// </summary>
        protected bool IsCockpitMode()
        {
            if (Cntx.ModelSource.Solution.ObjectViewMode == ObjectViewMode.Cockpit)
                return true;
            return false;
        }

        /// <summary>
        /// The offline stages for which OnGetSqlDataSet enters its switch. Every other stage only
        /// shows the prompt asking for an offline filter.
        /// </summary>
        private static readonly OfflineExecutionStateManager.OfflineExecutionStage[] _stagesAffectedSqlDataSet =
        {
            OfflineExecutionStateManager.OfflineExecutionStage.None,
            OfflineExecutionStateManager.OfflineExecutionStage.Procurement,
            OfflineExecutionStateManager.OfflineExecutionStage.Presentation
        };
    }
}
