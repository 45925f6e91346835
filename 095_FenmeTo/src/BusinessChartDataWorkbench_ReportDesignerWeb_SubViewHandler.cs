/*
 * Drives a business chart settings editor for a data workbench view. On entry, OnEnterView
 * resolves the workbench and its current perspective, then builds the report definition from the
 * perspective's stored chart XML or from defaults. It also shows or hides controls for the chart
 * type and copies report values into the view instance and the controls. The OnGetControlData
 * callbacks fill the list and flag controls (X, Y and series columns, order-by, bar orientation
 * and placement) from the eligible column collections and the saved choices. The button click
 * gathers instance and control values back into the report, validates them, rebuilds the query and
 * writes the chart XML back into the perspective. OnEnterView has to run first, because every
 * later callback reads the workbench, the perspective, the report and the column hash it prepares.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using AlfaCore.DataWorkbench;
using PrideRen.DataWorkbench;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using static PrideRen.SubViews.PresObjButtonOpSubviews.PresentationObjectButtonOperationSubviewsDefinitions;
using PrideRen.SubViews.PresObjButtonOpSubviews;

namespace FenmeTo
{
    /// <summary>
    /// The "EditorHandler" class attribute and the AlfaMethod attributes on the members tie this
    /// handler and its methods to view events such as entering the view, filling control data and
    /// clicking a button.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class BusinessChartDataWorkbench_ReportDesignerWeb_SubViewHandler : BusinessChart_ReportDesignerWeb
    {
        /// <summary>
        /// Each member name is the stored value of an OrderBy list row, and its Description text is
        /// translated for display. SaveEditorValues compares the control data with these names via
        /// ToString, so renaming a member changes which saved values match.
        /// </summary>
        public enum BusinessCharOrderByTypes
        {
            [Description("Alphabetically")]
            Alphabetically,
            [Description("Ascending")]
            Ascending,
            [Description("Descending")]
            Descending
        }

        /// <summary>
        /// Set during InitForDataWorbench, either from the view globals or from the owning
        /// presentation definition. All column lookups and query generation in the handler go
        /// through it.
        /// </summary>
        private AlfaDataWorkbench workbench;
        /// <summary>
        /// Its BusinessChartXmlDef carries the serialized chart between sessions. It is read on
        /// entry, filled with defaults when empty, and overwritten after a successful button click.
        /// </summary>
        private DataWorkbenchBusinessChartDef currentPerspective;
        /// <summary>
        /// Filled only on the first OnGetBarsOrientationList call that finds the control enabled.
        /// After that, the method leaves the control's data set alone.
        /// </summary>
        private AlfaDataSet barsOrientationDS;
        /// <summary>
        /// Filled on the first successful OnGetOrderBy call. Every later call returns at once, so
        /// the order-by rows and their selection reflect the report state at that first call.
        /// </summary>
        private AlfaDataSet orderByDS;
        /// <summary>
        /// Maps the concatenation ClassName + ClassAlias + Name to the workbench's own
        /// AlfaQueryProperty instance. For example, "Task", "" and "Cost" give the key "TaskCost".
        /// Filled in InitForDataWorbench and read by GetQueryProperty.
        /// </summary>
        private Hashtable availableColummsHash = new Hashtable();
        public BusinessChartDataWorkbench_ReportDesignerWeb_SubViewHandler() { }

        /// <summary>
        /// Swaps a property for the workbench's registered instance with the same key, so the type
        /// test for AlfaDataWorkbencConfigProperty in the column callbacks sees the workbench's own
        /// object. If no match is found, the argument is returned unchanged.
        /// </summary>
        public AlfaQueryProperty GetQueryProperty(AlfaQueryProperty aProp)
        {
            // The key must be built exactly as in InitForDataWorbench, or lookups never match.
            string hashKey = aProp.ClassName + aProp.ClassAlias + aProp.Name;
            // A missing key, or an entry that is not an AlfaQueryProperty, makes the pattern fail,
            // and the caller gets its own property back.
            if (availableColummsHash[hashKey] is not AlfaQueryProperty alfaQueryProperty)
                return aProp;

            return alfaQueryProperty;
        }

        /// <summary>
        /// Initialize new workbench stateobjects
        /// </summary>
        private void InitForDataWorbench(IAlfaView aView)
        {
            // The caption is set before any lookup, so it shows even if a later step throws into
            // the view's error state.
            aView.Caption = ITPlanSolution.SolTr.Translate("Business Chart Settings");
            // The first source is the "DataWorkbenchObject" global. The cast throws if that global
            // holds an object of another type.
            workbench = (AlfaDataWorkbench)aView.Globals["DataWorkbenchObject"];

            if (workbench is null)
            {
                // The fallback source is the presentation object stored under the subview key. The
                // workbench is then taken from the OwnerTag of its presentation definition, and
                // stays null if any link in that chain is missing or of another type.
                AlfaPresentationObject presObj = aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] as AlfaPresentationObject;
                if (presObj is not null)
                    workbench = (presObj.View.ViewDef as AlfaPresentationDef)?.OwnerTag as AlfaDataWorkbench;
            }
            else
            {
                // This runs only when the workbench came straight from the globals. In that case
                // both tab submit buttons are hidden, and each one is skipped when the view lacks
                // it.
                IAlfaControl ctrl = aView.FindControl("SubmitButton_Tab2");
                if (ctrl is not null)
                    ctrl.Visible = false;
                ctrl = aView.FindControl("SubmitButton_Tab1");
                if (ctrl is not null)
                    ctrl.Visible = false;
            }
            if (workbench is not null)
            {
                // Every available column is registered under its concatenated key. A later column
                // with the same key replaces an earlier one.
                var cols = workbench.AllAvailableColumns();

                for (int idx = 0; idx < cols.Count; idx++)
                {
                    AlfaQueryProperty aProp = cols[idx];
                    string hashKey = aProp.ClassName + aProp.ClassAlias + aProp.Name;
                    availableColummsHash[hashKey] = aProp;
                }

                // Stays null when the current perspective is not a DataWorkbenchBusinessChartDef.
                // The code below reads its properties without a null check.
                currentPerspective = workbench.CurrentPerspective as DataWorkbenchBusinessChartDef;
            }
            // Uses the custom report type with the "BusinessChartReport" template for the rendered
            // chart.
            alfaReport = new AlfaReport()
            {
                Type = AlfaReport.Types.Custom,
                Template = "BusinessChartReport"
            };
            //report design def
            report = new ITPlanSolution.BusinessChartDataWorkbenchReportDef(workbench);

            // With stored XML, the saved definition is loaded, but Query and QueryInstructions are
            // regenerated from the workbench, so the query follows the current workbench columns
            // rather than the saved ones.
            if (!String.IsNullOrEmpty(currentPerspective.BusinessChartXmlDef))
            {
                report.ReadXml(currentPerspective.BusinessChartXmlDef);
                if (workbench is not null)
                {
                    // Item1 of the returned pair is the query text and Item2 its instructions.
                    // This entry call passes true, an empty sort string and false, whereas
                    // OnButtonClick passes false, the chosen sort and true.
                    var chartQuery = workbench.GetQueryForChart(true, "", false);
                    report.Query = chartQuery.Item1;
                    report.QueryInstructions = chartQuery.Item2;
                }
            }
            else
            {
                ITPlanSolution.BusinessChartReportType chartType;

                // An unknown or empty ChartType falls back to a bar chart. For example, "PieChart"
                // parses to PieChart, while "" becomes BarChart.
                if (!Enum.TryParse<ITPlanSolution.BusinessChartReportType>(currentPerspective.ChartType, out chartType))
                    chartType = ITPlanSolution.BusinessChartReportType.BarChart;

                //get defaults
                report.RefColumn = "Row Reference";
                report.BusinessGraphicType = chartType;
                if (workbench is not null)
                {
                    var chartQuery = workbench.GetQueryForChart(true, "", false);
                    report.Query = chartQuery.Item1;
                    report.QueryInstructions = chartQuery.Item2;
                }
                // The defaults are serialized straight back, so the next entry into the view takes
                // the stored XML branch.
                currentPerspective.BusinessChartXmlDef = report.GetDefAsString();
            }
            // Reference column, size and label orientation are applied after both branches, so
            // they override whatever the stored XML held.
            report.RefColumn = "Row Reference";
            report.Height = 500;
            report.Width = 800;
            // For every chart type except bar charts, sorting is reset to the default with the
            // ascending flag cleared on each entry. This decides which order-by row OnGetOrderBy
            // selects.
            if (report.BusinessGraphicType != ITPlanSolution.BusinessChartReportType.BarChart)
            {
                report.DefaultSorting = true;
                report.AscSortingDW = false;
            }
            report.LabelOrientation = LabelOrientation.Auto;

            // The tab caption is set only when a control named "pgBGDef" exists and is an
            // AlfaControl.
            AlfaControl graphicsTab = aView.FindControl("pgBGDef") as AlfaControl;
            if (graphicsTab is not null)
                graphicsTab.Caption = ITPlanSolution.SolTr.Translate("Data Visualization");

            IAlfaControl chartTypeCmb = aView.FindControl("cmbChartType");
            IAlfaControl serieCmb = aView.FindControl("lbxSeriesColumns");
            // In both perspective types the chart type combo is disabled and the series list is
            // enabled. Pie charts disable the series list in both branches, and only a Chart
            // perspective hides it as well.
            if (currentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Chart)
            {
                if (chartTypeCmb is not null)
                    chartTypeCmb.Enabled = false;
                if (serieCmb is not null)
                {
                    serieCmb.Enabled = true;
                    if (report.BusinessGraphicType == ITPlanSolution.BusinessChartReportType.PieChart)
                    {
                        serieCmb.Enabled = false;
                        serieCmb.Visible = false;
                    }
                }
            }
            else
            {
                if (chartTypeCmb is not null)
                    chartTypeCmb.Enabled = false;
                if (serieCmb is not null)
                {
                    serieCmb.Enabled = true;
                }
                if (report.BusinessGraphicType == ITPlanSolution.BusinessChartReportType.PieChart && serieCmb is not null)
                    serieCmb.Enabled = false;
            }

            // The icon name starts as the chart type name, such as "LineChart". For a non-English
            // culture, a variant with "_" and the two-letter ISO code is used when that icon
            // exists, for example "LineChart_de" for German. Otherwise the base name stays.
            AlfaControl chartIcon = aView.FindControl("ChartIcon") as AlfaControl;
            if (chartIcon is not null)
            {
                chartIcon.Picture = report.BusinessGraphicType.ToString();
                // Any failure while resolving the culture or the icon is swallowed, leaving the
                // base icon name in place.
                try
                {
                    // Code 127 is the LCID of the invariant culture. If the data culture is
                    // invariant, the default or configured culture is tried, and when that is
                    // invariant too, no localized icon is looked up.
                    const int invariantCultureCode = 127;
                    AlfaModelSource ms = Cntx.ModelSource;
                    int langCode = ms.DataCulture;
                    if (langCode == invariantCultureCode)
                        langCode = ms.MultiCultureManager.DefaultOrConfigCultureCode;
                    if (langCode != invariantCultureCode)
                    {
                        System.Globalization.CultureInfo info = System.Globalization.CultureInfo.GetCultureInfo(langCode);
                        string additional = "";
                        if (info.TwoLetterISOLanguageName != "en")
                            additional = "_" + info.TwoLetterISOLanguageName;
                        string fname = chartIcon.Picture + additional;
                        AlfaIcon icon = ms.IconManager.FreeIcons.FindByName(fname);
                        if (icon is not null)
                            chartIcon.Picture = fname;
                    }

                }
                catch (Exception)
                {
                }
            }

            // The sum-of-values switch starts hidden. Only the combination chart branch below
            // makes it visible again.
            IAlfaControl totalSumCtrl = aView.FindControl("ShowSumOfValues");
            if (totalSumCtrl is not null)
                totalSumCtrl.Visible = false;

            // Bar charts keep every control visible here. For other chart types the orientation
            // combo is hidden, and the remaining adjustments run only when that combo exists in
            // the view.
            if (report.BusinessGraphicType != ITPlanSolution.BusinessChartReportType.BarChart)
            {
                IAlfaControl bOrientationCtrl = aView.FindControl("cboBarOrientation");
                if (bOrientationCtrl is not null)
                    bOrientationCtrl.Visible = false;

                if (bOrientationCtrl is not null)
                {
                    IAlfaControl barSeriesPlacementCtrl = aView.FindControl("BarSeriesPlacement");
                    if (barSeriesPlacementCtrl is not null)
                        barSeriesPlacementCtrl.Visible = false;

                    // For combination, pie and scatter charts, the axis titles, the canvas
                    // background and the Y range fields are hidden. The series list stays only for
                    // scatter charts, and the sum switch shows only for combination charts.
                    if (report.BusinessGraphicType == ITPlanSolution.BusinessChartReportType.CombinationChart ||
                      report.BusinessGraphicType == ITPlanSolution.BusinessChartReportType.PieChart ||
                      report.BusinessGraphicType == ITPlanSolution.BusinessChartReportType.ScatterChart
                      )
                    {
                        barSeriesPlacementCtrl = aView.FindControl("ShowSumOfValues");
                        if (barSeriesPlacementCtrl is not null)
                            barSeriesPlacementCtrl.Visible = report.BusinessGraphicType == ITPlanSolution.BusinessChartReportType.CombinationChart;

                        if (report.BusinessGraphicType != ITPlanSolution.BusinessChartReportType.ScatterChart)
                        {
                            barSeriesPlacementCtrl = aView.FindControl("lbxSeriesColumns");
                            if (barSeriesPlacementCtrl is not null)
                                barSeriesPlacementCtrl.Visible = false;
                        }

                        barSeriesPlacementCtrl = aView.FindControl("XTitle");
                        if (barSeriesPlacementCtrl is not null)
                            barSeriesPlacementCtrl.Visible = false;

                        barSeriesPlacementCtrl = aView.FindControl("YTitle");
                        if (barSeriesPlacementCtrl is not null)
                            barSeriesPlacementCtrl.Visible = false;

                        barSeriesPlacementCtrl = aView.FindControl("CanvasBackgroundColor");
                        if (barSeriesPlacementCtrl is not null)
                            barSeriesPlacementCtrl.Visible = false;

                        barSeriesPlacementCtrl = aView.FindControl("YMinimumValue");
                        if (barSeriesPlacementCtrl is not null)
                            barSeriesPlacementCtrl.Visible = false;

                        barSeriesPlacementCtrl = aView.FindControl("YMaximumValue");
                        if (barSeriesPlacementCtrl is not null)
                            barSeriesPlacementCtrl.Visible = false;
                    }
                }
            }

            try
            {
                // Failures here are only written to the debug log. ColumnsDef is then left as it
                // was, and OnEnterView uses its IsEmpty state to decide whether the chart
                // definition controls are enabled.
                var visibleCols = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(Cntx.ModelSource, workbench);
                AlfaDataSet columnsDS = GenerateColumnsDataSet(visibleCols);
                report.ColumnsDef.Initialize(columnsDS, visibleCols);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Model, e.Message, null, false);
            }
        }

        /// <summary>
        /// Builds a data set that holds column definitions only. There is one column per usable
        /// visible workbench column, plus a trailing integer count column. A null input yields just
        /// the count column.
        /// </summary>
        private AlfaDataSet GenerateColumnsDataSet(AlfaQueryPropArray visibleCols)
        {
            AlfaDataSet columnsDS = new AlfaDataSet();
            if (visibleCols is not null)
            {
                for (int idx = 0; idx < visibleCols.Count; idx++)
                {
                    // Reference is the default type. Every non-property kind that is kept below
                    // also ends up as Reference.
                    AlfaValueType type = AlfaValueType.Reference;
                    AlfaQueryProperty aProp = visibleCols[idx];
                    string showName = aProp.Name;
                    // Model properties that cannot be resolved are skipped. String and Reference
                    // properties end up as Reference, and any other property type, such as a
                    // number or date, keeps its own type.
                    if (aProp.IsProperty)
                    {
                        AlfaProperty prop = aProp.GetProperty(Cntx.ModelSource);
                        if (prop is null)
                            continue;
                        type = prop.Type;
                        if (prop.Type == AlfaValueType.String || prop.Type == AlfaValueType.Reference || prop.Type == AlfaValueType.Reference)
                            type = AlfaValueType.Reference;
                        else if (prop.Type == AlfaValueType.Reference)
                            type = AlfaValueType.String;
                    }
                    else if (aProp.Type == "Indicator")
                    {
                        type = AlfaValueType.Reference;
                    }
                    else if (aProp.Type == "RoleType")
                    {
                        type = AlfaValueType.Reference;
                    }
                    else if (aProp.Type == "GenericAttribute")
                    {
                        // Generic attributes are added under their ShowName. Every other kind is
                        // added under its Name.
                        showName = aProp.ShowName;
                        type = AlfaValueType.Reference;
                    }
                    else
                    {
                        // Query columns of any other kind get no column at all, so they never
                        // reach ColumnsDef.
                        continue;
                    }
                    columnsDS.AddColumn(showName, type);
                }
            }
            // The count column is appended last and unconditionally, so it exists even when no
            // workbench column qualifies.
            columnsDS.AddColumn(DataWorkbenchManager.CHART_COUNT_COLUMN_NAME, AlfaValueType.Integer);
            return columnsDS;
        }

        /// <summary>
        /// Rejects the radial, funnel, parallel box and bubble chart types for this workbench
        /// handler. Every other chart type is reported as valid.
        /// </summary>
        protected override bool IsReportTypeValid(ITPlanSolution.BusinessChartReportType aType)
        {
            bool valid = true;
            switch (aType)
            {
                case ITPlanSolution.BusinessChartReportType.Radial:
                case ITPlanSolution.BusinessChartReportType.Funnel:
                case ITPlanSolution.BusinessChartReportType.ParallelBox:
                case ITPlanSolution.BusinessChartReportType.Bubble:
                    valid = false;
                    break;
            }

            return valid;
        }


        /// <summary>
        /// Runs the base collection first and then overrides from the view instance: Y column, bar
        /// series placement, stacking, vertical value tags and, for charts other than bar charts,
        /// orientation. In OnButtonClick, SaveEditorValues runs right after this, so enabled
        /// controls get the final say.
        /// </summary>
        public override void CollectChartDefinitionData(IAlfaView aView)
        {
            base.CollectChartDefinitionData(aView);

            string colname = Cntx.GetStrValue(aView.BaseReference, "YCol");
            report.YColumn = colname;

            string orientation = Cntx.GetStrValue(aView.BaseReference, "BarSeriesPlacement");
            AlfaBarchartGraphics.BarSeriesPlacementType sPlacement;
            // A placement string that does not name a BarSeriesPlacementType member leaves the
            // current placement unchanged.
            if (Enum.TryParse<AlfaBarchartGraphics.BarSeriesPlacementType>(orientation, out sPlacement))
                report.BarSeriesPlacement = sPlacement;

            // Stacked is read twice with the same key and target, and the second read sets the
            // same value.
            var bVal = Cntx.GetBoolValue(aView.BaseReference, "Stacked");
            report.Stacked = bVal;

            bVal = Cntx.GetBoolValue(aView.BaseReference, "Stacked");
            report.Stacked = bVal;

            bVal = Cntx.GetBoolValue(aView.BaseReference, "VerticalValueTag");
            report.ValueTagVertical = bVal;

            // Bar charts take Vertical from the "cboBarOrientation" control in SaveEditorValues
            // instead of from this instance flag.
            if (report.BusinessGraphicType != ITPlanSolution.BusinessChartReportType.BarChart)
            {
                bVal = Cntx.GetBoolValue(aView.BaseReference, "BarsOrientation");
                report.Vertical = bVal;
            }
        }

        /// <summary>
        /// The order matters. The model source is stored first, and then the workbench and report
        /// are built. Next, report values go into the view instance, the column data is
        /// initialised, the definition controls are enabled only when ColumnsDef has columns, and
        /// finally the report values are copied into the controls.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                ms = Cntx.ModelSource;
                InitForDataWorbench(aView);
                SetInstanceValues(aView as AlfaView);
                InitializeColumnData();
                EnableBusinessGraphicsDefinition(aView as AlfaView, !report.ColumnsDef.IsEmpty);
                ReadEditorValues(aView);
            }
            catch (Exception e)
            {
                // Exceptions are not rethrown. The view shows them through its error state, and
                // any step after the failing one is skipped.
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Lists the previously saved series columns first, in their stored order, and then the
        /// remaining eligible series columns. For example, with saved "B|A" and eligible A, B and
        /// C, the order is B, A, C.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public override void OnGetSerieColumns(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {

                List<string> collection = _eligibleColumnsCollections.GetCollection(ITPlanSolution.BusinessChartReportDef.EligibleColumnsCollections.CollectionType.Series);
                // For scatter charts the count column is removed from the eligible list. Because
                // of this it is neither appended nor kept as a selection below.
                if (report.BusinessGraphicType == ITPlanSolution.BusinessChartReportType.ScatterChart)
                {
                    collection.Remove(DataWorkbenchManager.CHART_COUNT_COLUMN_NAME);
                }
                AlfaStrArray valList = new AlfaStrArray();
                AlfaStrArray showList = new AlfaStrArray();

                // Saved series are listed whether or not they are still eligible. Only the
                // selection step below filters by eligibility.
                AlfaStrArray oldValues = new AlfaStrArray(report.SerieColumns, "|");
                for (int idx = 0; idx < oldValues.Count; idx++)
                {
                    // The display name comes from the current generic attribute name for workbench
                    // config properties, or else from the translated show name plus the
                    // measurement unit. An empty result falls back to the translated raw column
                    // name.
                    AlfaQueryProperty prop = workbench.GetFirstVisibleProperty(oldValues[idx]);
                    string showName = "";
                    if (prop is not null)
                    {
                        prop = GetQueryProperty(prop);
                        if (prop is AlfaDataWorkbencConfigProperty dwbConfigProp)
                        {
                            showName = workbench.GetCurrentGenericAttributeName(dwbConfigProp.GenericAttributeName);
                        }
                        else
                        {
                            showName = Tr.TranslateMM(prop.ShowName) + prop.MeasurmentUnitDisplay;
                        }
                    }


                    valList.Add(oldValues[idx]);
                    if (!String.IsNullOrEmpty(showName))
                        showList.Add(showName);
                    else
                        showList.Add(Tr.TranslateMM(oldValues[idx]));
                }
                // The value and show lists are turned into the first block of rows and then
                // cleared, so the same arrays can collect the remaining eligible columns.
                AlfaDataSet ds = Cntx.CreateStringDataSet(valList, showList, true, false);
                valList.Clear();
                showList.Clear();

                for (int idx = 0; idx < collection.Count; idx++)
                {
                    if (!oldValues.Contains(collection[idx]))
                    {
                        valList.Add(collection[idx]);
                        AlfaQueryProperty prop = workbench.GetFirstVisibleProperty(collection[idx]);
                        string showName = "";
                        if (prop is not null)
                        {
                            prop = GetQueryProperty(prop);
                            if (prop is AlfaDataWorkbencConfigProperty dwbConfigProp)
                            {
                                showName = workbench.GetCurrentGenericAttributeName(dwbConfigProp.GenericAttributeName);
                            }
                            else
                            {
                                showName = Tr.TranslateMM(prop.ShowName) + prop.MeasurmentUnitDisplay;
                            }
                        }
                        if (!String.IsNullOrEmpty(showName))
                            showList.Add(showName);
                        else
                            showList.Add(Tr.TranslateMM(collection[idx]));
                    }
                }
                AlfaDataSet aset = Cntx.CreateStringDataSet(valList, showList, true, false);
                // The second block is appended after the saved columns, which keeps the saved
                // columns at the top of the list.
                ds.AddDataSet(aset, false);
                aCtrl.DataSet = ds;

                AlfaStrArray sCols = Cntx.GetStrArrayValue(aView.BaseReference, "SerieCols");
                AlfaStrArray selectedCols = new AlfaStrArray();
                // Only instance selections that are still eligible are selected and written back.
                // For example, SerieCols [A, Z] with Z not eligible becomes [A].
                for (int idx = 0; idx < sCols.Count; idx++)
                {
                    if (collection.Contains(sCols[idx]))
                    {
                        aCtrl.DataSet.Select(sCols[idx]);
                        selectedCols.Add(sCols[idx]);
                    }

                }
                Cntx.PutValue(aView.BaseReference, "SerieCols", selectedCols);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }

        }

        /// <summary>
        /// Builds the X column list the same way as the series list: saved XColumns first, then the
        /// other eligible X columns, with the "XCols" instance selection reduced to eligible
        /// entries.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public override void OnGetXColumns(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                List<string> collection = _eligibleColumnsCollections.GetCollection(ITPlanSolution.BusinessChartReportDef.EligibleColumnsCollections.CollectionType.X);
                // XColumns is split on "|", the same separator the series list uses for
                // SerieColumns.
                AlfaStrArray oldValues = new AlfaStrArray(report.XColumns, "|");
                AlfaStrArray valList = new AlfaStrArray();
                AlfaStrArray showList = new AlfaStrArray();
                for (int idx = 0; idx < oldValues.Count; idx++)
                {
                    AlfaQueryProperty prop = workbench.GetFirstVisibleProperty(oldValues[idx]);
                    string showName = "";
                    if (prop is not null)
                    {

                        prop = GetQueryProperty(prop);
                        if (prop is AlfaDataWorkbencConfigProperty dwbConfigProp)
                        {
                            showName = workbench.GetCurrentGenericAttributeName(dwbConfigProp.GenericAttributeName);
                        }
                        else
                        {
                            showName = Tr.TranslateMM(prop.ShowName) + prop.MeasurmentUnitDisplay;
                        }
                    }
                    valList.Add(oldValues[idx]);
                    if (!String.IsNullOrEmpty(showName))
                        showList.Add(showName);
                    else
                        showList.Add(Tr.TranslateMM(oldValues[idx]));
                }
                // The first block holds the saved columns. The arrays are then cleared for the
                // eligible columns that were not saved.
                AlfaDataSet ds = Cntx.CreateStringDataSet(valList, showList, true, false);
                valList.Clear();
                showList.Clear();

                for (int idx = 0; idx < collection.Count; idx++)
                {
                    if (!oldValues.Contains(collection[idx]))
                    {
                        valList.Add(collection[idx]);
                        AlfaQueryProperty prop = workbench.GetFirstVisibleProperty(collection[idx]);
                        string showName = "";
                        if (prop is not null)
                        {
                            prop = GetQueryProperty(prop);
                            if (prop is AlfaDataWorkbencConfigProperty dwbConfigProp)
                            {
                                showName = workbench.GetCurrentGenericAttributeName(dwbConfigProp.GenericAttributeName);
                            }
                            else
                            {
                                showName = Tr.TranslateMM(prop.ShowName) + prop.MeasurmentUnitDisplay;
                            }
                        }
                        if (!String.IsNullOrEmpty(showName))
                            showList.Add(showName);
                        else
                            showList.Add(Tr.TranslateMM(collection[idx]));
                    }
                }

                AlfaDataSet aset = Cntx.CreateStringDataSet(valList, showList, true, false);
                ds.AddDataSet(aset, false);
                aCtrl.DataSet = ds;

                // After this pass, "XCols" holds only eligible entries. Any stale X column drops
                // out of the instance value.
                AlfaStrArray XCols = Cntx.GetStrArrayValue(aView.BaseReference, "XCols");

                AlfaStrArray selectedCols = new AlfaStrArray();
                for (int idx = 0; idx < XCols.Count; idx++)
                {
                    if (collection.Contains(XCols[idx]))
                    {
                        aCtrl.DataSet.Select(XCols[idx]);
                        selectedCols.Add(XCols[idx]);
                    }
                }
                Cntx.PutValue(aView.BaseReference, "XCols", selectedCols);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }


        /// <summary>
        /// Offers the three order-by choices and selects one from the report flags. Default sorting
        /// selects Alphabetically, otherwise the ascending flag selects Ascending, and otherwise
        /// Descending is selected, so exactly one row is selected.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetOrderBy(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Once the cached data set exists, later calls do nothing, so report flag changes
            // after the first call are not reflected here.
            if (orderByDS is not null)
                return;

            try
            {
                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Name", AlfaValueType.Reference);
                ds.AddEmptyRow();
                // The stored value is the enum member name and the displayed text is its
                // translated Description. SaveEditorValues matches against those names.
                ds.PutValue(ds.Count - 1, "Name", new AlfaStrValue(
                  BusinessCharOrderByTypes.Alphabetically.ToString(),
                  Tr.Translate(BusinessCharOrderByTypes.Alphabetically.GetDescription())));
                if (report.DefaultSorting)
                    ds[ds.Count - 1].IsSelected = true;
                ds.AddEmptyRow();
                ds.PutValue(ds.Count - 1, "Name", new AlfaStrValue(
                  BusinessCharOrderByTypes.Ascending.ToString(),
                  Tr.Translate(BusinessCharOrderByTypes.Ascending.GetDescription())));
                // For example, DefaultSorting false with AscSortingDW true selects Ascending, and
                // both false selects Descending.
                if (!report.DefaultSorting && report.AscSortingDW)
                    ds[ds.Count - 1].IsSelected = true;
                ds.AddEmptyRow();
                ds.PutValue(ds.Count - 1, "Name", new AlfaStrValue(
                  BusinessCharOrderByTypes.Descending.ToString(),
                  Tr.Translate(BusinessCharOrderByTypes.Descending.GetDescription())));
                if (!report.DefaultSorting && !report.AscSortingDW)
                    ds[ds.Count - 1].IsSelected = true;
                orderByDS = ds;
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }


        /// <summary>
        /// Fills a single-choice Y column list in the eligible collection's order. Shadow model
        /// properties are left out, and properties the workbench cannot find are shown under their
        /// translated raw name.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetYColumn(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                List<string> collection = _eligibleColumnsCollections.GetCollection(ITPlanSolution.BusinessChartReportDef.EligibleColumnsCollections.CollectionType.Y);
                AlfaStrArray valList = new AlfaStrArray();
                AlfaStrArray showList = new AlfaStrArray();
                for (int idx = 0; idx < collection.Count; idx++)
                {
                    AlfaQueryProperty prop = workbench.GetFirstVisibleProperty(collection[idx]);
                    if (prop is not null)
                    {
                        if (prop.IsProperty)
                        {
                            AlfaProperty aprop = prop.GetProperty(Cntx.ModelSource);
                            // Skipping here, before either list grows, keeps the value and show
                            // lists aligned.
                            if (aprop is not null && aprop.IsShadow)
                                continue;
                        }

                        prop = GetQueryProperty(prop);
                        string showName = "";
                        if (prop is AlfaDataWorkbencConfigProperty dwbConfigProp)
                        {
                            showName = workbench.GetCurrentGenericAttributeName(dwbConfigProp.GenericAttributeName);
                        }
                        else
                        {
                            showName = Tr.TranslateMM(prop.ShowName) + prop.MeasurmentUnitDisplay;
                        }
                        // An empty display name falls back to the translated raw column name, so
                        // the value and show lists stay the same length.
                        if (!String.IsNullOrEmpty(showName))
                            showList.Add(showName);
                        else
                            showList.Add(Tr.TranslateMM(collection[idx]));
                    }
                    else
                    {
                        string showName = Tr.TranslateMM(collection[idx]);
                        showList.Add(showName);
                    }
                    // Each value is added after its show name, so the two lists always have the
                    // same length.
                    valList.Add(collection[idx]);
                }
                aCtrl.DataSet = Cntx.CreateStringDataSet(valList, showList, false, false);

                // A stored Y column that is not eligible is cleared from the instance. For
                // example, "Cost" missing from the collection leaves "YCol" empty, and
                // OnButtonClick then rejects the chart unless the "YValue" control supplies a
                // column.
                string values = Cntx.GetStrValue(aView.BaseReference, "YCol");
                string selcCol = "";
                if (collection.Contains(values))
                {
                    aCtrl.DataSet.Select(values);
                    selcCol = values;
                }
                if (!String.IsNullOrEmpty(selcCol))
                    Cntx.PutValue(aView.BaseReference, "YCol", selcCol);
                else
                    Cntx.ClearValue(aView.BaseReference, "YCol");
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Applies the editor. Instance values are collected first and then control values, and the
        /// X column, the Y column and, for scatter charts, the series are validated. The report is
        /// then checked, the query is rebuilt with the chosen sort, and the definition is stored in
        /// the perspective. Any exception goes to the error state before the perspective is
        /// updated.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                CollectChartDefinitionData(aView);
                SaveEditorValues(aView);

                // The validation errors are solution exceptions with translated texts, and the
                // catch below turns them into the view's error state.
                if (String.IsNullOrEmpty(report.XColumns))
                    throw new AlfaSolutionException(ITPlanSolution.SolTr.Translate(AlfaError.SOL_ERROR_XOBJECT_NOTFOUND.GetDescription()));

                if (String.IsNullOrEmpty(report.YColumn))
                    throw new AlfaSolutionException(ITPlanSolution.SolTr.Translate(AlfaError.SOL_ERROR_YOBJECT_NOTFOUND.GetDescription()));

                if (report.BusinessGraphicType == ITPlanSolution.BusinessChartReportType.ScatterChart && String.IsNullOrEmpty(report.SerieColumns))
                    throw new AlfaSolutionException(ITPlanSolution.SolTr.Translate(AlfaError.SOL_ERROR_SERIESOBJECT_NOTFOUND.GetDescription()));
                // Check runs only after the three required-column tests have passed.
                report.Check(ms.Context);
                // Default sorting passes an empty sort string. Otherwise "ASC" or "DESC" is passed
                // according to AscSortingDW, so default false with ascending false gives "DESC".
                string ascValue = "";
                if (!report.DefaultSorting)
                {
                    if (report.AscSortingDW)
                        ascValue = "ASC";
                    else
                        ascValue = "DESC";
                }
                var res = workbench.GetQueryForChart(false, ascValue, true);
                string q = res.Item1;
                string qi = res.Item2;
                report.Query = q;
                report.QueryInstructions = qi;

                // The chart XML is written back only after the query is rebuilt, so the stored
                // definition includes the new Query and QueryInstructions.
                currentPerspective.BusinessChartXmlDef = report.GetDefAsString();
                // Records the workbench usage for the current user's reference, or null when no
                // user is set, together with the workbench's configuration and persistence
                // settings.
                ms.RuntimeDataWorkbenchManager.UpdateUsage(workbench.Def.Reference, workbench.Def.Name, ms.User?.Reference, workbench.Cnfg, false, workbench.Def.ConfigName, workbench.PersistChanges);

                AlfaPresentationObject presObj = aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey] as AlfaPresentationObject;
                // The presentation object is optional. When it is present, it is rescanned so it
                // can pick up the new chart definition.
                presObj?.RescanObject();
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Copies editor control values into the report. Each control is applied only when it
        /// exists and is enabled, so a missing or disabled control leaves the report value
        /// unchanged. Flags become true only for the exact text "True".
        /// </summary>
        private void SaveEditorValues(IAlfaView aView)
        {
            //Titles
            IAlfaControl graphicTitle = aView.FindControl("GraphicTitle");
            // The chart title is taken as typed, including an empty string.
            if (graphicTitle is not null && graphicTitle.Enabled)
                report.Title = graphicTitle.Data;

            IAlfaControl value = aView.FindControl("XTitle");
            if (value is not null && value.Enabled)
                report.XTitle = value.Data;

            value = aView.FindControl("YTitle");
            if (value is not null && value.Enabled)
                report.YTitle = value.Data;

            //OrderBy
            value = aView.FindControl("OrderBy");
            // This first order-by pass clears both flags and sets one of them. An empty value
            // leaves both false, but the second OrderBy block further down runs afterwards and
            // decides the final values.
            if (value is not null && value.Enabled)
            {
                report.AscSortingDW = false;
                report.DefaultSorting = false;
                if (value.Data == BusinessCharOrderByTypes.Alphabetically.ToString())
                    report.DefaultSorting = true;
                if (value.Data == BusinessCharOrderByTypes.Ascending.ToString())
                    report.AscSortingDW = true;
            }
            value = aView.FindControl("HideValueLabels");
            if (value is not null && value.Enabled)
            {
                if (value.Data == "True")
                    report.HideValueLabels = true;
                else
                    report.HideValueLabels = false;
            }
            //Visualization
            value = aView.FindControl("ShowSumOfValues");
            if (value is not null && value.Enabled)
            {
                // When the sum is shown, TotalPrefix copies NumberPrefix as it stands at this
                // point, with a single space when it is empty. The NumberPrefix control is applied
                // only further down in this method.
                if (value.Data == "True")
                {
                    report.ShowTotalDWB = true;
                    report.TotalPrefix = String.IsNullOrEmpty(report.NumberPrefix) ? " " : report.NumberPrefix;
                }
                else
                {
                    report.ShowTotalDWB = false;
                    report.TotalPrefix = "";
                }
            }

            // An empty border color falls back to "#797979". An empty canvas color falls back to
            // white, and empty tag and axis colors fall back to Color.Empty.
            value = aView.FindControl("PlotBorderColor");
            if (value is not null && value.Enabled)
            {
                if (!String.IsNullOrEmpty(value.Data))
                    report.PlotBorderColor = AlfaColorTranslator.FromHtml(value.Data);
                else
                    report.PlotBorderColor = AlfaColorTranslator.FromHtml("#797979");
            }

            value = aView.FindControl("CanvasBackgroundColor");
            if (value is not null && value.Enabled)
            {
                if (!String.IsNullOrEmpty(value.Data))
                    report.CanvasBackgroundColor = AlfaColorTranslator.FromHtml(value.Data);
                else
                    report.CanvasBackgroundColor = Color.White;
            }

            value = aView.FindControl("ValueTagColor");
            if (value is not null && value.Enabled)
            {
                if (!String.IsNullOrEmpty(value.Data))
                    report.ValueTagColor = AlfaColorTranslator.FromHtml(value.Data);
                else
                    report.ValueTagColor = Color.Empty;
            }

            value = aView.FindControl("XAxisColor");
            if (value is not null && value.Enabled)
            {
                if (!String.IsNullOrEmpty(value.Data))
                    report.XAxisColor = AlfaColorTranslator.FromHtml(value.Data);
                else
                    report.XAxisColor = Color.Empty;
            }

            value = aView.FindControl("YAxisColor");
            if (value is not null && value.Enabled)
            {
                if (!String.IsNullOrEmpty(value.Data))
                    report.Y1AxisColor = AlfaColorTranslator.FromHtml(value.Data);
                else
                    report.Y1AxisColor = Color.Empty;
            }

            value = aView.FindControl("ShowLegend");
            if (value is not null && value.Enabled)
            {
                if (value.Data == "True")
                    report.ShowLegend = true;
                else
                    report.ShowLegend = false;
            }

            value = aView.FindControl("ShowTooltip");
            if (value is not null && value.Enabled)
            {
                if (value.Data == "True")
                    report.ShowTooltip = true;
                else
                    report.ShowTooltip = false;
            }

            // For integer fields, empty text sets 0 and unparseable text such as "abc" keeps the
            // existing value. The same rule holds for plot border, axis thickness and decimals.
            value = aView.FindControl("CanvasBackgroundOpacity");
            if (value is not null && value.Enabled)
            {
                if (String.IsNullOrEmpty(value.Data))
                    report.CanvasBackgroundOpacity = 0;
                else
                {
                    int val;
                    if (int.TryParse(value.Data, out val))
                        report.CanvasBackgroundOpacity = val;
                }
            }
            value = aView.FindControl("PlotBorderThickness");
            if (value is not null && value.Enabled)
            {
                if (String.IsNullOrEmpty(value.Data))
                    report.PlotBorderThickness = 0;
                else
                {
                    int val;
                    if (int.TryParse(value.Data, out val))
                        report.PlotBorderThickness = val;
                }
            }
            value = aView.FindControl("XAxisThickness");
            if (value is not null && value.Enabled)
            {
                if (String.IsNullOrEmpty(value.Data))
                    report.XAxisThickness = 0;
                else
                {
                    int val;
                    if (int.TryParse(value.Data, out val))
                        report.XAxisThickness = val;
                }
            }
            value = aView.FindControl("YAxisThickness");
            if (value is not null && value.Enabled)
            {
                if (String.IsNullOrEmpty(value.Data))
                    report.Y1AxisThickness = 0;
                else
                {
                    int val;
                    if (int.TryParse(value.Data, out val))
                        report.Y1AxisThickness = val;
                }
            }
            value = aView.FindControl("YMinimumValue");
            if (value is not null && value.Enabled)
            {
                // Empty text stores double.MinValue as the "not set" marker. ReadEditorValues then
                // leaves the control untouched instead of showing that number.
                if (String.IsNullOrEmpty(value.Data))
                    report.YAxisMinValue = double.MinValue;
                else
                {
                    double val;
                    if (double.TryParse(value.Data, out val))
                        report.YAxisMinValue = val;
                }
            }
            value = aView.FindControl("YMaximumValue");
            if (value is not null && value.Enabled)
            {
                // The maximum also uses double.MinValue for empty text, the same marker
                // ReadEditorValues checks before filling the YMaximumValue control.
                if (String.IsNullOrEmpty(value.Data))
                    report.YAxisMaxValue = double.MinValue;
                else
                {
                    double val;
                    if (double.TryParse(value.Data, out val))
                        report.YAxisMaxValue = val;
                }
            }
            value = aView.FindControl("Decimals");
            if (value is not null && value.Enabled)
            {
                if (String.IsNullOrEmpty(value.Data))
                    report.Decimals = 0;
                else
                {
                    int val;
                    if (int.TryParse(value.Data, out val))
                        report.Decimals = val;
                }
            }
            // Prefix and suffix are stored exactly as typed, with no trimming or defaulting.
            value = aView.FindControl("NumberPrefix");
            if (value is not null && value.Enabled)
            {
                report.NumberPrefix = value.Data;
            }
            value = aView.FindControl("NumberSuffix");
            if (value is not null && value.Enabled)
            {
                report.NumberSuffix = value.Data;
            }
            // An enabled YValue control overrides the Y column that CollectChartDefinitionData
            // took from the view instance.
            value = aView.FindControl("YValue");
            if (value is not null && value.Enabled)
            {
                string colname = value.Data;
                report.YColumn = colname;
            }

            value = aView.FindControl("BarSeriesPlacement");
            if (value is not null && value.Enabled)
            {
                string orientation = value.Data;
                AlfaBarchartGraphics.BarSeriesPlacementType sPlacement;
                // As in CollectChartDefinitionData, a name that is not a placement member leaves
                // the placement unchanged.
                if (Enum.TryParse<AlfaBarchartGraphics.BarSeriesPlacementType>(orientation, out sPlacement))
                    report.BarSeriesPlacement = sPlacement;
            }

            // When both orientation controls are enabled, cboBarOrientation runs later and wins.
            value = aView.FindControl("BarsOrientation");
            if (value is not null && value.Enabled)
            {
                if (value.Data == "True")
                    report.Vertical = true;
                else
                    report.Vertical = false;
            }
            value = aView.FindControl("cboBarOrientation");
            // Empty text or "Vertical" means vertical, and "Horizontal" or any other text means
            // horizontal.
            if (value is not null && value.Enabled)
                report.Vertical = String.IsNullOrEmpty(value.Data) || value.Data == "Vertical";

            value = aView.FindControl("OrderBy");
            if (value is not null && value.Enabled)
            {
                // This pass replaces the earlier order-by result. Empty text means default sorting
                // with ascending off, "Ascending" means custom ascending, and "Descending" means
                // custom descending.
                var defSorting = String.IsNullOrEmpty(value.Data) ? true : value.Data == BusinessCharOrderByTypes.Alphabetically.ToString();
                report.DefaultSorting = defSorting;
                report.AscSortingDW = value.Data == BusinessCharOrderByTypes.Ascending.ToString();
            }

            value = aView.FindControl("VerticalValueTag");
            if (value is not null && value.Enabled)
            {
                if (value.Data == "True")
                    report.ValueTagVertical = true;
                else
                    report.ValueTagVertical = false;
            }

            value = aView.FindControl("Stacked");
            if (value is not null && value.Enabled)
            {
                if (value.Data == "True")
                    report.Stacked = true;
                else
                    report.Stacked = false;
            }
        }

        /// <summary>
        /// Copies report values into the editor controls, the reverse of SaveEditorValues. Controls
        /// are written even when they are disabled. Flags are shown as "True" or "False", and
        /// numbers as invariant-culture text.
        /// </summary>
        private void ReadEditorValues(IAlfaView aView)
        {
            IAlfaControl graphicTitle = null;

            graphicTitle = aView.FindControl("GraphicTitle");
            if (graphicTitle is not null)
                graphicTitle.Data = report.Title;

            graphicTitle = aView.FindControl("XTitle");
            if (graphicTitle is not null)
                graphicTitle.Data = report.XTitle;

            graphicTitle = aView.FindControl("YTitle");
            if (graphicTitle is not null)
                graphicTitle.Data = report.YTitle;

            graphicTitle = aView.FindControl("HideValueLabels");
            if (graphicTitle is not null)
            {
                if (report.HideValueLabels)
                    graphicTitle.Data = "True";
                else
                    graphicTitle.Data = "False";
            }

            graphicTitle = aView.FindControl("ShowLegend");
            if (graphicTitle is not null)
            {
                if (report.ShowLegend)
                    graphicTitle.Data = "True";
                else
                    graphicTitle.Data = "False";
            }

            graphicTitle = aView.FindControl("ShowTooltip");
            if (graphicTitle is not null)
            {
                if (report.ShowTooltip)
                    graphicTitle.Data = "True";
                else
                    graphicTitle.Data = "False";
            }

            // MinValue marks a numeric field as unset, and that control then keeps its current
            // content.
            graphicTitle = aView.FindControl("CanvasBackgroundOpacity");
            if (graphicTitle is not null && report.CanvasBackgroundOpacity != int.MinValue)
                graphicTitle.Data = report.CanvasBackgroundOpacity.ToString(System.Globalization.CultureInfo.InvariantCulture);
            graphicTitle = aView.FindControl("PlotBorderThickness");
            if (graphicTitle is not null && report.PlotBorderThickness != int.MinValue)
                graphicTitle.Data = report.PlotBorderThickness.ToString(System.Globalization.CultureInfo.InvariantCulture);
            graphicTitle = aView.FindControl("XAxisThickness");
            if (graphicTitle is not null && report.XAxisThickness != int.MinValue)
                graphicTitle.Data = report.XAxisThickness.ToString(System.Globalization.CultureInfo.InvariantCulture);
            graphicTitle = aView.FindControl("YAxisThickness");
            if (graphicTitle is not null && report.Y1AxisThickness != int.MinValue)
                graphicTitle.Data = report.Y1AxisThickness.ToString(System.Globalization.CultureInfo.InvariantCulture);
            graphicTitle = aView.FindControl("YMinimumValue");
            if (graphicTitle is not null && report.YAxisMinValue != double.MinValue)
                graphicTitle.Data = report.YAxisMinValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            graphicTitle = aView.FindControl("YMaximumValue");
            if (graphicTitle is not null && report.YAxisMaxValue != double.MinValue)
                graphicTitle.Data = report.YAxisMaxValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            graphicTitle = aView.FindControl("Decimals");
            if (graphicTitle is not null && report.Decimals != int.MinValue)
                graphicTitle.Data = report.Decimals.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // Prefix and suffix are copied as they are, including null or empty values.
            graphicTitle = aView.FindControl("NumberPrefix");
            if (graphicTitle is not null)
                graphicTitle.Data = report.NumberPrefix;
            graphicTitle = aView.FindControl("NumberSuffix");
            if (graphicTitle is not null)
                graphicTitle.Data = report.NumberSuffix;
            graphicTitle = aView.FindControl("ShowSumOfValues");
            if (graphicTitle is not null)
            {
                if (report.ShowTotalDWB)
                    graphicTitle.Data = "True";
                else
                    graphicTitle.Data = "False";
            }
        }

        /// <summary>
        /// Enables the stacking switch only when the "BGType" instance value names LineChart,
        /// ignoring case. Empty or unparseable types leave it disabled and the parse error is
        /// swallowed. When enabled, the switch mirrors the instance "Stacked" flag.
        /// </summary>
        private void OnGetStacked(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.Enabled = false;

            ITPlanSolution.BusinessChartReportType type = ITPlanSolution.BusinessChartReportType.LineChart;
            string itypeStr = Cntx.GetStrValue(aView.BaseReference, "BGType");
            if (!String.IsNullOrWhiteSpace(itypeStr))
            {
                try
                {
                    type = (ITPlanSolution.BusinessChartReportType)Enum.Parse(typeof(ITPlanSolution.BusinessChartReportType), itypeStr, true);
                    aCtrl.Enabled = type == ITPlanSolution.BusinessChartReportType.LineChart;
                }
                catch
                {
                }
            }
            if (aCtrl.Enabled)
            {
                if (Cntx.GetBoolValue(aView.BaseReference, "Stacked"))
                    aCtrl.Data = "True";
                else
                    aCtrl.Data = "False";
            }
        }

        /// <summary>
        /// Enables the orientation list only when "BGType" names BarChart. On the first enabled
        /// call it builds Horizontal and Vertical rows, selecting one from report.Vertical. A
        /// disabled call assigns no data set.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetBarsOrientationList(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.Enabled = false;

                ITPlanSolution.BusinessChartReportType type = ITPlanSolution.BusinessChartReportType.BarChart;
                string itypeStr = Cntx.GetStrValue(aView.BaseReference, "BGType");
                if (!String.IsNullOrWhiteSpace(itypeStr))
                {
                    try
                    {
                        type = (ITPlanSolution.BusinessChartReportType)Enum.Parse(typeof(ITPlanSolution.BusinessChartReportType), itypeStr, true);
                        aCtrl.Enabled = type == ITPlanSolution.BusinessChartReportType.BarChart;
                    }
                    catch
                    {
                    }
                }

                if (aCtrl.Enabled && barsOrientationDS is null)
                {
                    // The selection comes from report.Vertical, not from the instance
                    // "BarsOrientation" value that OnGetBarsOrientation reads.
                    bool vertical = report.Vertical;
                    AlfaDataSet ds = new AlfaDataSet();
                    ds.AddColumn("Name", AlfaValueType.Reference);
                    ds.AddEmptyRow();
                    ds.PutValue(ds.Count - 1, "Name", new AlfaStrValue("Horizontal", ITPlanSolution.SolTr.Translate("Horizontal")));
                    if (!vertical)
                        ds[ds.Count - 1].IsSelected = true;

                    ds.AddEmptyRow();
                    ds.PutValue(ds.Count - 1, "Name", new AlfaStrValue("Vertical", ITPlanSolution.SolTr.Translate("Vertical")));
                    if (vertical)
                        ds[ds.Count - 1].IsSelected = true;

                    barsOrientationDS = ds;
                    aCtrl.DataSet = ds;
                }

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Enables the orientation flag for bar charts only, and then mirrors the instance
        /// "BarsOrientation" value as "True" or "False".
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        private void OnGetBarsOrientation(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.Enabled = false;

            ITPlanSolution.BusinessChartReportType type = ITPlanSolution.BusinessChartReportType.BarChart;
            string itypeStr = Cntx.GetStrValue(aView.BaseReference, "BGType");
            if (!String.IsNullOrWhiteSpace(itypeStr))
            {
                try
                {
                    type = (ITPlanSolution.BusinessChartReportType)Enum.Parse(typeof(ITPlanSolution.BusinessChartReportType), itypeStr, true);
                    aCtrl.Enabled = type == ITPlanSolution.BusinessChartReportType.BarChart;
                }
                catch
                {
                }
            }
            if (aCtrl.Enabled)
            {
                if (Cntx.GetBoolValue(aView.BaseReference, "BarsOrientation"))
                    aCtrl.Data = "True";
                else
                    aCtrl.Data = "False";
            }
        }

        /// <summary>
        /// Same pattern as OnGetBarsOrientation, here for the vertical value tag flag.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        private void OnGetValueTagVertical(IAlfaView aView, IAlfaControl aCtrl)
        {
            ITPlanSolution.BusinessChartReportType type = ITPlanSolution.BusinessChartReportType.BarChart;
            string itypeStr = Cntx.GetStrValue(aView.BaseReference, "BGType");
            aCtrl.Enabled = false;
            if (!String.IsNullOrWhiteSpace(itypeStr))
            {
                try
                {
                    type = (ITPlanSolution.BusinessChartReportType)Enum.Parse(typeof(ITPlanSolution.BusinessChartReportType), itypeStr, true);
                    aCtrl.Enabled = type == ITPlanSolution.BusinessChartReportType.BarChart;
                }
                catch
                {
                }
            }
            if (aCtrl.Enabled)
            {
                if (Cntx.GetBoolValue(aView.BaseReference, "VerticalValueTag"))
                    aCtrl.Data = "True";
                else
                    aCtrl.Data = "False";
            }
        }

        /// <summary>
        /// Rebuilds the placement list on every call for bar charts, with one row per
        /// BarSeriesPlacementType member in declaration order. A row is selected only when its name
        /// matches the stored text exactly, case included.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        private void OnGetBarSeriesPlacement(IAlfaView aView, IAlfaControl aCtrl)
        {
            ITPlanSolution.BusinessChartReportType type = ITPlanSolution.BusinessChartReportType.BarChart;
            string itypeStr = Cntx.GetStrValue(aView.BaseReference, "BGType");
            aCtrl.Enabled = false;
            if (!String.IsNullOrWhiteSpace(itypeStr))
            {
                try
                {
                    type = (ITPlanSolution.BusinessChartReportType)Enum.Parse(typeof(ITPlanSolution.BusinessChartReportType), itypeStr, true);
                    aCtrl.Enabled = type == ITPlanSolution.BusinessChartReportType.BarChart;
                }
                catch
                {
                }
            }
            if (!aCtrl.Enabled)
                return;

            string value = Cntx.GetStrValue(aView.BaseReference, "BarSeriesPlacement");

            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.Reference, true);
            foreach (var o in Enum.GetValues(typeof(AlfaBarchartGraphics.BarSeriesPlacementType)))
            {
                ds.AddEmptyRow();
                ds.PutValue(ds.Count - 1, "Name", new AlfaStrValue(o.ToString(), Tr.TranslateMM(o.ToString())));
                if (o.ToString() == value)
                    ds[ds.Count - 1].IsSelected = true;
            }
            aCtrl.DataSet = ds;
        }

        /// <summary>
        /// Runs after the base values are set. Colors are stored as HTML strings, placement as its
        /// member name, and flags through bool.ToString as "True" or "False", the exact text the
        /// flag callbacks and SaveEditorValues compare against.
        /// </summary>
        protected override void SetInstanceValues(AlfaView aView)
        {
            base.SetInstanceValues(aView);
            aView.BaseInstance.PutValue("CanvasBackgroundColor", AlfaColorTranslator.ToHtml(report.CanvasBackgroundColor));
            aView.BaseInstance.PutValue("XAxisColor", AlfaColorTranslator.ToHtml(report.XAxisColor));
            aView.BaseInstance.PutValue("YAxisColor", AlfaColorTranslator.ToHtml(report.Y1AxisColor));
            aView.BaseInstance.PutValue("ValueTagColor", AlfaColorTranslator.ToHtml(report.ValueTagColor));
            aView.BaseInstance.PutValue("PlotBorderColor", AlfaColorTranslator.ToHtml(report.PlotBorderColor));
            aView.BaseInstance.PutValue("BarSeriesPlacement", report.BarSeriesPlacement.ToString());
            aView.BaseInstance.PutValue("Stacked", report.Stacked.ToString());
            aView.BaseInstance.PutValue("BarsOrientation", report.Vertical.ToString());
            aView.BaseInstance.PutValue("VerticalValueTag", report.ValueTagVertical.ToString());
        }
    }
}
