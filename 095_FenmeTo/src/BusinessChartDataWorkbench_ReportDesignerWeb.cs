/*
 * Drives the business-chart settings view that a data workbench opens for its current perspective.
 * OnEnterView builds the chart definition in InitForDataWorbench. The definition comes from the
 * perspective's stored chart XML, or from defaults when none is stored. OnEnterView then copies
 * the definition into the view instance and editor controls. The OnGetControlData handlers fill
 * the column lists and bar-placement list, and switch chart-specific options on or off according
 * to the chosen chart type. When the view is confirmed, OnExitView gathers instance and control
 * values back into the definition, checks it, and serializes it onto the perspective. Every
 * handler depends on the workbench and report that OnEnterView sets, so it must run first.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen;
using PrideRen.DataWorkbench;
using System;
using System.Collections.Generic;
using System.Globalization;
using ITPlanSolution;

namespace FenmeTo
{
    /// <summary>
    /// Editor handler for the chart settings view. It works on the report, alfaReport, ms and
    /// _eligibleColumnsCollections members of its base class, adding the workbench and perspective
    /// it edits.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class BusinessChartDataWorkbench_ReportDesignerWeb : BusinessChart_ReportDesignerWeb
    {
        /// <summary>
        /// Taken from the view's globals when the view is entered. Column handlers use it to look
        /// up display names, and OnExitView uses it to record usage. Null until OnEnterView has
        /// run.
        /// </summary>
        AlfaDataWorkbench workbench = null;
        /// <summary>
        /// The perspective whose BusinessChartXmlDef is both the source of the editor's starting
        /// state and the place the saved definition is written back to. The "as" cast yields null
        /// when the current perspective is of another type.
        /// </summary>
        DataWorkbenchBusinessChartDef currentPerspective = null;

        /// <summary>
        /// No setup of its own; all state is assigned when the view is entered.
        /// </summary>
        public BusinessChartDataWorkbench_ReportDesignerWeb() : base()
        {

        }

        /// <summary>
        /// Builds the report definition for the current perspective and prepares the page's
        /// controls. It must run before SetInstanceValues and ReadEditorValues, which copy values
        /// out of report.
        /// </summary>
        void InitForDataWorbench(IAlfaView aView)
        {
            aView.Caption = SolTr.Translate("Business Chart Settings");
            // Direct cast: an entry of another type under this key throws InvalidCastException,
            // which OnEnterView records in the view's error state.
            workbench = (AlfaDataWorkbench)aView.Globals["DataWorkbenchObject"];
            currentPerspective = workbench.CurrentPerspective as DataWorkbenchBusinessChartDef;

            // A fresh custom report and definition are built on every entry, so nothing from an
            // earlier visit to the view carries over except what the perspective's XML holds.
            alfaReport = new AlfaReport();
            alfaReport.Type = AlfaReport.Types.Custom;
            alfaReport.Template = "BusinessChartReport";
            report = new BusinessChartDataWorkbenchReportDef(workbench);

            // With stored XML, the saved settings are restored, but the query is regenerated from
            // the workbench afterwards. The chart therefore always runs against the workbench's
            // current query, not any query held in the XML.
            if (!String.IsNullOrEmpty(currentPerspective.BusinessChartXmlDef))
            {
                report.ReadXml(currentPerspective.BusinessChartXmlDef);
                // The call returns a pair: Item1 is the query text and Item2 the instructions that
                // go with it.
                var chartQuery = workbench.GetQueryForChart(true, "");
                report.Query = chartQuery.Item1;
                report.QueryInstructions = chartQuery.Item2;
            }
            else
            {
                BusinessChartReportType businessChartReportType;
                // Any ChartType that does not parse, including null or empty, falls back to
                // BarChart. Enum.TryParse here is case-sensitive, so "barchart" also falls back; a
                // numeric string parses to that number even if no member has it.
                if (!Enum.TryParse(currentPerspective.ChartType, out businessChartReportType))
                {
                    businessChartReportType = BusinessChartReportType.BarChart;
                }

                // Initialize property defaults for this report type.
                report.RefColumn = "Row Reference";
                report.BusinessGraphicType = businessChartReportType;
                var chartQuery = workbench.GetQueryForChart(true, "");
                report.Query = chartQuery.Item1;
                report.QueryInstructions = chartQuery.Item2;
                // The defaults are serialized onto the perspective straight away. The perspective
                // thus holds a definition even if the user cancels, since OnExitView returns early
                // on cancel.
                currentPerspective.BusinessChartXmlDef = report.GetDefAsString();
            }
            // Applied after both branches, so a definition read from XML also ends up with this
            // reference column.
            report.RefColumn = "Row Reference";

            // Default diagram size.
            report.Height = 500;
            report.Width = 800;
            report.DefaultSorting = true;
            report.LabelOrientation = LabelOrientation.Vertical;

            AlfaControl aControl = aView.FindControl("pgBGDef") as AlfaControl;
            if (aControl != null)
            {
                aControl.Caption = SolTr.Translate("Data Visualization");
            }
            IAlfaControl aCtrl = aView.FindControl("cmbChartType");
            IAlfaControl aCtrlLbx = aView.FindControl("lbxSeriesColumns");

            // Both branches disable the chart type combo. They differ only in the series list:
            // matrix perspectives keep it enabled, while other perspectives disable it for pie
            // charts.
            if (currentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Matrix)
            {
                aCtrl.Enabled = false;
                if (aCtrlLbx != null)
                {
                    aCtrlLbx.Enabled = true;
                }
            }
            else
            {
                if (aCtrl != null)
                    aCtrl.Enabled = false;

                if (aCtrlLbx != null)
                    aCtrlLbx.Enabled = true;

                if (report.BusinessGraphicType == BusinessChartReportType.PieChart && aCtrlLbx != null)
                    aCtrlLbx.Enabled = false;
            }


            try
            {
                // Runs the chart query and fills the column definitions from the resulting data
                // set and the workbench's chart-visible properties. OnEnterView later uses
                // ColumnsDef.IsEmpty to decide whether the definition part of the view is enabled.
                AlfaDataSet ds = ExecuteQuery(report.Query, report.QueryInstructions);
                AlfaQueryPropArray allColumns = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(Cntx.ModelSource, workbench);

                report.ColumnsDef.Initialize(ds, allColumns);
            }
            catch (Exception ex)
            {
                // A failing query is only logged at debug level and does not stop the view from
                // opening. ColumnsDef is then left as the definition's constructor set it.
                LogHelper.WriteDebug(LogSubjects.General, ex.Message);
            }
        }
        /// <summary>
        /// Returns false for the four listed chart types and true for every other value, including
        /// values not named in the enum.
        /// </summary>
        protected override bool IsReportTypeValid(BusinessChartReportType aType)
        {
            bool isValid = true;
            switch (aType)
            {
                case BusinessChartReportType.BubbleScatterplot:
                case BusinessChartReportType.Bullet:
                case BusinessChartReportType.Candlesticks:
                case BusinessChartReportType.DualAxisCombination:
                    isValid = false;
                    break;
                default:
                    break;
            }
            return isValid;
        }

        /// <summary>
        /// Runs the base collection first, then reads the settings this editor adds from the view
        /// instance. It works on the string and boolean values that SetInstanceValues and the OnGet
        /// handlers store under the same names.
        /// </summary>
        public override void CollectChartDefinitionData(IAlfaView aView)
        {
            base.CollectChartDefinitionData(aView);
            string _aValue = Cntx.GetStrValue(aView.BaseReference, "YCol");
            report.YColumn = _aValue;

            _aValue = Cntx.GetStrValue(aView.BaseReference, "BarSeriesPlacement");
            PrideRen.AlfaBarchartGraphics.BarSeriesPlacementType aType;
            // The placement is changed only when the stored text names a member of the enum. An
            // empty or unknown value keeps the placement the definition already had.
            if (Enum.TryParse(_aValue, out aType))
            {
                report.BarSeriesPlacement = aType;
            }

            bool chartEntry = Cntx.GetBoolValue(aView.BaseReference, "Stacked");
            report.Stacked = chartEntry;

            chartEntry = Cntx.GetBoolValue(aView.BaseReference, "Stacked");
            report.Stacked = chartEntry;

            chartEntry = Cntx.GetBoolValue(aView.BaseReference, "VerticalValueTag");
            report.ValueTagVertical = chartEntry;

            // The instance value named BarsOrientation drives the definition's Vertical flag;
            // OnGetBarsOrientation and SetInstanceValues use the same pairing.
            chartEntry = Cntx.GetBoolValue(aView.BaseReference, "BarsOrientation");
            report.Vertical = chartEntry;
        }

        /// <summary>
        /// Sets up the whole editor in a fixed order. The model source is cached for later use by
        /// OnExitView's check. The definition is built next, then copied into the instance values,
        /// then the column data is prepared. The definition area is enabled only when columns were
        /// found, and finally the control values are loaded. Any exception is put into the view's
        /// error state instead of being thrown to the caller.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                ms = this.Cntx.ModelSource;
                InitForDataWorbench(aView);
                SetInstanceValues((AlfaView)aView);
                InitializeColumnData();
                EnableBusinessGraphicsDefinition((AlfaView)aView, (!report.ColumnsDef.IsEmpty));
                ReadEditorValues(aView);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Fills the series list from the eligible series columns. Captions are the translated
        /// display name of the first visible workbench property with that name, or the raw column
        /// name when there is none.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public override void OnGetSerieColumns(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                List<string> eligibleSerieColumns = _eligibleColumnsCollections.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.Series);
                AlfaStrArray values = new AlfaStrArray();
                AlfaStrArray captions = new AlfaStrArray();
                for (int i = 0; i < eligibleSerieColumns.Count; i++)
                {
                    values.Add(eligibleSerieColumns[i]);
                    AlfaQueryProperty prop = workbench.GetFirstVisibleProperty(eligibleSerieColumns[i]);
                    if (prop != null && !string.IsNullOrEmpty(prop.ShowName))
                    {
                        captions.Add(Tr.Translate(prop.ShowName));
                    }
                    else
                    {
                        captions.Add(eligibleSerieColumns[i]);
                    }
                }
                aCtrl.DataSet = Cntx.CreateStringDataSet(values, captions, false, false);
                AlfaStrArray selectedSerie = Cntx.GetStrArrayValue(aView.BaseReference, "SerieCols");
                AlfaStrArray selectedSeriesNow = new AlfaStrArray();
                // Keeps only stored selections that are still eligible and writes the pruned list
                // back. For example, stored SerieCols [A, B] with eligible columns [B, C] selects
                // B, and SerieCols becomes [B].
                for (int i = 0; i < selectedSerie.Count; i++)
                {
                    if (eligibleSerieColumns.Contains(selectedSerie[i]))
                    {
                        aCtrl.DataSet.Select(selectedSerie[i], true);
                        selectedSeriesNow.Add(selectedSerie[i]);
                    }
                }
                Cntx.PutValue(aView.BaseReference, "SerieCols", selectedSeriesNow);

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
        /// <summary>
        /// Builds the X column list from the collection of type Y, the same collection OnGetYColumn
        /// uses. Unlike the series list, the fallback caption for a column without a display name
        /// is passed through Tr.Translate.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public override void OnGetXColumns(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                List<string> eligibleValueColumns = _eligibleColumnsCollections.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.Y);
                AlfaStrArray values = new AlfaStrArray();
                AlfaStrArray captions = new AlfaStrArray();
                for (int i = 0; i < eligibleValueColumns.Count; i++)
                {
                    values.Add(eligibleValueColumns[i]);
                    AlfaQueryProperty prop = workbench.GetFirstVisibleProperty(eligibleValueColumns[i]);
                    if (prop != null && !string.IsNullOrEmpty(prop.ShowName))
                    {
                        captions.Add(Tr.Translate(prop.ShowName));
                    }
                    else
                    {
                        captions.Add(Tr.Translate(eligibleValueColumns[i]));
                    }
                }
                aCtrl.DataSet = Cntx.CreateStringDataSet(values, captions, false, false);

                AlfaStrArray selectedX = Cntx.GetStrArrayValue(aView.BaseReference, "XCols");
                AlfaStrArray selectedXNow = new AlfaStrArray();
                // Prunes XCols to the columns still eligible, as for series. A stored column that
                // has dropped out of the collection is silently deselected and removed.
                for (int i = 0; i < selectedX.Count; i++)
                {
                    if (eligibleValueColumns.Contains(selectedX[i]))
                    {
                        aCtrl.DataSet.Select(selectedX[i], true);
                        selectedXNow.Add(selectedX[i]);
                    }
                }
                Cntx.PutValue(aView.BaseReference, "XCols", selectedXNow);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Single-choice variant of the column handlers. A column without a display name gets its
        /// caption from Tr.TranslateMM.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetYColumn(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                List<string> eligibleYColumns = _eligibleColumnsCollections.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.Y);
                AlfaStrArray values = new AlfaStrArray();
                AlfaStrArray captions = new AlfaStrArray();
                for (int i = 0; i < eligibleYColumns.Count; i++)
                {
                    values.Add(eligibleYColumns[i]);
                    AlfaQueryProperty prop = workbench.GetFirstVisibleProperty(eligibleYColumns[i]);
                    if (prop != null && !string.IsNullOrEmpty(prop.ShowName))
                    {
                        string ct = Tr.Translate(prop.ShowName);
                        captions.Add(ct);
                    }
                    else
                    {
                        string ct = Tr.TranslateMM(eligibleYColumns[i]);
                        captions.Add(ct);
                    }
                }
                aCtrl.DataSet = Cntx.CreateStringDataSet(values, captions, false, false);

                string selectedY = Cntx.GetStrValue(aView.BaseReference, "YCol");
                string selectedYNow = "";
                // A stored YCol that is empty or no longer eligible is cleared from the instance
                // rather than left in place. For example, YCol "Amount" with eligible columns
                // ["Qty"] selects nothing and removes YCol.
                if (eligibleYColumns.Contains(selectedY))
                {
                    aCtrl.DataSet.Select(selectedY, true);
                    selectedYNow = selectedY;
                }
                if (!string.IsNullOrEmpty(selectedYNow))
                {
                    Cntx.PutValue(aView.BaseReference, "YCol", selectedYNow);
                }
                else
                {
                    Cntx.ClearValue(aView.BaseReference, "YCol");
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Saves only when the view is confirmed. On cancel, the perspective keeps whatever XML it
        /// had, which may be the defaults written when the view was entered.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            try
            {
                // Instance values are gathered before control values. The report is checked before
                // it is serialized, so a check that throws leaves the perspective's XML unchanged
                // and reports the error on the view.
                CollectChartDefinitionData(aView);
                SaveEditorValues(aView);
                report.Check(ms.Context);
                currentPerspective.BusinessChartXmlDef = report.GetDefAsString();
                // Records the workbench's use for the current user. The null-conditional passes
                // null as the user reference when the model source has no user.
                Cntx.ModelSource.RuntimeDataWorkbenchManager.UpdateUsage(workbench.Def.Reference, workbench.Def.Name, Cntx.ModelSource.User?.Reference, workbench.Cnfg, false);

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
        /// <summary>
        /// Copies control values into the report. Each control is read only if it exists and is
        /// enabled; a missing or disabled control leaves its report property unchanged. Booleans
        /// count as true only for the exact text "True", so any other text, including "true", sets
        /// false.
        /// </summary>
        void SaveEditorValues(IAlfaView aView)
        {
            IAlfaControl aCtrl = aView.FindControl("GraphicTitle");
            if (aCtrl != null && aCtrl.Enabled)
            {
                report.Title = aCtrl.Data;
            }

            aCtrl = aView.FindControl("HideValueLabels");
            if (aCtrl != null && aCtrl.Enabled)
            {
                if (aCtrl.Data == "True")
                {
                    report.HideValueLabels = true;
                }
                else
                {
                    report.HideValueLabels = false;
                }
            }

            aCtrl = aView.FindControl("PlotBorderColor");
            if (aCtrl != null && aCtrl.Enabled)
            {
                if (!string.IsNullOrEmpty(aCtrl.Data))
                {
                    // An empty border color falls back to the fixed gray; the canvas falls back to
                    // white, and the other colors below fall back to Color.Empty.
                    report.PlotBorderColor = AlfaColorTranslator.FromHtml(aCtrl.Data);
                }
                else
                {
                    report.PlotBorderColor = AlfaColorTranslator.FromHtml("#797979");
                }
            }

            aCtrl = aView.FindControl("CanvasBackgroundColor");
            if (aCtrl != null && aCtrl.Enabled)
            {
                if (!string.IsNullOrEmpty(aCtrl.Data))
                {
                    report.CanvasBackgroundColor = AlfaColorTranslator.FromHtml(aCtrl.Data);
                }
                else
                {
                    report.CanvasBackgroundColor = System.Drawing.Color.White;
                }
            }

            aCtrl = aView.FindControl("ValueTagColor");
            if (aCtrl != null && aCtrl.Enabled)
            {
                if (!string.IsNullOrEmpty(aCtrl.Data))
                {
                    report.ValueTagColor = AlfaColorTranslator.FromHtml(aCtrl.Data);
                }
                else
                {
                    report.ValueTagColor = System.Drawing.Color.Empty;
                }
            }

            aCtrl = aView.FindControl("XAxisColor");
            if (aCtrl != null && aCtrl.Enabled)
            {
                if (!string.IsNullOrEmpty(aCtrl.Data))
                {
                    report.XAxisColor = AlfaColorTranslator.FromHtml(aCtrl.Data);
                }
                else
                {
                    report.XAxisColor = System.Drawing.Color.Empty;
                }
            }

            aCtrl = aView.FindControl("YAxisColor");
            if (aCtrl != null && aCtrl.Enabled)
            {
                if (!string.IsNullOrEmpty(aCtrl.Data))
                {
                    report.Y1AxisColor = AlfaColorTranslator.FromHtml(aCtrl.Data);
                }
                else
                {
                    report.Y1AxisColor = System.Drawing.Color.Empty;
                }
            }

            aCtrl = aView.FindControl("ShowLegend");
            if (aCtrl != null && aCtrl.Enabled)
            {
                if (aCtrl.Data == "True")
                {
                    report.ShowLegend = true;
                }
                else
                {
                    report.ShowLegend = false;
                }
            }

            aCtrl = aView.FindControl("ShowTooltip");
            if (aCtrl != null && aCtrl.Enabled)
            {
                if (aCtrl.Data == "True")
                {
                    report.ShowTooltip = true;
                }
                else
                {
                    report.ShowTooltip = false;
                }
            }

            aCtrl = aView.FindControl("CanvasBackgroundOpacity");
            if (aCtrl != null && aCtrl.Enabled)
            {
                // Empty text resets the value to 0, while text that is not an integer leaves the
                // previous value in place. For example, "12" gives 12, "" gives 0 and "abc"
                // changes nothing. The thickness and decimals fields below follow the same rule.
                if (String.IsNullOrEmpty(aCtrl.Data))
                {
                    report.CanvasBackgroundOpacity = 0;
                }
                else
                {
                    int aValue;
                    if (Int32.TryParse(aCtrl.Data, out aValue))
                    {
                        report.CanvasBackgroundOpacity = aValue;
                    }
                }
            }

            aCtrl = aView.FindControl("PlotBorderThickness");
            if (aCtrl != null && aCtrl.Enabled)
            {
                if (String.IsNullOrEmpty(aCtrl.Data))
                {
                    report.PlotBorderThickness = 0;
                }
                else
                {
                    int aValue;
                    if (Int32.TryParse(aCtrl.Data, out aValue))
                    {
                        report.PlotBorderThickness = aValue;
                    }
                }
            }

            aCtrl = aView.FindControl("XAxisThickness");
            if (aCtrl != null && aCtrl.Enabled)
            {
                if (String.IsNullOrEmpty(aCtrl.Data))
                {
                    report.XAxisThickness = 0;
                }
                else
                {
                    int aValue;
                    if (Int32.TryParse(aCtrl.Data, out aValue))
                    {
                        report.XAxisThickness = aValue;
                    }
                }
            }

            aCtrl = aView.FindControl("YAxisThickness");
            if (aCtrl != null && aCtrl.Enabled)
            {
                if (String.IsNullOrEmpty(aCtrl.Data))
                {
                    report.Y1AxisThickness = 0;
                }
                else
                {
                    int aValue;
                    if (Int32.TryParse(aCtrl.Data, out aValue))
                    {
                        report.Y1AxisThickness = aValue;
                    }
                }
            }

            aCtrl = aView.FindControl("YMinimumValue");
            if (aCtrl != null && aCtrl.Enabled)
            {
                if (String.IsNullOrEmpty(aCtrl.Data))
                {
                    // Empty text stores double.MinValue, which ReadEditorValues treats as unset
                    // and does not show. Non-numeric text leaves the previous bound unchanged.
                    report.YAxisMinValue = double.MinValue;
                }
                else
                {
                    double aValue;
                    if (double.TryParse(aCtrl.Data, out aValue))
                    {
                        report.YAxisMinValue = aValue;
                    }
                }
            }

            aCtrl = aView.FindControl("YMaximumValue");
            if (aCtrl != null && aCtrl.Enabled)
            {
                if (String.IsNullOrEmpty(aCtrl.Data))
                {
                    // An empty maximum also stores double.MinValue, the same unset marker
                    // ReadEditorValues checks for on this field.
                    report.YAxisMaxValue = double.MinValue;
                }
                else
                {
                    double aValue;
                    if (double.TryParse(aCtrl.Data, out aValue))
                    {
                        report.YAxisMaxValue = aValue;
                    }
                }
            }

            aCtrl = aView.FindControl("Decimals");
            if (aCtrl != null && aCtrl.Enabled)
            {
                if (String.IsNullOrEmpty(aCtrl.Data))
                {
                    report.Decimals = 0;
                }
                else
                {
                    int aValue;
                    if (Int32.TryParse(aCtrl.Data, out aValue))
                    {
                        report.Decimals = aValue;
                    }
                }
            }

            aCtrl = aView.FindControl("NumberPrefix");
            if (aCtrl != null && aCtrl.Enabled)
            {
                report.NumberPrefix = aCtrl.Data;
            }

            aCtrl = aView.FindControl("NumberSuffix");
            if (aCtrl != null && aCtrl.Enabled)
            {
                report.NumberSuffix = aCtrl.Data;
            }
        }
        /// <summary>
        /// Reverse of SaveEditorValues: loads report values into whichever controls exist. Colors
        /// are not set here because SetInstanceValues puts them on the view instance.
        /// </summary>
        void ReadEditorValues(IAlfaView aView)
        {
            IAlfaControl aCtrl = null;
            aCtrl = aView.FindControl("GraphicTitle");
            if (aCtrl != null)
            {
                aCtrl.Data = report.Title;
            }

            aCtrl = aView.FindControl("HideValueLabels");
            if (aCtrl != null)
            {
                // Booleans are written as the exact strings "True" and "False", the only forms
                // SaveEditorValues reads back as a matching value.
                if (report.HideValueLabels == true)
                {
                    aCtrl.Data = "True";
                }
                else
                {
                    aCtrl.Data = "False";
                }
            }

            aCtrl = aView.FindControl("ShowLegend");
            if (aCtrl != null)
            {
                if (report.ShowLegend == true)
                {
                    aCtrl.Data = "True";
                }
                else
                {
                    aCtrl.Data = "False";
                }
            }

            aCtrl = aView.FindControl("ShowTooltip");
            if (aCtrl != null)
            {
                if (report.ShowTooltip == true)
                {
                    aCtrl.Data = "True";
                }
                else
                {
                    aCtrl.Data = "False";
                }
            }

            aCtrl = aView.FindControl("CanvasBackgroundOpacity");
            // Values equal to Int32.MinValue, or double.MinValue for the Y bounds, count as unset
            // and leave the control as it was. Others are formatted with the invariant culture, so
            // 2.5 shows as "2.5" whatever the user's locale.
            if (aCtrl != null && report.CanvasBackgroundOpacity != Int32.MinValue)
            {
                aCtrl.Data = report.CanvasBackgroundOpacity.ToString(CultureInfo.InvariantCulture);
            }

            aCtrl = aView.FindControl("PlotBorderThickness");
            if (aCtrl != null && report.PlotBorderThickness != Int32.MinValue)
            {
                aCtrl.Data = report.PlotBorderThickness.ToString(CultureInfo.InvariantCulture);
            }

            aCtrl = aView.FindControl("XAxisThickness");
            if (aCtrl != null && report.XAxisThickness != Int32.MinValue)
            {
                aCtrl.Data = report.XAxisThickness.ToString(CultureInfo.InvariantCulture);
            }

            aCtrl = aView.FindControl("YAxisThickness");
            if (aCtrl != null && report.Y1AxisThickness != Int32.MinValue)
            {
                aCtrl.Data = report.Y1AxisThickness.ToString(CultureInfo.InvariantCulture);
            }

            aCtrl = aView.FindControl("YMinimumValue");
            if (aCtrl != null && report.YAxisMinValue != double.MinValue)
            {
                aCtrl.Data = report.YAxisMinValue.ToString(CultureInfo.InvariantCulture);
            }

            aCtrl = aView.FindControl("YMaximumValue");
            if (aCtrl != null && report.YAxisMaxValue != double.MinValue)
            {
                aCtrl.Data = report.YAxisMaxValue.ToString(CultureInfo.InvariantCulture);
            }

            aCtrl = aView.FindControl("Decimals");
            if (aCtrl != null && report.Decimals != Int32.MinValue)
            {
                aCtrl.Data = report.Decimals.ToString(CultureInfo.InvariantCulture);
            }

            aCtrl = aView.FindControl("NumberPrefix");
            if (aCtrl != null)
            {
                aCtrl.Data = report.NumberPrefix;
            }

            aCtrl = aView.FindControl("NumberSuffix");
            if (aCtrl != null)
            {
                aCtrl.Data = report.NumberSuffix;
            }
        }

        /// <summary>
        /// The Stacked option is enabled only when the instance's BGType parses case-insensitively
        /// to AreaChart. Empty, whitespace or unknown text leaves it disabled, because Enum.Parse
        /// throws on unknown names and the empty catch keeps the earlier false.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        void OnGetStacked(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.Enabled = false;
            BusinessChartReportType businessChartReportType = BusinessChartReportType.AreaChart;
            string aValue = Cntx.GetStrValue(aView.BaseReference, "BGType");
            if (!String.IsNullOrWhiteSpace(aValue))
            {
                try
                {
                    businessChartReportType = (BusinessChartReportType)Enum.Parse(typeof(BusinessChartReportType), aValue, true);
                    aCtrl.Enabled = (businessChartReportType == BusinessChartReportType.AreaChart);
                }
                catch { }
            }

            // The checkbox value is refreshed from the instance only while enabled; a disabled
            // control keeps its current Data.
            if (aCtrl.Enabled)
            {
                if (Cntx.GetBoolValue(aView.BaseReference, "Stacked"))
                {
                    aCtrl.Data = "True";
                }
                else
                {
                    aCtrl.Data = "False";
                }
            }
        }

        /// <summary>
        /// Same enabling pattern as OnGetStacked, but for BarChart, mirroring the instance's
        /// BarsOrientation flag.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        void OnGetBarsOrientation(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.Enabled = false;

            BusinessChartReportType businessChartReportType = BusinessChartReportType.BarChart;
            string aValue = Cntx.GetStrValue(aView.BaseReference, "BGType");
            if (!String.IsNullOrWhiteSpace(aValue))
            {
                try
                {
                    businessChartReportType = (BusinessChartReportType)Enum.Parse(typeof(BusinessChartReportType), aValue, true);
                    aCtrl.Enabled = (businessChartReportType == BusinessChartReportType.BarChart);
                }
                catch { }
            }

            if (aCtrl.Enabled)
            {
                if (Cntx.GetBoolValue(aView.BaseReference, "BarsOrientation"))
                {
                    aCtrl.Data = "True";
                }
                else
                {
                    aCtrl.Data = "False";
                }
            }
        }

        /// <summary>
        /// Enabled only for BarChart, mirroring the instance's VerticalValueTag flag in the same
        /// way.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        void OnGetValueTagVertical(IAlfaView aView, IAlfaControl aCtrl)
        {
            BusinessChartReportType businessChartReportType = BusinessChartReportType.BarChart;
            string aValue = Cntx.GetStrValue(aView.BaseReference, "BGType");
            aCtrl.Enabled = false;
            if (!String.IsNullOrWhiteSpace(aValue))
            {
                try
                {
                    businessChartReportType = (BusinessChartReportType)Enum.Parse(typeof(BusinessChartReportType), aValue, true);
                    aCtrl.Enabled = (businessChartReportType == BusinessChartReportType.BarChart);
                }
                catch { }
            }

            if (aCtrl.Enabled)
            {
                if (Cntx.GetBoolValue(aView.BaseReference, "VerticalValueTag"))
                {
                    aCtrl.Data = "True";
                }
                else
                {
                    aCtrl.Data = "False";
                }
            }
        }

        /// <summary>
        /// For bar charts only, fills a single-column list with one row per placement member. Each
        /// row's value is the member name and its caption is translated. Other chart types return
        /// early, leaving the control's data set untouched.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        void OnGetBarSeriesPlacement(IAlfaView aView, IAlfaControl aCtrl)
        {
            BusinessChartReportType businessChartReportType = BusinessChartReportType.BarChart;
            string aValue = Cntx.GetStrValue(aView.BaseReference, "BGType");
            aCtrl.Enabled = false;
            if (!String.IsNullOrWhiteSpace(aValue))
            {
                try
                {
                    businessChartReportType = (BusinessChartReportType)Enum.Parse(typeof(BusinessChartReportType), aValue, true);
                    aCtrl.Enabled = (businessChartReportType == BusinessChartReportType.BarChart);
                }
                catch { }
            }

            if (!aCtrl.Enabled)
            {
                return;
            }

            string aBarSeriesPlacement = Cntx.GetStrValue(aView.BaseReference, "BarSeriesPlacement");

            AlfaDataSet aDS = new AlfaDataSet();
            aDS.AddColumn("Name", AlfaValueType.String);
            foreach (Object aTypeValue in Enum.GetValues(typeof(PrideRen.AlfaBarchartGraphics.BarSeriesPlacementType)))
            {
                aDS.AddEmptyRow();
                aDS.PutValue(aDS.Count - 1, "Name", new AlfaStrValue(aTypeValue.ToString(), Tr.TranslateMM(aTypeValue.ToString())));
                // The exact, case-sensitive name match works because SetInstanceValues stores the
                // placement with ToString, which yields the member name.
                if (aTypeValue.ToString() == aBarSeriesPlacement)
                {
                    aDS[aDS.Count - 1].IsSelected = true;
                }
            }

            aCtrl.DataSet = aDS;
        }
        /// <summary>
        /// Runs the base copy, then stores this editor's extra settings on the view instance as
        /// strings. Colors go in as HTML color text, and the enum and booleans go in through
        /// ToString, so booleans become "True" or "False". The OnGet handlers and
        /// CollectChartDefinitionData read these same names back.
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
