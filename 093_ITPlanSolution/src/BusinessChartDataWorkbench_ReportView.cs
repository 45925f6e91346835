/*
 * Builds the chart for a data-workbench view. It turns the workbench's current perspective into a
 * chart report definition, runs that definition's query, adds a navigation link to each result row
 * and draws the chosen chart type. OnGetBusinessGraphic drives this flow and fills the inherited
 * reportDef field. ValidateCurrentConfiguration, SetLegendTitle and GetColumnCaption then read
 * that field, so they expect it to be set first. The finished definition and its query are written
 * back into the perspective, so the workbench keeps the chart settings. OnGetBusinessGraphic
 * reports its errors on the presentation object's caption bar instead of throwing them.
 */
#nullable disable
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen;
using PrideRen.DataWorkbench;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using static AlfaCore.AlfaContext;
using static PrideRen.DataWorkbench.AlfaDataWorkbench;


namespace ITPlanSolution
{
    /// <summary>
    /// Chart view handler bound to one workbench and context. Chart building and drawing come from
    /// BusinessChart_ReportView, and this class supplies the workbench-specific definition and
    /// data.
    /// </summary>
    public class BusinessChartDataWorkbench_ReportView : BusinessChart_ReportView
    {
        /// <summary>
        /// Source of the perspective, class, visible properties, references and chart queries. It
        /// is set only by the two-argument constructor.
        /// </summary>
        private AlfaDataWorkbench _workbench;
        /// <summary>
        /// Gives the model source (database limits, search settings) to the query executor, and is
        /// passed to reportDef.Check.
        /// </summary>
        private AlfaCore.IAlfaContext Cntx;

        /// <summary>
        /// Leaves _workbench and Cntx null, so any method here that reads either of them needs the
        /// other constructor.
        /// </summary>
        public BusinessChartDataWorkbench_ReportView()
        {
        }

        public BusinessChartDataWorkbench_ReportView(AlfaDataWorkbench workbench, AlfaCore.IAlfaContext cntx)
        {
            _workbench = workbench;
            Cntx = cntx;
        }

        /// <summary>
        /// Reads the graphic control's XML into a fresh BusinessChartReportDef and returns at most
        /// one string, the chart title, and only when it has content. With no control or empty XML
        /// it returns an empty array.
        /// </summary>
        public override AlfaStrArray GetTranslatableStrings(AlfaCore.AlfaReport aReport)
        {
            AlfaStrArray strArray = new AlfaStrArray();
            AlfaControlDef graphicControlDef = GetGraphicControlDef(aReport.ViewDef);
            if (graphicControlDef == null || graphicControlDef.XmlDef.IsEmptyOrNull())
                return strArray;
            BusinessChartReportDef businessChartReportDef = new BusinessChartReportDef();
            businessChartReportDef.ReadXml(graphicControlDef.XmlDef);

            if (businessChartReportDef.Title.HasContent())
                strArray.Adjoin(businessChartReportDef.Title);
            return strArray;
        }
        /// <summary>
        /// Maps a shown column name back to a generic attribute name. It scans the visible chart
        /// properties for a config property whose ShowName equals aName, and returns the
        /// workbench's current name for that property's GenericAttributeName; the first match wins.
        /// When nothing matches, or any step throws, it falls through to a plain translation of
        /// aName.
        /// </summary>
        public string TranslateGenericAttributeName(string aName)
        {
            try
            {
                AlfaQueryPropArray allQueryProps = GetDataWorkbenchVisibleProps();
                for (int i =0; i < allQueryProps.Count;i++)
                {
                    // The as-cast skips plain query properties, because only config properties
                    // carry a generic attribute name.
                    AlfaDataWorkbencConfigProperty p = allQueryProps[i] as AlfaDataWorkbencConfigProperty;
                    if (p is not null && p.ShowName == aName)
                        return this._workbench.GetCurrentGenericAttributeName(p.GenericAttributeName);
                }
            }
            catch (Exception ex)
            {
                // The error is logged at debug level and swallowed, so the caller still gets the
                // fallback translation below.
                QuanoLix.LogHelper.WriteDebug((QuanoLix.LogSubjects)1, ex.Message, ex, false, nameof(TranslateGenericAttributeName), "C:\\a\\1\\s\\Solution\\ITPlan\\CustomReportHandlers\\BusinessChartDataWorkbench_ReportView.cs", 499);
            }

            return AlfaCore.Tr.TranslateMM(aName);
        }
        /// <summary>
        /// Returns null on any exception, so callers must handle null. GetTitle reads the
        /// properties from the workbench itself so that the exception reaches its caller;
        /// TranslateGenericAttributeName does not check for it and relies on its catch block instead.
        /// </summary>
        public AlfaQueryPropArray GetDataWorkbenchVisibleProps()
        {
            try
            {
                return AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(this.Cntx.ModelSource, this._workbench);
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Checks that every column the current definition names still resolves to a visible
        /// workbench property: X columns, series columns, the Y column and the reference column. It
        /// returns false at the first one that does not resolve. The count column and "Row
        /// Reference" are skipped because they are not workbench properties. It returns true when
        /// reportDef is null, and also when an exception is caught and logged.
        /// </summary>
        private bool ValidateCurrentConfiguration()
        {
            try
            {
                if (this.reportDef != null)
                {
                    GetDataWorkbenchVisibleProps();
                    AlfaClass cls = this._workbench.GetClass();
                    // XColumns and SerieColumns are pipe-separated lists, so "Name|Owner" is
                    // checked as two columns.
                    AlfaStrArray xColumns = new AlfaStrArray(this.reportDef.XColumns, "|");
                    for (int i = 0; i < xColumns.Count; i++)
                    {
                        string name = xColumns[i];
                        if (!(name == DataWorkbenchManager.CHART_COUNT_COLUMN_NAME))
                        {
                            // A class-qualified name is reduced to its property part before
                            // lookup. For a class named Server, "Server.Name" becomes "Name",
                            // while "Other.Name" is looked up unchanged.
                            if (name.StartsWith(cls.Name + "."))
                                name = name.Split('.')[1];
                            if (_workbench.GetFirstVisibleProperty(name, null) == null)
                                return false;
                        }
                    }
                    AlfaStrArray serieColumns = new AlfaStrArray(this.reportDef.SerieColumns, "|");

                    for (int j = 0; j < serieColumns.Count; j++)
                    {
                        string name = serieColumns[j];
                        if (!(name == DataWorkbenchManager.CHART_COUNT_COLUMN_NAME))
                        {
                            if (name.StartsWith(cls.Name + "."))
                                name = name.Split('.')[1];
                            if (_workbench.GetFirstVisibleProperty(name, null) == null)
                                return false;
                        }
                    }
                    // The Y and reference columns are single names, and each is checked only when
                    // it is non-empty.
                    string yColumn = this.reportDef.YColumn;
                    if (!String.IsNullOrEmpty(yColumn) &&
                        yColumn != DataWorkbenchManager.CHART_COUNT_COLUMN_NAME)
                    {
                        if (yColumn.StartsWith(cls.Name + "."))
                            yColumn = yColumn.Split('.')[1];
                        if (_workbench.GetFirstVisibleProperty(yColumn, null) == null)
                            return false;
                    }
                    string refColumn = this.reportDef.RefColumn;
                    if (!String.IsNullOrEmpty(refColumn) &&
                        !(refColumn == "Row Reference"))
                    {
                        if (refColumn.StartsWith(cls.Name + "."))
                            refColumn = refColumn.Split('.')[1];
                        if (_workbench.GetFirstVisibleProperty(refColumn, null) == null)
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and execution falls through to return true, so an
                // error during the check does not block drawing.
                QuanoLix.LogHelper.WriteDebug((QuanoLix.LogSubjects)1, ex.Message, (Exception)null, false, nameof(ValidateCurrentConfiguration), "C:\\a\\1\\s\\Solution\\ITPlan\\CustomReportHandlers\\BusinessChartDataWorkbench_ReportView.cs", 594);
            }
            return true;
        }
        /// <summary>
        /// Builds an axis title from a pipe-separated column list. Each entry's ShowName from the
        /// current perspective's visible columns is joined with single spaces; the count column is
        /// used literally and unknown names are kept as written. For example, "Name|Cost" with show
        /// names "Server name" and "Cost" gives "Server name Cost". An empty list gives "".
        /// </summary>
        public string GetTitle(string selectedColumns)
        {
            string title = "";
            if (!String.IsNullOrEmpty(selectedColumns))
            {
                AlfaQueryPropArray visibleProps = this._workbench.GetVisibleColumnsByCurrentPerspective();
                foreach (string s in new AlfaStrArray(selectedColumns, "|"))
                {
                    if (!String.IsNullOrEmpty(title))
                        title += " ";

                    if (s == DataWorkbenchManager.CHART_COUNT_COLUMN_NAME)
                        title += DataWorkbenchManager.CHART_COUNT_COLUMN_NAME;
                    else
                    {
                        // A failed load has already thrown its own exception above, so
                        // visibleProps is set here.
                        AlfaQueryProperty visProp = visibleProps.FindByName(s);
                        if (visProp != null)
                            title += visProp.ShowName;
                        else
                            title += s;
                    }
                }
            }
            return title;
        }
        /// <summary>
        /// Builds a fixed stacked bar chart for a data-quality perspective: severity as series, bar
        /// caption on X and value on Y. The column roles are set only when the workbench has a
        /// class. The chart is 500 by 500 with no default sorting and hidden value labels. The
        /// caller reaches this only when the perspective is a DataWorkbenchDataQualityDef, so the
        /// as-cast yields a non-null perspective here.
        /// </summary>
        private void GetDataQualityBusinessGraphic(
          PrideRen.AlfaPresentationBusinessGraphics anObject)
        {
            DataWorkbenchDataQualityDef currentPerspective = _workbench.CurrentPerspective as DataWorkbenchDataQualityDef;
            AlfaCore.Tr.TranslateMM(this._workbench.Def.Name);
            if (!String.IsNullOrEmpty(this._workbench.Def.Caption))
                AlfaCore.Tr.TranslateMM(this._workbench.Def.Caption);
            this.reportDef = new BusinessChartDataWorkbenchReportDef(this._workbench);
            this.reportDef.BusinessGraphicType = BusinessChartReportType.BarChart;
            if (_workbench.GetClass() != (AlfaClass)null)
            {
                this.reportDef.SerieColumns = AlfaDataWorkbench.DQ_DataQualitySeverity_ColName;
                this.reportDef.XColumns = AlfaDataWorkbench.DQ_BarCaption_ColName;
                this.reportDef.YColumn = AlfaDataWorkbench.DQ_Value_ColName;
            }
            this.reportDef.Height = 500;
            this.reportDef.Width = 500;
            this.reportDef.DefaultSorting = false;
            this.reportDef.HideValueLabels = true;
            this.reportDef.LabelOrientation = LabelOrientation.Auto;
            this.reportDef.ValueTagVertical = false;
            this.reportDef.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Stacked;
            // The definition is stored in the perspective before the data-quality query is
            // requested.
            currentPerspective.BusinessChartXmlDef = this.reportDef.GetDefAsString();
            (this.reportDef.Query, this.reportDef.QueryInstructions) = this._workbench.GetQueryForDataQualityChart();
            // The definition is serialized again after Query and QueryInstructions are assigned,
            // so the perspective holds it as it stands after the query call. The updated
            // perspective is then set back on the workbench.
            currentPerspective.BusinessChartXmlDef = this.reportDef.GetDefAsString();
            this._workbench.SetCurrentPerspective((DataWorkbenchPerspectiveDef)currentPerspective);
            this.reportDef.Check(Cntx);
        }

        /// <summary>
        /// Handles the presentation-data request in three phases. First it builds and validates
        /// reportDef: errors show as an Error caption, and failed validation shows as a Warning.
        /// Next it runs the query and adds a navigation link to each row; Query is cleared in the
        /// finally block. Last it replaces undefined values with the translated None text and
        /// dispatches on the chart type. With no current perspective it returns without drawing
        /// anything.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public override void OnGetBusinessGraphic(
          PrideRen.AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                if (this._workbench.CurrentPerspective == null)
                    return;
                if (this._workbench.CurrentPerspective is DataWorkbenchDataQualityDef)
                {
                    this.GetDataQualityBusinessGraphic(anObject);
                    anObject.DisableStandardLegend();
                }
                else
                {
                    // This flag starts true. It is cleared only when saved chart XML exists or
                    // when a default can be built from the first visible property. Any other kind
                    // of perspective keeps it true and reaches the exception further down.
                    bool missingConfiguration = true;
                    this.reportDef = new BusinessChartDataWorkbenchReportDef(this._workbench);
                    BusinessChartReportType result = BusinessChartReportType.BarChart;
                    // The chart type comes from the perspective's ChartType string. A perspective
                    // that is not a business-chart definition, or a name that does not parse,
                    // falls back to BarChart; for example, "PieChart" gives PieChart.
                    if (!(this._workbench.CurrentPerspective is DataWorkbenchBusinessChartDef currentPerspective) || !Enum.TryParse<BusinessChartReportType>(currentPerspective.ChartType, out result))
                        result = BusinessChartReportType.BarChart;
                    this.reportDef.BusinessGraphicType = result;
                    if (this._workbench.CurrentPerspective is DataWorkbenchBusinessChartDef)
                    {
                        DataWorkbenchBusinessChartDef perspective = (DataWorkbenchBusinessChartDef)this._workbench.CurrentPerspective;
                        if (!String.IsNullOrEmpty(perspective.BusinessChartXmlDef))
                        {
                            // Saved settings are loaded onto the definition created above.
                            this.reportDef.ReadXml(perspective.BusinessChartXmlDef);
                            missingConfiguration = false;
                        }
                        if (missingConfiguration)
                        {
                            // The default puts the first visible property on X and the count
                            // column on Y. For a generic attribute, the generic attribute name is
                            // used instead of the property name. The null-conditional check is
                            // false when the property array is null or empty.
                            AlfaQueryPropArray visibleProps = GetDataWorkbenchVisibleProps();
                            if (visibleProps?.Count > 0)
                            {
                                AlfaQueryProperty visProp = visibleProps[0];
                                this.reportDef.XColumns = visProp.Name;
                                if (visProp.Type == "GenericAttribute")
                                {
                                    AlfaDataWorkbencConfigProperty configProp = visProp as AlfaDataWorkbencConfigProperty;
                                    if (configProp is not null)
                                    {
                                        this.reportDef.XColumns = configProp.GenericAttributeName;
                                    }
                                }
                                this.reportDef.YColumn = DataWorkbenchManager.CHART_COUNT_COLUMN_NAME;
                                missingConfiguration = false;
                            }
                        }
                        // These values are set after loading and so replace any saved ones:
                        // reference column, navigation column, an 800 by 500 size and automatic
                        // label orientation.
                        this.reportDef.RefColumn = "Row Reference";
                        this.reportDef.ViewColumn = DataWorkbenchManager.CHART_NAV_TO_COLUMN;
                        this.reportDef.Height = 500;
                        this.reportDef.Width = 800;
                        this.reportDef.LabelOrientation = LabelOrientation.Auto;

                        // Only chart types outside these six, such as ScatterChart or
                        // WaterFallChart, get axis titles built from column show names and default
                        // sorting. A doughnut chart with ShowTotalDWB set instead takes
                        // NumberPrefix as its total prefix, or a single space when NumberPrefix is
                        // empty.
                        if (this.reportDef.BusinessGraphicType != BusinessChartReportType.BarChart &&
                            this.reportDef.BusinessGraphicType != BusinessChartReportType.DoughnutChart &&
                            this.reportDef.BusinessGraphicType != BusinessChartReportType.PieChart &&
                            this.reportDef.BusinessGraphicType != BusinessChartReportType.AreaChart &&
                            this.reportDef.BusinessGraphicType != BusinessChartReportType.LineChart && 
                            this.reportDef.BusinessGraphicType != BusinessChartReportType.RadarChart)
                        {
                            this.reportDef.XTitle = GetTitle(this.reportDef.XColumns);
                            this.reportDef.YTitle = GetTitle(this.reportDef.YColumn);
                            this.reportDef.DefaultSorting = true;
                        }
                        else if (this.reportDef.ShowTotalDWB && this.reportDef.BusinessGraphicType == BusinessChartReportType.DoughnutChart)
                            this.reportDef.TotalPrefix = String.IsNullOrEmpty(this.reportDef.NumberPrefix) ? " " : this.reportDef.NumberPrefix;
                        
                        // Pie and doughnut charts carry no series, so any saved series columns are
                        // dropped before the definition is stored.
                        if (this.reportDef.BusinessGraphicType == BusinessChartReportType.DoughnutChart ||
                            this.reportDef.BusinessGraphicType == BusinessChartReportType.PieChart)
                            this.reportDef.SerieColumns = "";

                        perspective.BusinessChartXmlDef = this.reportDef.GetDefAsString();
                        // The sort argument is empty when default sorting is on; otherwise it is
                        // "ASC" or "DESC", depending on AscSortingDW.
                        string sortOrder = "";
                        if (!this.reportDef.DefaultSorting)
                        {
                            if (this.reportDef.AscSortingDW)
                                sortOrder = "ASC";
                            else
                                sortOrder = "DESC";
                        }
                        (this.reportDef.Query, this.reportDef.QueryInstructions) = this._workbench.GetQueryForChart(false, sortOrder, false);
                        // The definition is serialized again after the query is set, and the
                        // perspective is stored back on the workbench.
                        perspective.BusinessChartXmlDef = this.reportDef.GetDefAsString();
                        this._workbench.SetCurrentPerspective((DataWorkbenchPerspectiveDef)perspective);
                    }
                    // The query is also built outside the business-chart branch, so perspectives
                    // of other kinds get one from the default bar-chart definition before the
                    // exception below stops them.
                    string sortString = "";
                    if (!this.reportDef.DefaultSorting)
                    {
                        if (this.reportDef.AscSortingDW)
                            sortString = "ASC";
                        else
                            sortString = "DESC";
                    }
                    (this.reportDef.Query, this.reportDef.QueryInstructions) = this._workbench.GetQueryForChart(false, sortString, false);
                    // Thrown after the query is built. The outer catch turns it into an Error
                    // caption instead of letting it escape.
                    if (missingConfiguration)
                        throw new QuanoLix.AlfaSolutionException(
                            SolTr.Translate("Please define the settings of the current business chart."));
                    this.reportDef.Check(this.Cntx);
                    // When saved columns no longer match the workbench's visible properties, a
                    // warning is shown and the method returns before any query runs.
                    if (!this.ValidateCurrentConfiguration())
                    {
                        string msg = SolTr.Translate("Please check the settings of the current business chart. The visible properties of the data workbench may have been changed.");
                        anObject.CaptionBarString = (msg);
                        anObject.CaptionBarType = CaptionBarType.Warning;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.CaptionBarString = ex.Message;
                anObject.CaptionBarType = CaptionBarType.Error;
                return;
            }
           
            try
            {
                // The executor runs as a report-type restricted user and takes its wildcard
                // behavior from the model's search manager.
                CustomReportExecutor reportExecutor = new CustomReportExecutor(this.Cntx.ModelSource, AlfaDbRestrictedUserType.Report, (IAlfaDbRestrictedObject)null);
                reportExecutor.AutoWildCard = this.Cntx.ModelSource.SearchManager.AutoWildCard;
                AlfaDataSet dataSet = null;
                try
                {
                    try
                    {
                        int expThreshold = this.Cntx.ModelSource.DB.MaxNumberElementsInInExpression;
                        // When the workbench holds more main references than the database allows
                        // in one IN expression, and the references are stored under a key, the
                        // references are read from the refs table through a temp-table parameter
                        // instead of being listed inline. For example, with a limit of 1000 and
                        // 1500 references that have a key, this branch is taken.
                        if (this._workbench.MainRefs.Count > expThreshold &&
                            !String.IsNullOrEmpty(this._workbench.RefsKey))
                        {
                            NameValueCollection tempTables = new NameValueCollection();
                            string refsForTable =
                                $"SELECT REFSTR FROM {DataWorkbenchDef.MAIN_TABLE_REFS} WHERE A_KEY = '{this._workbench.RefsKey.Replace("'", "''")}'";
                            tempTables.Add(DataWorkbenchDef.PARAM_IN_DWB_REFS, refsForTable);
                            dataSet = reportExecutor.ExecuteQuery(
                                this.reportDef.Query,
                                this.reportDef.QueryInstructions,
                                AlfaReference.Empty,
                                AlfaReference.Empty,
                                tempTables);
                        }
                        else
                            dataSet = reportExecutor.ExecuteQuery(
                                (AlfaPresentationObject)anObject,
                                this.reportDef.Query,
                                this.reportDef.QueryInstructions,
                                AlfaReference.Empty,
                                AlfaReference.Empty);
                        // An empty result or a result with no columns ends the method without
                        // drawing; the finally block still clears Query.
                        if (AlfaDataSet.IsNullOrEmpty(dataSet) || dataSet.Columns.Count == 0)
                            return;
                        // The navigation column is added empty and filled in row by row below.
                        dataSet.AddColumn(DataWorkbenchManager.CHART_NAV_TO_COLUMN, AlfaValueType.String, false);
                        // Links are built from every X column, the Y column unless it is the count
                        // column, and every series column.
                        AlfaStrArray queryProps = new AlfaStrArray(this.reportDef.XColumns, "|");

                        if (!String.IsNullOrEmpty(this.reportDef.YColumn) &&
                            this.reportDef.YColumn != DataWorkbenchManager.CHART_COUNT_COLUMN_NAME)
                            queryProps.Add(this.reportDef.YColumn);
                        if (!String.IsNullOrEmpty(this.reportDef.SerieColumns))
                            foreach (string serieColumn in new AlfaStrArray(this.reportDef.SerieColumns, "|"))
                                queryProps.Add(serieColumn);


                        for (int i = 0; i < queryProps.Count; i++)
                        {
                            string propName = queryProps[i];
                            AlfaQueryProperty perspectiveProp =
                                this._workbench.GetFirstVisibleProperty(propName, "");
                            AlfaClass cls = this._workbench.GetClass();
                            bool isEnum = false;
                            if (cls != (AlfaClass)null)
                            {
                                // A class property of Enum type with EnumInfo makes the link read
                                // the "_EnumValue" column, so the filter carries the stored value
                                // instead of the display text.
                                AlfaProperty dbProp = cls.GetProperty(propName);
                                if (dbProp != null &&
                                    dbProp.Type == AlfaValueType.Enum &&
                                    !String.IsNullOrWhiteSpace(dbProp.EnumInfo))
                                {
                                    isEnum = true;
                                }
                            }
                            // Columns with no visible property in the perspective add no filter
                            // term to the links.
                            if (perspectiveProp != null)
                            {
                                string genericAttribute = perspectiveProp.Name;
                                if (perspectiveProp.Type == "GenericAttribute")
                                    genericAttribute = ((AlfaDataWorkbencConfigProperty)perspectiveProp).GenericAttributeName;
                                // Each column adds one filter term to every row's link, in the
                                // form "&", filter, separator, property type, separator,
                                // attribute, "=", value. A row with no link yet starts with
                                // "View=" and the workbench's view name adjusted to its
                                // configuration. For example, X "Status" plus series "Owner" gives
                                // each row a view link with two filter terms.
                                for (int j = 0; j < dataSet.Count; j++)
                                {
                                    string navTo = DWB_NavTo_Filter + DWB_NavTo_Filter_Sep +
                                                   perspectiveProp.Type + DWB_NavTo_Filter_Sep;
                                    string link = dataSet.GetString(j, DataWorkbenchManager.CHART_NAV_TO_COLUMN);
                                    string dwbEvent = EventType.ProcessCall.ToString();
                                    if (string.IsNullOrEmpty(link))
                                    { 
                                        string viewName = AlfaViewDef.CreateViewLink(AlfaViewType.DataWorkbench, this._workbench.Def.Name);
                                        viewName = AlfaViewDef.AdjustViewNameToConfiguration(viewName, this._workbench.Def.ConfigName, true, dwbEvent);
                                        link = "View=" + viewName;
                                    }

                                    link = link + "&" + navTo + genericAttribute + "=";
                                    var val = dataSet.GetValue(j, propName);
                                    if (isEnum)
                                        val = dataSet.GetValue(j, propName + "_EnumValue");
                                    // Ampersands in values are replaced with the replacement tag
                                    // so they do not split the link's parameters. An undefined
                                    // value leaves the term ending in "=".
                                    if (val != null && val.Defined())
                                        link += val.ToString().Replace(
                                            "&", DataWorkbenchManager.ampToReplaceTag);
                                    dataSet.PutValue(j, DataWorkbenchManager.CHART_NAV_TO_COLUMN, link);
                                }
                            }
                        }
                        // When the workbench has filtered references, every linked row gets one
                        // more term that carries the selected references as a string. The loop
                        // stops at the first row whose link is empty.
                        if (this._workbench.HasFilteredRefs)
                        {
                            AlfaRefArray refArray = this._workbench.MainRefs;
                            if (refArray.Count > 0)
                            {
                                for (int j = 0; j < dataSet.Count; j++)
                                {
                                    string target = dataSet.GetString(j, DataWorkbenchManager.CHART_NAV_TO_COLUMN);
                                    if (String.IsNullOrEmpty(target))
                                        break;
                                    string navTo = DWB_NavTo_Filter + DWB_NavTo_Filter_Sep +
                                                   "Property" + DWB_NavTo_Filter_Sep;
                                    target = target + "&" + navTo + DWB_NavTo_Filter_InternalSelectedRefs + "=" + refArray.ToString();
                                    dataSet.PutValue(j, DataWorkbenchManager.CHART_NAV_TO_COLUMN, target);
                                }
                            }
                        }
                    }
                    catch (Exception ex2)
                    {
                        // Query and link errors are shown as an Error caption, and the method
                        // returns without drawing; the finally block still runs.
                        anObject.CaptionBarString =
                            ex2.Message;
                        anObject.CaptionBarType = CaptionBarType.Error;
                        return;
                    }
                }
                finally
                {
                    // Query is cleared after execution whether it succeeded or failed, so
                    // reportDef does not keep the query text.
                    this.reportDef.Query = string.Empty;
                }
                //None values to translate
                try
                {
                    // In every data column except the navigation and count columns, undefined or
                    // null values become the translated None text. Column index i is used as the
                    // value index in each row. Errors here are only logged, and the chart is still
                    // drawn.
                    for (int i = 0; i < dataSet.Columns.Count; i++)
                    {
                        string col = dataSet.Columns[i];
                        if (col != DataWorkbenchManager.CHART_NAV_TO_COLUMN && col != DataWorkbenchManager.CHART_COUNT_COLUMN_NAME)
                        {
                            for (int j = 0; j < dataSet.Count; j++)
                            {
                                AlfaCore.AlfaValue val = dataSet.GetValue(j, col);
                                if (val == null || !val.Defined())
                                {
                                    dataSet[j].Values[i] =
                                        new AlfaCore.AlfaStrValue(AlfaCore.Tr.Translate(
                                            QuanoLix.AlfaUIControlTexts.None));

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug((QuanoLix.LogSubjects)1, ex.Message, ex, false, nameof(OnGetBusinessGraphic), "C:\\a\\1\\s\\Solution\\ITPlan\\CustomReportHandlers\\BusinessChartDataWorkbench_ReportView.cs", 979);
                }
                // Dispatches on the chart type. Line, bar, doughnut, pie and radar charts also get
                // a legend title, and the pie-style and waterfall charts clear SerieColumns first.
                // A type not listed here draws nothing.
                switch (this.reportDef.BusinessGraphicType)
                {
                    case BusinessChartReportType.LineChart:
                    case BusinessChartReportType.SplineChart:
                        this.CreateLineChart(anObject, dataSet);
                        this.SetLegendTitle(anObject);
                        break;
                    case BusinessChartReportType.AreaChart:
                    case BusinessChartReportType.SplineAreaChart:
                        this.CreateAreaChart(anObject, dataSet);
                        break;
                    case BusinessChartReportType.BarChart:
                        this.CreateBarChart(anObject, dataSet);
                        this.SetLegendTitle(anObject);
                        break;
                    case BusinessChartReportType.DoughnutChart:
                        this.reportDef.SerieColumns = "";
                        this.CreateDoughnutChart(anObject, dataSet);
                        this.SetLegendTitle(anObject);
                        break;
                    case BusinessChartReportType.PieChart:
                        this.reportDef.SerieColumns = "";
                        this.CreatePieChart(anObject, dataSet);
                        this.SetLegendTitle(anObject);
                        break;
                    case BusinessChartReportType.MultiLevelPieChart:
                        this.reportDef.SerieColumns = "";
                        this.CreateMultiLevelPieChart(anObject, dataSet);
                        break;
                    case BusinessChartReportType.WaterFallChart:
                        this.reportDef.SerieColumns = "";
                        this.CreateWaterfallChart(anObject, dataSet);
                        break;
                    case BusinessChartReportType.RadarChart:
                        this.CreateRadarChart(anObject, dataSet, false);
                        this.SetLegendTitle(anObject);
                        break;
                    case BusinessChartReportType.RadarChartLine:
                        this.CreateRadarChart(anObject, dataSet, true);
                        break;
                    case BusinessChartReportType.PolarChart:
                        this.CreatePolarChart(anObject, dataSet);
                        break;
                    case BusinessChartReportType.CombinationChart:
                        this.CreateCombinationChart(anObject, dataSet);
                        break;
                    case BusinessChartReportType.SunburstDiagram:
                        this.CreateSunburstDiagramChart(anObject, dataSet);
                        break;
                    case BusinessChartReportType.ScatterChart:
                        this.CreateScatterChart(anObject, dataSet);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors from the executor setup, the None substitution loop or chart drawing are
                // attached to the caption bar as an exception.
                anObject.CaptionBarException = ex;
            }
        }
        /// <summary>
        /// Sets an HTML legend title such as "X-Value : Name / Owner &lt;br&gt;Y-Value : Cost",
        /// using captions from GetColumnCaption. A series line is appended only when at least one
        /// series caption is found.
        /// </summary>
        public void SetLegendTitle(PrideRen.AlfaPresentationBusinessGraphics anObject)
        {
            List<object> xCaption = GetColumnCaption(this.reportDef.XColumns);
            List<object> yCaption = GetColumnCaption(this.reportDef.YColumn);
            List<object> seriesCaption = GetColumnCaption(this.reportDef.SerieColumns);
            anObject.GraphicObject.LegendTitle =
                $"{AlfaCore.Tr.Translate("X-Value")} : {string.Join(" / ", xCaption)} <br>{AlfaCore.Tr.Translate("Y-Value")} : {string.Join(" / ", yCaption)}";
            if (seriesCaption != null && seriesCaption.Count > 0)
            {
                PrideRen.AlfaSvgChartBusinessGraphics graphicObject = anObject.GraphicObject;
                graphicObject.LegendTitle = $"{graphicObject.LegendTitle}<br> {AlfaCore.Tr.Translate("Series")} : {string.Join(" / ", seriesCaption)}";
            }
        }

        /// <summary>
        /// Splits a pipe-separated column list, resolves each name to a visible workbench property,
        /// and collects the translated show names for those properties. Names without a visible
        /// property add nothing, apart from the count column. For example, "Name|Cost" gives the
        /// captions of Name and Cost, in that order.
        /// </summary>
        public List<object> GetColumnCaption(string columnName)
        {
            string[] columns = columnName.Split("|");
            Hashtable dict = new Hashtable();
            List<object> list = new List<object>();
            bool hasCountColumn = false;
            if (columns.Length != 0)
            {
                AlfaQueryPropArray queries = new AlfaQueryPropArray();
                foreach (string column in columns)
                {
                    if (column == AlfaCore.DataWorkbench.DataWorkbenchManager.CHART_COUNT_COLUMN_NAME)
                    {
                        hasCountColumn = true;
                    }
                    // The count column is looked up as well; its caption is added after the loop
                    // through the hasCountColumn flag.
                    var query = this._workbench.GetFirstVisibleProperty(column, null);
                    if (query != null)
                    {
                        queries.Add(query);
                    }
                }
                for (int i = 0; i < queries.Count; i++)
                {
                    AlfaQueryPropArray single = new AlfaQueryPropArray();
                    single.Add(queries[i]);
                    // Each call receives a one-element array, so the values it returns belong to
                    // that single column.
                    dict = _workbench.GetTranslatedShowNames(single);
                    list.AddRange(dict.Cast<DictionaryEntry>().Select(entry => entry.Value));
                }
            }
            // The captions are looked up one column at a time, so they follow the order of the
            // columns in the spec.
            // Re-inserts the count column at its position in the pipe-separated spec, because it
            // has no visible property and GetTranslatedShowNames never sees it; it is HTML-encoded
            // like the other legend text.
            if (hasCountColumn)
                list.Insert(Array.IndexOf(columns, AlfaCore.DataWorkbench.DataWorkbenchManager.CHART_COUNT_COLUMN_NAME), WebUtility.HtmlEncode(AlfaCore.DataWorkbench.DataWorkbenchManager.CHART_COUNT_COLUMN_NAME));
            return list;
        }
    }


}
