/*
 * Lets a designer edit the business-chart definition stored as XML inside a report view's
 * BusinessGraphics presentation control. OnEnterView locates that control, reads its XML into a
 * BusinessChartReportDef and copies the values into view variables (Query, Instructions, BGType,
 * SerieCols, XCols, MaxSeriesCount, YCol). While the view is open, running the query fills the
 * result data set and the eligible-column lists that the series, X-column and property-grid
 * handlers read. OnExitView writes the variables back into the definition, serializes it into the
 * control's XmlDef and records the change with the designer. The handlers share the report,
 * controlDef, dsResult and eligible-column fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ZendeLin.Expand;
using ITPlanSolution;


namespace FenmeTo
{
    [AlfaClass("EditorHandler")]
    public class BusinessChart_ReportDesignerWeb : AlfaExecutable
    {
        /// <summary>
        /// Designer owning the selected tree node; OnExitView reports the change to it through
        /// SetChanges.
        /// </summary>
        private ReportDesigner reportDesigner;
        protected AlfaModelSource ms;
        protected AlfaReport alfaReport;
        /// <summary>
        /// First control in the view whose Type is Presentation and SubType is BusinessGraphics;
        /// stays null when there is none, and then the definition is neither loaded nor saved.
        /// </summary>
        private AlfaControlDef controlDef;
        protected BusinessChartReportDef report;
        /// <summary>
        /// Result of the last data-source check; reset to null at the start of every check and
        /// handed to the result-data-set presentation.
        /// </summary>
        private AlfaDataSet dsResult;
        /// <summary>
        /// Column names sorted into Series, X and Y lists, rebuilt from report.ColumnsDef by
        /// InitializeColumnData after loading and after each query run.
        /// </summary>
        protected BusinessChartReportDef.EligibleColumnsCollections _eligibleColumnsCollections;
        const string QueryTextVariableName = "Query";


        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                if (aView is AlfaView)
                    (aView as AlfaView).HelpFile = "http://google.com";

                reportDesigner = (aView.Activator as AlfaPresentationDesignTree)?.Designer as ReportDesigner;
                alfaReport = reportDesigner.SelectedNode.Tag as AlfaReport;
                ms = Cntx.ModelSource;
                AlfaViewDef viewDef = alfaReport.ViewDef;
                // A report without a view gets a custom report view created here, so the control
                // search below always has a view to scan.
                viewDef ??= alfaReport.CreateCustomReportView(ms);
                AlfaControlDefArray adcs = viewDef.GetAllControls();
                // Scanning stops at the first matching control; any further BusinessGraphics
                // controls in the view are ignored.
                for (int i = 0; i < adcs.Count; ++i)
                {
                    AlfaControlDef cd = adcs[i];
                    if (cd.Type.Equals("Presentation") && cd.SubType.Equals("BusinessGraphics"))
                    {
                        controlDef = cd as AlfaControlDef;
                        break;
                    }
                }
                if (controlDef != null)
                {
                    report = new BusinessChartReportDef();
                    report.ReadXml(controlDef.XmlDef);
                    SetInstanceValues(aView as AlfaView);
                    InitializeColumnData();
                    // The definition page is shown only when the stored definition already has
                    // columns, so a fresh chart must run its query first.
                    EnableBusinessGraphicsDefinition(aView as AlfaView, !report.ColumnsDef.IsEmpty);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        protected virtual void SetInstanceValues(AlfaView aView)
        {
            aView.BaseInstance.PutValue(QueryTextVariableName, report.Query);
            aView.BaseInstance.PutValue("Instructions", report.QueryInstructions);
            aView.BaseInstance.PutValue("BGType", report.BusinessGraphicType.ToString());
            // The stored column lists are pipe-separated strings; for example "Region|Year"
            // becomes a two-item array here and is joined back with "|" in
            // CollectChartDefinitionData.
            aView.BaseInstance.PutValue("SerieCols", new AlfaStrArray(report.SerieColumns, '|'));
            aView.BaseInstance.PutValue("XCols", new AlfaStrArray(report.XColumns, '|'));
            aView.BaseInstance.PutValue("MaxSeriesCount", report.MaxSeriesCount);
            aView.BaseInstance.PutValue("YCol", report.YColumn);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetBusinessGraphicsTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                IEnumerable<BusinessChartReportType> reports = BusinessChartReportDef.EnabledBusinessChartTypesEnum;
                AlfaDataSet dataSet = new AlfaDataSet();
                dataSet.AddColumn("Name", AlfaValueType.String, false);

                // Lists every enabled chart type that IsReportTypeValid accepts; the row value is
                // the enum name and the shown text is its description.
                foreach (BusinessChartReportType type in reports)
                {
                    if (IsReportTypeValid(type))
                    {
                    	AlfaDataSetRow arr = dataSet.AddEmptyRow();
                    	AlfaValue value = arr[0];
                        value.Set(type.ToString());
                        value.TranslatedDatum = type.GetDescription();
                        // Only this subclass passes the description through translation; all other
                        // handlers show it as returned.
                        if (this is BusinessChartDataWorkbench_ReportDesignerWeb_SubViewHandler)
                        {
                            value.TranslatedDatum = Tr.Translate(type.GetDescription());
                        }
                    }
                }

                aCtrl.DataSet = dataSet;

                string sReportType = Cntx.GetStrValue(aView.BaseReference, "BGType");
                // A stored BGType that is no longer enabled is cleared rather than selected, so
                // the view never holds a type missing from the list.
                if (!sReportType.IsEmptyOrNull())
                {
                    if (BusinessChartReportDef.EnabledBusinessChartTypes.Contains(sReportType))
                    {
                        aCtrl.DataSet.Select(sReportType, true);
                    }
                    else
                    {
                        Cntx.ClearValue(aView.BaseReference, "BGType");
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Accepts every type here; subclasses can override it to narrow the chart-type list.
        /// </summary>
        protected virtual bool IsReportTypeValid(BusinessChartReportType aType)
        {
            return true;
        }

        [AlfaMethod("EditorHandler", "OnPutControlData")]
        public void OnPutQueryDefinition(AlfaView aView, IAlfaControl aCtrl)
        {
            string definition = aCtrl.Data;
            // Compares after trimming both sides, so changes in leading or trailing whitespace
            // alone keep the column definition; any other edit clears ColumnsDef and hides the
            // definition page until the query is checked again.
            if (!(aView.BaseInstance.GetValue(QueryTextVariableName).ToString().Trim()).Equals(definition.Trim()))
            {
                aView.BaseInstance.PutValue(QueryTextVariableName, definition);
                report.ColumnsDef.Clear();
                EnableBusinessGraphicsDefinition(aView, false);
            }
        }

        protected static void EnableBusinessGraphicsDefinition(AlfaView aView, bool bEnable)
        {
            // Looks only at the first Tab control of the view and then for its page named pgBGDef;
            // when either is absent the call does nothing.
            AlfaControl tab = aView.Controls.OfType<AlfaControl>().FirstOrDefault(c => c.Type == "Tab");
            AlfaControl pgBGDef = tab?.Controls.OfType<AlfaControl>().FirstOrDefault(c => c.Type == "Page" && c.Name == "pgBGDef");
            if (pgBGDef == null)
                return;
            pgBGDef.Visible = bEnable;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetSerieColumns(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Selects stored series columns that are still eligible and writes back only
                // those, pruning stale names; for example stored [Amount, OldCol] with eligible
                // [Amount, Qty] selects Amount and stores [Amount].
                List<string> eligibleColumns = _eligibleColumnsCollections.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.Series);
                aCtrl.DataSet = Cntx.CreateStringDataSet(eligibleColumns, false, false);
                AlfaStrArray setColumns = Cntx.GetStrArrayValue(aView.BaseReference, "SerieCols");
                AlfaStrArray checkedColumns = new AlfaStrArray();

                for (int i = 0; i < setColumns.Count; i++)
                {
                    if (eligibleColumns.Contains(setColumns[i]))
                    {
                        aCtrl.DataSet.Select(setColumns[i], true);

                        checkedColumns.Add(setColumns[i]);
                    }
                }
                
                Cntx.PutValue(aView.BaseReference, "SerieCols", checkedColumns);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetXColumns(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Same pruning as the series handler, applied to the X-column list and the XCols
                // variable.
                List<string> xEligibleColumns = _eligibleColumnsCollections.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.X);
                aCtrl.DataSet = Cntx.CreateStringDataSet(xEligibleColumns, false, false);
                AlfaStrArray setColumns = Cntx.GetStrArrayValue(aView.BaseReference, "XCols");
                AlfaStrArray checkedColumns = new AlfaStrArray();

                for (int i = 0; i < setColumns.Count; i++)
                {
                    if (xEligibleColumns.Contains(setColumns[i]))
                    {
                        aCtrl.DataSet.Select(setColumns[i], true);

                        checkedColumns.Add(setColumns[i]);
                    }
                }
                
                Cntx.PutValue(aView.BaseReference, "XCols", checkedColumns);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            // A false result means the view was cancelled, so the stored XML is left untouched.
            if (!bRes)
                return;

            try
            {
                if (controlDef != null && report != null)
                {
                    report.Query = Cntx.GetStrValue(aView.BaseReference, QueryTextVariableName);
                    report.QueryInstructions = Cntx.GetStrValue(aView.BaseReference, "Instructions");
                    // Saving is refused with an error when no data-set columns are known, which
                    // happens until the query has been checked successfully.
                    if (report.ColumnsDef.IsEmpty)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("Data Set is not defined or not checked."));
                    }
                    CollectChartDefinitionData(aView);
                    // Serializes only after CollectChartDefinitionData has copied the remaining
                    // view values; Check runs after the change is already recorded, so its
                    // exceptions reach the error state without undoing the save.
                    controlDef.XmlDef = report.GetDefAsString();
                    reportDesigner.SetChanges(alfaReport);
                    report.Check(ms.Context);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        public virtual void CollectChartDefinitionData(IAlfaView aView)
        {
            string sReportType = Cntx.GetStrValue(aView.BaseReference, "BGType");
            // An empty or whitespace BGType keeps the previously stored chart type; the name is
            // parsed ignoring case.
            if (!string.IsNullOrWhiteSpace(sReportType))
            {
                report.BusinessGraphicType = (BusinessChartReportType)Enum.Parse(typeof(BusinessChartReportType), sReportType, true);
            }

            AlfaStrArray serieCols = Cntx.GetStrArrayValue(aView.BaseReference, "SerieCols");
            // An empty selection is stored as an empty string rather than left at its old value.
            if (serieCols.Count > 0)
            {
                report.SerieColumns = serieCols.ToString("|");
            }
            else
            {
                report.SerieColumns = "";
            }

            serieCols = Cntx.GetStrArrayValue(aView.BaseReference, "XCols");
            if (serieCols.Count > 0)
            {
                report.XColumns = serieCols.ToString("|");
            }
            else
            {
                report.XColumns = "";
            }

            int nMaxSerieCount = Cntx.GetIntValue(aView.BaseReference, "MaxSeriesCount");
            // Accepts -1 and every non-negative count; int.MinValue and any value below -1 leave
            // the stored MaxSeriesCount unchanged, so -2 is ignored while 10 is stored.
            if (nMaxSerieCount != int.MinValue && nMaxSerieCount >= -1)
            {
                report.MaxSeriesCount = nMaxSerieCount;
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnCheckDataSource(IAlfaView aView, IAlfaControl aBtn)
        {
            try
            {
                dsResult = null;

                string sQuery = Cntx.GetStrValue(aView.BaseReference, QueryTextVariableName).Trim();
                string sInstructions = Cntx.GetStrValue(aView.BaseReference, "Instructions");
                // A blank query returns before anything else, leaving dsResult null and the column
                // data unchanged.
                if (string.IsNullOrWhiteSpace(sQuery))
                    return;
                AlfaControl ctrl = aView.FindControl("edtErrors") as AlfaControl;
                // Query errors are shown as text in the edtErrors control instead of the view's
                // error state, and processing continues with dsResult still null.
                try
                {
                    dsResult = ExecuteQuery(sQuery, sInstructions);
                    if (ctrl != null)
                    {
                        ctrl.Data = SolTr.Translate("Data source has been evaluated without errors.");
                        aView.PutCntxValue(ctrl.Name, new AlfaStrValue(ctrl.Data)); // make it trigger Exit & Enter OnGetData
                    }
                }
                catch (Exception ex)
                {
                    if (ctrl != null)
                    {
                        ctrl.Data = ex.Message;
                        aView.PutCntxValue(ctrl.Name, new AlfaStrValue(ctrl.Data)); // make it trigger Exit & Enter OnGetData
                    }
                }
                // Column definitions, eligible columns and the page visibility are rebuilt from
                // whatever dsResult holds after the attempt.
                report.ColumnsDef.Initialize(dsResult);
                InitializeColumnData();
                EnableBusinessGraphicsDefinition(aView as AlfaView, !report.ColumnsDef.IsEmpty);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        protected void InitializeColumnData()
        {
            // The collections are built fully in a local before being assigned, so handlers never
            // read a half-initialized instance.
            BusinessChartReportDef.EligibleColumnsCollections eligibleColumns = new BusinessChartReportDef.EligibleColumnsCollections();
            eligibleColumns.Initialize(report.ColumnsDef);
            _eligibleColumnsCollections = eligibleColumns;
        }

        protected AlfaDataSet ExecuteQuery(string anSql, string anInstructions)
        {
            // AlfaSqlParser decides which of the two execution paths handles the text; only the
            // native path uses the instructions.
            if (AlfaSqlParser.IsAQL(anSql))
            {
                return ExecuteBriritorQuery(anSql);
            }
            else
            {
                return ExecuteNativeQuery(anSql, anInstructions);
            }
        }

        private AlfaDataSet ExecuteBriritorQuery(string anSql)
        {
            anSql = AlfaSql.GetParametrizedSql(ms, anSql, AlfaReference.Empty, AlfaReference.Empty, null);

            AlfaSqlQuery alfaQuery = AlfaSqlParser.GetParser(anSql, ms).CreateQuery(anSql);
            // A query without a search root cannot be mapped to a model class, so execution stops
            // with an error.
            if (alfaQuery == null || alfaQuery.SearchRoot == null)
            {
                throw new AlfaSolutionException(Tr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again."));
            }

            AlfaClass theClass = null;
            // Standard queries name the class directly in the search root; for the other kind the
            // root name is an alias that is resolved through ClassAliasList first.
            if (alfaQuery.IsStandardQuery)
                theClass = ms.FindClassByName(alfaQuery.SearchRoot.Name);
            else
                theClass = ms.FindClassByName((string)alfaQuery.ClassAliasList[alfaQuery.SearchRoot.Name]);

            if (theClass == null)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("Class {0} has not been found."), alfaQuery.SearchRoot.Name));
            }
            alfaQuery.PrepareSearchRoot(theClass);
            alfaQuery.Mandates = ms.Context.UserMandateMask;
            // Preview runs with the user's mandate mask and at most 100 records.
            alfaQuery.MaxRecCount = 100;

            AlfaQueryParamArray pas = new AlfaQueryParamArray();
            pas = alfaQuery.GetParameters();
            // Every item bound to a query parameter is removed, because no parameter values are
            // supplied when checking the data source.
            for (int i = 0; i < pas.Count; i++)
            {
                AlfaQueryParam pa = pas[i];
                for (int j = 0; j < pa.Parameters.Count; j++)
                {
                    string s = pa.Parameters[j];
                    alfaQuery.RemoveItemsByParameter(s);
                }
            }

            alfaQuery.AutoDSInfo = false;
            AlfaDataSet ds = ms.GetDataSet(alfaQuery);
            // When the query returns no column info, one entry per column is created in column
            // order so later column handling has metadata to read.
            if (ds.Info == null)
            {
                ds.Info = new AlfaDataSetInfo();
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    ds.Info.CreateColInfo(ds.Columns[i], i);
                }
            }
            return ds;
        }

        private AlfaDataSet ExecuteNativeQuery(string anSql, string anInstructions)
        {
            AlfaNativeSql nsql = new AlfaNativeSql(anSql, anInstructions);

            NativeSqlParser nativeParser = new NativeSqlParser(ms);
            nativeParser.Parse(anSql);
            NativeSqlParamArray parameters = nativeParser.GetParams();
            // Parameters found by the parser are set with empty references, so the statement runs
            // with no context object.
            nativeParser.SetVars(nsql, parameters, AlfaReference.Empty, AlfaReference.Empty);
            anSql = nsql.Statement;

            // execute
            AlfaDataSet ds = ms.GetDataSetSql(nsql); 
            // The first result column is treated as the row reference: each row's Reference is
            // built from its value, then the column is dropped, so a query with columns A, B, C
            // shows only B and C.
            if (ds.Columns.Count >= 1)
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    ds[i].Reference = new AlfaReference(ds[i][0].ToString());
                }
                ds.RemoveColumn(0);
            }

            ds.CreateDefaultInfo();
            return ds;
        }

        // Presentation Objects

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetResultDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Hands over the data set from the last check; it is null before any check and
                // after a failed one.
                anObject.DataSet = this.dsResult;
            }
            catch (Exception e)
            {
                anObject.CaptionBarException = e;
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetBGDefPropertyGrid(AlfaPresentationPropertyGrid anObject)
        {
            try
            {
                // TryParse here is case-sensitive, unlike the Enum.Parse calls elsewhere; an
                // unparsable BGType keeps the report's current chart type.
                if (Enum.TryParse(Cntx.GetStrValue(anObject.View.BaseReference, "BGType"), out BusinessChartReportType type))
                {
                    report.BusinessGraphicType = type;
                }
                BusinessChartReportDescriptor selectedObj = anObject.SelectedObject as BusinessChartReportDescriptor;

                // An existing descriptor is reused, so only its member visibility is refreshed on
                // later calls.
                if (selectedObj == null)
                {
                    // The workbench handler gets its own descriptor type; every other handler uses
                    // the base descriptor with the same report and eligible columns.
                    if (this is BusinessChartDataWorkbench_ReportDesignerWeb)
                    {
                        selectedObj = new BusinessChartDataWorkbenchReportDescriptor(anObject, report, _eligibleColumnsCollections);
                    }
                    else
                    {
                        selectedObj = new BusinessChartReportDescriptor(anObject, report, _eligibleColumnsCollections);
                    }
                    anObject.SelectedObject = selectedObj;
                }
                anObject.HasMethodTab = false;
                selectedObj.SetMembersVisibility();
            }
            catch (Exception e)
            {
                anObject.CaptionBarException = e;
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetPropertyGrid(AlfaPresentationPropertyGrid anObject)
        {
            try
            {
                anObject.SelectedObject = null;
                // PieChart is the fallback both for an empty BGType and for a value that fails to
                // parse, since the parse error is swallowed.
                BusinessChartReportType sReportType = BusinessChartReportType.PieChart;
                string str = Cntx.GetStrValue(anObject.View.BaseReference, "BGType");
                if (!string.IsNullOrWhiteSpace(str))
                {
                    try
                    {
                        sReportType = (BusinessChartReportType)Enum.Parse(typeof(BusinessChartReportType), str, true);
                    }
                    catch
                    {
                    }
                }

                // Chart types without a case here leave SelectedObject null, so the grid shows
                // nothing for them.
                switch (sReportType)
                {
                    case BusinessChartReportType.MultiLevelPieChart:
                        {
                            MultilevelPiechartDescriptor objDescriptor = new MultilevelPiechartDescriptor(anObject, report);
                            anObject.SelectedObject = objDescriptor;
                            break;
                        }
                    case BusinessChartReportType.WaterFallChart:
                        {
                            // The waterfall descriptor additionally receives the eligible Y
                            // columns, which must already have been built by InitializeColumnData.
                            WaterfallchartDescriptor objDescriptor = new WaterfallchartDescriptor(anObject, report, _eligibleColumnsCollections.GetCollection(BusinessChartReportDef.EligibleColumnsCollections.CollectionType.Y));
                            anObject.SelectedObject = objDescriptor;
                            break;
                        }
                    case BusinessChartReportType.LineChart:
                        {
                            YAxisMinMaxValueDescriptor objDescriptor = new YAxisMinMaxValueDescriptor(anObject, report);
                            anObject.SelectedObject = objDescriptor;
                            break;
                        }
                    case BusinessChartReportType.BarChart:
                    case BusinessChartReportType.StackedBar:
                    case BusinessChartReportType.AreaChart:
                    case BusinessChartReportType.BoxAndWhisker:
                        {
                            AxesAndPlotAppearanceDescriptor objDescriptor = new AxesAndPlotAppearanceDescriptor(anObject, report);
                            anObject.SelectedObject = objDescriptor;
                            break;
                        }
                    case BusinessChartReportType.PieChart:
                    case BusinessChartReportType.StackedBarChartWithPercentages:
                        {
                            PieChartDescriptor objDescriptor = new PieChartDescriptor(anObject, report);
                            anObject.SelectedObject = objDescriptor;
                            break;
                        }
                    case BusinessChartReportType.CombinationChart:
                        {
                            CombinationChartPropsDescriptor objDescriptor = new CombinationChartPropsDescriptor(anObject, report);
                            anObject.SelectedObject = objDescriptor;
                            break;
                        }
                    case BusinessChartReportType.SunburstDiagram:
                        {
                            SunburstChartDescriptor objDescriptor = new SunburstChartDescriptor(anObject, report);
                            anObject.SelectedObject = objDescriptor;
                            break;
                        }
                    case BusinessChartReportType.ScatterChart:
                        {
                            ScatterChartAdditionalAttibutesDescriptor objDescriptor = new ScatterChartAdditionalAttibutesDescriptor(anObject, report);
                            anObject.SelectedObject = objDescriptor;
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                anObject.CaptionBarException = e;
            }
        }
    }
}
