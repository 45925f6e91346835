/*
 * Builds and serves a configurable business chart report. CreateView assembles a view definition
 * with a collapsible parameter panel, an Update submit button and a fill-docked business graphics
 * presentation whose OnGetPresentationData method is bound to OnGetBusinessGraphic. On each data
 * request that handler resolves the base artifact, parses the chart definition from the
 * presentation control's XML into the reportDef field on first use and keeps it for later calls,
 * runs the report query, and hands the data set to the one chart builder matching the definition's
 * chart type, which sets the finished graphic on the presentation object. The combination chart
 * path fills _xValueHash before CreateSerie reads it. The translation and query scanning members
 * parse the same XML again on their own, without the cached field.
 */
using QuanoLix;
using AlfaCore;
using QuanoLix.Utilities;
using PrideRen;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SD = System.Drawing;

namespace ITPlanSolution
{

  /// <summary>
  /// CreateView names this type as the view's AssemblyClass. Throughout the chart builders, runtime
  /// checks for BusinessChartDataWorkbench_ReportView switch on row caps, caption notes and that
  /// view's own axis title translation.
  /// </summary>
  [AlfaClass("ViewHandler")]
  public class BusinessChart_ReportView : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
  {
    /// <summary>
    /// One row of combination chart data after extraction. X is already formatted text, so it
    /// serves directly as the category key for grouping and for _xValueHash. Y is null when the
    /// row's Y cell is undefined. The other fields carry per-row styling, navigation and axis
    /// placement, which are later merged per X value and per series.
    /// </summary>
    private class CombinationReportDataItem
    {
      /// <summary>
      /// Formatted category text; two raw values that format to the same text fall into the same
      /// category.
      /// </summary>
      internal string X { get; set; }
      /// <summary>
      /// Null marks an undefined cell rather than zero; CombineDataItemsByXValue counts it as zero
      /// only when several items share an X.
      /// </summary>
      internal double? Y { get; set; }
      internal string Series { get; set; }
      internal AlfaReference Reference { get; set; }
      internal string Color { get; set; }
      internal string View { get; set; }
      internal AlfaCombinationchartSerie.ChartTypes ChartType { get; set; }
      internal AlfaCombinationchartSerie.YAxisType YAxisType { get; set; }
    }

    /// <summary>
    /// Turns data set rows into CombinationReportDataItem objects, using column indexes that
    /// CreateCombinationChart fills in. A negative index means the column is not used, and the
    /// matching field then falls back to an empty string, AlfaReference.Empty, DefaultChartType or
    /// Primary.
    /// </summary>
    private class CombiReportDataItemsProvider
    {
      /// <summary>
      /// Source rows; its column info is also consulted for per-column ValueFormat in
      /// GetFormattedValue.
      /// </summary>
      public AlfaDataSet Ds { get; set; }

      public int XColumnIndex { get; set; }
      public int YColumnIndex { get; set; }
      public int RefColumnIndex { get; set; }
      public int ColorColumnIndex { get; set; }
      public int ViewColumnIndex { get; set; }
      public int ChartTypeColumnIndex { get; set; }
      public int YAxisTypeColumnIndex { get; set; }
      public int SeriesColumnIndex { get; set; }

      /// <summary>
      /// When true, the row's own reference is used and RefColumnIndex is ignored.
      /// </summary>
      public bool UseRowReference { get; set; }
      /// <summary>
      /// When true, the view text is the row reference in string form instead of the view column's
      /// text.
      /// </summary>
      public bool UseRowReferenceForView { get; set; }

      /// <summary>
      /// Format string for DateTime and floating-point X values; empty means short date or N2.
      /// </summary>
      public string XFormat { get; set; }
      /// <summary>
      /// Used when no chart type column is set or its text does not parse. CombineDataItemsByXValue
      /// and CreateSerie also treat this value as "not specified" when they look for the first
      /// explicit chart type.
      /// </summary>
      public AlfaCombinationchartSerie.ChartTypes DefaultChartType { get; set; }

      /// <summary>
      /// Returns null for a row whose X cell is undefined. GetDataItems passes those nulls through
      /// unchanged, and CreateCombinationChart filters them out before any grouping.
      /// </summary>
      private CombinationReportDataItem CreateDataItem(AlfaDataSetRow aRow)
      {
        var xVal = aRow[XColumnIndex];
        if (!xVal.Defined())
          return null;
        // A translated datum is preferred over the raw one, so X categories show the translated
        // text.
        var xValObj = xVal.TranslationDefined() ?
            (object)xVal.TranslatedDatum : xVal.Datum;
        var xStr = GetFormattedXValue(xValObj);

        // An undefined Y stays null instead of becoming 0, so an empty cell can be told apart from
        // a real zero until items are summed.
        var yStr = aRow[YColumnIndex].Defined() ?
            aRow.GetReal(YColumnIndex) : (double?)null;
        // The series text goes through GetFormattedValue and so honours the column's ValueFormat.
        // Color and view are read as plain translated strings.
        var series = GetFormattedValue(aRow, SeriesColumnIndex);
        var color = ColorColumnIndex >= 0 ?
            aRow.GetString(ColorColumnIndex, bGetTranslated: true) : string.Empty;

        // View precedence: the row reference string when UseRowReferenceForView is set, then the
        // view column's translated text, then the empty string.
        var view = UseRowReferenceForView ? aRow.Reference.ToRefString() :
            ViewColumnIndex >= 0 ? aRow.GetString(ViewColumnIndex, bGetTranslated: true) : string.Empty;
        // Reference precedence mirrors the view: the row's reference, then the reference column,
        // then AlfaReference.Empty.
        var reference = UseRowReference ? aRow.Reference :
            (RefColumnIndex >= 0 ? aRow.GetReference(RefColumnIndex) : AlfaReference.Empty);

        // Chart type text is parsed case-insensitively. Enum.TryParse also accepts numeric text
        // and converts it to the underlying enum value. A missing column, or text that matches no
        // name, gives DefaultChartType.
        var chartType = (ChartTypeColumnIndex >= 0 &&
            Enum.TryParse<AlfaCombinationchartSerie.ChartTypes>(aRow.GetString(ChartTypeColumnIndex, true), true, out var ct)) ?
            ct : DefaultChartType;
        var yAxisType = GetYAxisType(aRow);
        return new CombinationReportDataItem
        {
          X = xStr,
          Y = yStr,
          Series = series,
          Color = color,
          View = view,
          Reference = reference,
          ChartType = chartType,
          YAxisType = yAxisType
        };
      }

      /// <summary>
      /// Maps the Y-axis selector cell to Primary or Secondary. A missing column or an undefined
      /// cell gives Primary. Floating-point cells are compared numerically. Any other cell is
      /// handled through its string form, first as an enum name or number and then as a
      /// single-letter shortcut. Whatever is left over falls back to Primary.
      /// </summary>
      private AlfaCombinationchartSerie.YAxisType GetYAxisType( AlfaDataSetRow aRow)
      {
        var result = AlfaCombinationchartSerie.YAxisType.Primary;
        if (YAxisTypeColumnIndex < 0)
          return result;
        var valYAxisType = aRow[YAxisTypeColumnIndex];
        if (!valYAxisType.Defined())
          return result;
        var valYAxisTypeObj = valYAxisType.Datum;
        // Only double or float data take this branch, and they are floored before the comparison.
        // For example, 2.0 and 2.9 select Secondary, while 1.5 and 3.0 stay Primary. Integer-typed
        // data go on to the string handling below.
        if (valYAxisTypeObj is double || valYAxisTypeObj is float)
        {
          var asDouble = Convert.ToDouble(valYAxisTypeObj);
          if (Math.Floor(asDouble) == 2)
            result = AlfaCombinationchartSerie.YAxisType.Secondary;

          return result;
        }

        // Enum.TryParse here ignores case and also accepts numeric text. When it fails, result is
        // overwritten with the enum's default, which is why the code below returns explicit values
        // instead of result.
        var strYAxisType = valYAxisType.ToString();
        // try standard conversion
        if (Enum.TryParse<AlfaCombinationchartSerie.YAxisType>(strYAxisType, true, out result))
          return result;
        // ok, next attempt: single chars:
        if (strYAxisType.Length == 1)
        {
          // Reached only when enum parsing failed. A single character is lower-cased, so an "S" or
          // "s" selects the secondary axis.
          strYAxisType = strYAxisType.ToLowerInvariant();
          if (strYAxisType == "2" || strYAxisType == "s")
            return AlfaCombinationchartSerie.YAxisType.Secondary;
        }
        return AlfaCombinationchartSerie.YAxisType.Primary;
      }

      /// <summary>
      /// Produces the X category text. Null becomes empty and strings pass through. DateTime and
      /// double or float values use XFormat, with defaults when it is empty or invalid. Anything
      /// else uses ToString. Formatting follows the current culture; for example, 1234.5 without
      /// XFormat gives "1,234.50" under an English culture.
      /// </summary>
      private string GetFormattedXValue(object aVal)
      {
        if (aVal == null)
          return string.Empty;

        if (aVal is string)
          return (string)aVal;

        if (aVal is DateTime)
        {
          var d = (DateTime)aVal;
          if (string.IsNullOrEmpty(XFormat))
            return d.ToShortDateString();
          // A custom format string that .NET rejects throws FormatException. The catch falls back
          // to the short date, so the row still gets a category.
          try
          {
            return d.ToString(XFormat);
          }
          catch (Exception)
          {
            return d.ToShortDateString();
          }
        }

        if (aVal is double || aVal is float)
        {
          var d = Convert.ToDouble(aVal);
          // Without XFormat, numbers use two decimals; with XFormat "F1", 3.14159 becomes "3.1".
          if (string.IsNullOrEmpty(XFormat))
            return d.ToString("N2");
          try
          {
            return d.ToString(XFormat);
          }
          catch (Exception)
          {
            return d.ToString("N2");
          }
        }

        return aVal.ToString();
      }

      /// <summary>
      /// Formats a cell as series text. An undefined cell gives the empty string. If the data set
      /// column has a ValueFormat, DateTime and floating-point data are formatted with it. All
      /// other cases end at the translated string form of the cell.
      /// </summary>
      private string GetFormattedValue(AlfaDataSetRow aRow, int iCol)
      {
        var val = aRow[iCol];
        if (!val.Defined())
          return string.Empty;

        // Ds.Info may be null; the null-conditional then skips the format branch entirely.
        var dsCol = Ds.Info?.FindColumnByIndex(iCol);
        if (dsCol != null && !dsCol.ValueFormat.IsEmptyOrNull())
        {
          if (val.Datum is DateTime)
          {
            var dt = (DateTime)val.Datum;
            // If the column format is rejected, the fallback is chosen by the value type. A type
            // that is none of Date, Time or DateTime falls through the catch, skips the numeric
            // branch and ends at the translated string.
            try
            {
              return dt.ToString(dsCol.ValueFormat);
            }
            catch (Exception)
            {
              if (val.Type == AlfaValueType.Date)
                return dt.ToShortDateString();
              if (val.Type == AlfaValueType.Time)
                return dt.ToLongTimeString();
              if (val.Type == AlfaValueType.DateTime)
                return dt.ToShortDateString() + " " + dt.ToLongTimeString();
            }
          }

          // Numbers whose format is rejected fall back to two decimals, as in the X formatting.
          if (val.Datum is double || val.Datum is float)
          {
            var db = Convert.ToDouble(val.Datum);
            try
            {
              return db.ToString(dsCol.ValueFormat);
            }
            catch (Exception)
            {
              return db.ToString("N2");
            }
          }
        }

        return val.ToTranslatedString();
      }

      /// <summary>
      /// A null or empty data set yields an empty sequence. Otherwise the result is lazy: rows are
      /// converted only when the caller enumerates it, and undefined-X rows appear as null entries.
      /// </summary>
      public IEnumerable<CombinationReportDataItem> GetDataItems()
      {
        if (Ds == null || Ds.Count == 0)
          return Enumerable.Empty<CombinationReportDataItem>();

        return Ds.Rows.Enumerate().Select(CreateDataItem);
      }
    }

    /// <summary>
    /// Fills a scatter graphic from a data set in a single pass over the rows. Rows are grouped
    /// into series by the series column's text. A series keeps the first non-empty color seen for
    /// it and switches its regression line on as soon as any of its rows asks for one. Each row
    /// also yields one point item.
    /// </summary>
    private class ScatterChartItemDataProvider
    {
      private readonly AlfaDataSet _ds;

      /// <summary>
      /// -1 marks a column that is not configured; every use below checks for a non-negative index,
      /// so a lookup that returns a negative index is handled the same way.
      /// </summary>
      private int xColIndex = -1;
      private int yColIndex = -1;
      private int refColIndex = -1;
      private int seriesColIndex = -1;
      private int seriesColorColIndex = -1;
      private int viewColIndex = -1;
      private int showSeriesRegrLineColIndex = -1;

      /// <summary>
      /// True when RefColumn is the literal "Row Reference", in which case the row's own reference
      /// is used instead of a column.
      /// </summary>
      private bool bRefFromRowRef = false;

      /// <summary>
      /// Private, so GetScatterChartData is the only way to create and run the provider.
      /// </summary>
      private ScatterChartItemDataProvider(BusinessChartReportDef aReportDef, AlfaDataSet aDataSet)
      {
        _ds = aDataSet;
        xColIndex = QuanoLix.Utilities.StringExtensions.HasContent(aReportDef.XColumns) ? _ds.GetColIndex(aReportDef.XColumns) : -1;
        yColIndex = QuanoLix.Utilities.StringExtensions.HasContent(aReportDef.YColumn) ? _ds.GetColIndex(aReportDef.YColumn) : -1;
        // The comparison is exact and case-sensitive; any other spelling is looked up as a column
        // name.
        bRefFromRowRef = "Row Reference".Equals(aReportDef.RefColumn);
        refColIndex = bRefFromRowRef || aReportDef.RefColumn.IsEmptyOrNull() ? -1 : _ds.GetColIndex(aReportDef.RefColumn);
        seriesColIndex = QuanoLix.Utilities.StringExtensions.HasContent(aReportDef.SerieColumns) ? _ds.GetColIndex(aReportDef.SerieColumns) : -1;
        viewColIndex = QuanoLix.Utilities.StringExtensions.HasContent(aReportDef.ViewColumn) ? _ds.GetColIndex(aReportDef.ViewColumn) : -1;
        seriesColorColIndex = QuanoLix.Utilities.StringExtensions.HasContent(aReportDef.ColorColumn) ? _ds.GetColIndex(aReportDef.ColorColumn) : -1;
        showSeriesRegrLineColIndex = QuanoLix.Utilities.StringExtensions.HasContent(aReportDef.ScatterChartSeriesShowRegressionLineColumn) ? _ds.GetColIndex(aReportDef.ScatterChartSeriesShowRegressionLineColumn) : -1;
      }

      /// <summary>
      /// Without a series column, every row returns the empty string and lands in one series with
      /// an empty name.
      /// </summary>
      private string GetSeriesName(AlfaDataSetRow aRow)
      {
        if (seriesColIndex >= 0)
          return aRow.GetString(seriesColIndex);
        return string.Empty;
      }

      /// <summary>
      /// Missing X or Y columns give double.MinValue coordinates. The item is only kept by
      /// FillGraphicData when its IsEmpty is false. The reference comes from the row when
      /// bRefFromRowRef is set, otherwise from the reference column if one exists.
      /// </summary>
      private AlfaScatterChartBusinessGraphic.AlfaScatterChartBusinessGraphicItem CreateItem(AlfaDataSetRow aRow)
      {
        var item = new AlfaScatterChartBusinessGraphic.AlfaScatterChartBusinessGraphicItem
        {
          X = xColIndex >= 0 ? aRow.GetReal(xColIndex) : double.MinValue,
          Y = yColIndex >= 0 ? aRow.GetReal(yColIndex) : double.MinValue,
          View = (viewColIndex >= 0) ? aRow.GetString(viewColIndex) : string.Empty
        };

        if (bRefFromRowRef)
          item.Reference = aRow.Reference;
        else if (refColIndex >= 0)
          item.Reference = aRow.GetReference(refColIndex);

        return item;
      }

      /// <summary>
      /// New series are added to aGraphic.Series the first time their name appears, so the series
      /// order follows first appearance in the rows. For example, rows A, B, A produce the series
      /// [A, B], with A holding two points. The dictionary only finds series already created during
      /// this call.
      /// </summary>
      private void FillGraphicData(AlfaScatterChartBusinessGraphic aGraphic)
      {
        var dicSeries = new Dictionary<string, AlfaScatterChartBusinessGraphic.AlfaScatterChardDataSeries>();
        // create series:
        foreach (var row in _ds.Rows.Enumerate())
        {
          var s = GetSeriesName(row);
          if (!dicSeries.TryGetValue(s, out var serie))
          {
            serie = new AlfaScatterChartBusinessGraphic.AlfaScatterChardDataSeries { SeriesName = s };
            dicSeries.Add(s, serie);
            aGraphic.Series.Add(serie);
          }

          // Only the first non-empty color is kept, because once SeriesColor is set this check
          // skips later rows of the same series.
          if (seriesColorColIndex >= 0 && serie.SeriesColor == SD.Color.Empty)
          {
            var c = row.GetColorValueSafe(seriesColorColIndex);
            if (c != SD.Color.Empty)
              serie.SeriesColor = c;
          }

          // The flag is never cleared once set, so a single row with a true value turns the
          // regression line on for the whole series.
          if ((showSeriesRegrLineColIndex >= 0) && !serie.ShowRegressionLine &&
            row.GetBool(showSeriesRegrLineColIndex))
            serie.ShowRegressionLine = true;

          var item = CreateItem(row);
          if (!item.IsEmpty)
            serie.Items.Add(item);               
        }       
      }

      /// <summary>
      /// Static entry point: constructs the provider from the definition's column names and fills
      /// the given graphic.
      /// </summary>
      internal static void GetScatterChartData( BusinessChartReportDef aReportDef, AlfaDataSet aDataSet,
        AlfaScatterChartBusinessGraphic aGraphic)
      {
        var dataProvider = new ScatterChartItemDataProvider(aReportDef, aDataSet);
        dataProvider.FillGraphicData(aGraphic);
      }          
    }

    /// <summary>
    /// Parsed chart definition. It is created on the first OnGetBusinessGraphic call and reused
    /// afterwards. The pie, doughnut, multi-level pie and waterfall cases overwrite its
    /// SerieColumns in place, so that change stays on this instance for later requests.
    /// </summary>
    protected BusinessChartReportDef reportDef;
    /// <summary>
    /// Maps each combination chart X category to its position on the X axis. CreateCombinationChart
    /// writes it before grouping, and CreateSerie reads it, so series cannot be built before the
    /// hash exists.
    /// </summary>
    private IDictionary<string, int> _xValueHash;
    /// <summary>
    /// Reference passed to the report query. It is set again on every data request from the context
    /// selector, or from the master reference when that is not empty.
    /// </summary>
    private AlfaReference baseArtifact = AlfaReference.Empty;

    public BusinessChart_ReportView() { }

    /// <summary>
    /// Static factory that builds the report's view definition and stores it in aReport.ViewDef.
    /// The method names registered here (OnEnterView, OnClickSubmit, OnGetBusinessGraphic) are the
    /// hooks the view definition exposes. The presentation control's Source must match the
    /// presentation object's name, "PO".
    /// </summary>
    public static new void CreateView(AlfaModelSource ms, AlfaReport aReport)
    {
      ITMapDef.CreateMapDef(ms.Context);

      var viewDef = new AlfaViewDef();
      viewDef.CanCreateBookmark = true;
      viewDef.OwnerTag = aReport;
      // The view name embeds the report's instance id; for example, id 42 gives "Report_42".
      viewDef.Name = "Report_" + aReport.InstanceId;
      viewDef.Caption = Tr.TranslateMM(aReport.Caption);
      viewDef.SaveContext = true;
      viewDef.Type = AlfaViewDef.Types.GraphicView;
      viewDef.DesignType = AlfaViewDef.DesignTypes.Undefined;
      viewDef.Accessibility = AlfaAccessibility.Public;
      viewDef.AssemblyName = "ITPlan";
      viewDef.AssemblyClass = "ITPlanSolution.BusinessChart_ReportView";

      // Methods
      AlfaMethod am = new AlfaMethod("OnEnterView", "OnEnterView");
      viewDef.Methods.Add(am);

      // CONTROLS
      AlfaControlDef cd = new AlfaControlDef();

      // TOP BAR
      cd.Name = "ParametersPanel";
      cd.Collapsable = true;
      cd.Type = "Panel";
      cd.Dock = "Top";
      cd.Height = 87;
      cd.TabIndex = 0;
      viewDef.Controls.Add(cd);

      AlfaControlDef subCD;
      // Submit button
      subCD = new AlfaControlDef();
      subCD.Name = "SubmitButton";
      subCD.Type = "Button";
      subCD.DefaultButton = true;
      subCD.Height = 20;
      subCD.Width = 100;
      subCD.Caption = "Update";
      subCD.Submit = true;
      subCD.Left = 10;
      subCD.Top = 4;
      subCD.TabIndex = 0;
      // The button's OnButtonClick event is bound to OnClickSubmit. Together with Submit and
      // RefreshOnSubmit on the presentation control, a submit is set up to refresh the chart.
      subCD.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
      cd.Controls.Add(subCD);

      // PRESENTATION

      subCD = new AlfaControlDef();
      subCD.Name = "BusinessGraphic";
      subCD.Type = "Presentation";
      subCD.SubType = "BusinessGraphics";
      subCD.Dock = "Fill";
      subCD.RefreshOnSubmit = true;
      // Must equal the Name of the AlfaPresentationDef added below, or the control would not match
      // its presentation object.
      subCD.Source = "PO";
      subCD.TabIndex = 1;
      // OnGetPresentationData is answered by OnGetBusinessGraphic, the single entry point for
      // every chart type.
      am = new AlfaMethod("OnGetBusinessGraphic", "OnGetPresentationData");
      subCD.Methods.Add(am);
      viewDef.Controls.Add(subCD);

      AlfaPresentationDef poDef = new AlfaPresentationDef();
      poDef.Name = "PO";
      poDef.HasToolBar = true;
      poDef.HasEditButton = false;
      poDef.HasExportButton = true;
      poDef.HasNavigateButton = true;
      viewDef.PresentationObjects.Add(poDef);

      // publication control
      if (aReport.PublicationDefs.Count > 0)
      {
        // Publication controls are inserted only when the report has publication definitions, and
        // they are passed the presentation control.
        aReport.InsertPublicationControl(viewDef, subCD);
      }

      // The view definition is only attached at the end, after all controls and presentation
      // objects are in place.
      aReport.ViewDef = viewDef;
    }

    /// <summary>
    /// Parses the definition only for a business graphics presentation control with non-blank XML.
    /// In every other case reportDef stays null, and OnGetBusinessGraphic then reports that the
    /// definition does not exist.
    /// </summary>
    private void CreateReportDef(AlfaControl aCtrl)
    {
      var ctrlDef = aCtrl.ControlDef;
      if (ctrlDef.Type == "Presentation" &&
        ctrlDef.SubType == "BusinessGraphics" &&
          !string.IsNullOrWhiteSpace(ctrlDef.XmlDef))
      {
        reportDef = new BusinessChartReportDef();
        reportDef.ReadXml(ctrlDef.XmlDef);
      }
    }

    /// <summary>
    /// Presentation data callback. The order matters: resolve the base artifact, return silently
    /// when the report applies to a class but no artifact is known, build and check the definition,
    /// run the query, then dispatch by chart type. Definition problems become a warning caption.
    /// Errors while querying or drawing are attached as the caption exception instead of
    /// propagating.
    /// </summary>
    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public virtual void OnGetBusinessGraphic(AlfaPresentationBusinessGraphics anObject)
    {
      // Nothing is produced while bExecute is false; the caption and graphic are left as they are.
      if (!bExecute)
        return;

      // The master reference, when not empty, takes precedence over the context selector value.
      baseArtifact = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
      AlfaReference masterRef = anObject.MasterReference;
      if (!masterRef.IsEmpty)
        baseArtifact = masterRef;

      wj = (AlfaReport)anObject.View.ViewDef.OwnerTag;

      // A report bound to a class needs an artifact; without one the method returns before the
      // caption is cleared, and no message is shown.
      if (!string.IsNullOrEmpty(wj.ApplyToClass) && baseArtifact.IsEmpty)
        return;

      // The caption is cleared here because the workbench row-cap notes are appended to it with
      // +=.
      anObject.CaptionBarString = "";

      // Lazy parse; after the first successful call, later calls reuse the same definition object.
      if (reportDef == null)
        CreateReportDef(anObject.Control);

      try
      {
        if (reportDef == null)
          throw new AlfaSolutionException(SolTr.Translate("The report definition does not exist."));

        // Any exception from Check, like the missing definition, is shown as a warning caption and
        // stops the request.
        reportDef.Check(Cntx);
      }
      catch (Exception exc)
      {
        anObject.CaptionBarString = exc.Message;
        anObject.CaptionBarType = CaptionBarType.Warning;
        return;
      }

      try
      {
        // The executor runs with the Report restricted user type and copies the search manager's
        // auto-wildcard setting.
        var executor = new CustomReportExecutor(Cntx.ModelSource, AlfaDbRestrictedUserType.Report, GetReport(anObject))
        {
          AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard
        };
        // An empty result returns without assigning a graphic.
        var ds = executor.ExecuteQuery(anObject, reportDef.Query, reportDef.QueryInstructions, baseArtifact, AlfaReference.Empty);
        if (AlfaDataSet.IsNullOrEmpty(ds))
          return;

        // Any chart type not listed here leaves the graphic unset without a message.
        switch (reportDef.BusinessGraphicType)
        {
          case BusinessChartReportType.LineChart:
          case BusinessChartReportType.SplineChart:
            CreateLineChart(anObject, ds);
            break;
          case BusinessChartReportType.AreaChart:
          case BusinessChartReportType.SplineAreaChart:
            CreateAreaChart(anObject, ds);
            break;
          case BusinessChartReportType.BarChart:
            CreateBarChart(anObject, ds);
            break;
          case BusinessChartReportType.DoughnutChart:
            // SerieColumns is cleared on the cached definition before the builder constructs its
            // BG_Object from it.
            reportDef.SerieColumns = "";
            CreateDoughnutChart(anObject, ds);
            break;
          case BusinessChartReportType.PieChart:
            reportDef.SerieColumns = "";
            CreatePieChart(anObject, ds);
            break;
          case BusinessChartReportType.MultiLevelPieChart:
            reportDef.SerieColumns = "";
            CreateMultiLevelPieChart(anObject, ds);
            break;
          case BusinessChartReportType.WaterFallChart:
            reportDef.SerieColumns = "";
            CreateWaterfallChart(anObject, ds);
            break;
          case BusinessChartReportType.RadarChart:
            CreateRadarChart(anObject, ds, false);
            break;
          case BusinessChartReportType.RadarChartLine:
            CreateRadarChart(anObject, ds, true);
            break;
          case BusinessChartReportType.PolarChart:
            CreatePolarChart(anObject, ds);
            break;
          case BusinessChartReportType.CombinationChart:
            CreateCombinationChart(anObject, ds);
            break;
          case BusinessChartReportType.SunburstDiagram:
            CreateSunburstDiagramChart(anObject, ds);
            break;
          case BusinessChartReportType.ScatterChart:
            CreateScatterChart(anObject, ds);
            break;
        }
      }
      catch (Exception exc)
      {
        // Failures in any chart builder, including the sunburst column check, end up here.
        anObject.CaptionBarException = exc;
      }
    }

    /// <summary>
    /// Pipeline: resolve columns, extract one item per row, drop rows with an undefined X,
    /// optionally sort by X text, build the distinct X sequence and _xValueHash, group by series,
    /// and build one series per group. Missing the first X column, the Y column or the first series
    /// column ends the method without a graphic.
    /// </summary>
    protected void CreateCombinationChart(AlfaPresentationBusinessGraphics anObject, AlfaDataSet aDs)
    {
      if (aDs == null || aDs.Count == 0)
        return;

      // Only the first of several '|'-separated X columns is used; "Month|Region" uses Month.
      var xValueColumn = reportDef.XColumns.Split('|').FirstOrDefault();
      var xCol = aDs.GetColIndex(xValueColumn);
      if (xCol < 0)
        return;
      var yCol = aDs.GetColIndex(reportDef.YColumn);
      if (yCol < 0)
        return;
      // Unlike the other chart types, a series column is required here, and again only its first
      // entry is used.
      var seriesValueColumn = reportDef.SerieColumns.Split('|').FirstOrDefault();
      var seriesCol = aDs.GetColIndex(seriesValueColumn);
      if (seriesCol < 0)
        return;

      var itemsProvider = new CombiReportDataItemsProvider
      {
        Ds = aDs,
        XColumnIndex = xCol,
        YColumnIndex = yCol,
        SeriesColumnIndex = seriesCol,
        ColorColumnIndex = aDs.GetColIndex(reportDef.ColorColumn),
        ViewColumnIndex = aDs.GetColIndex(reportDef.ViewColumn),
        ChartTypeColumnIndex = aDs.GetColIndex(reportDef.ChartTypeColumn),
        YAxisTypeColumnIndex = aDs.GetColIndex(reportDef.YAxisSelectorColumn),
        XFormat = reportDef.XFormat,
        DefaultChartType = reportDef.DefaultChartType
      };

      // The literal "Row Reference" makes every item use its row's own reference instead of a
      // reference column.
      if (reportDef.RefColumn.Equals("Row Reference"))
      {
        itemsProvider.UseRowReference = true;
        itemsProvider.RefColumnIndex = -1;
      }
      else
      {
        itemsProvider.UseRowReference = false;
        itemsProvider.RefColumnIndex = aDs.GetColIndex(reportDef.RefColumn);
      }

      // Both branches overwrite the ViewColumnIndex set in the initializer, so this block decides
      // the final view source.
      if (reportDef.ViewColumn.Equals("Row Reference"))
      {
        itemsProvider.UseRowReferenceForView = true;
        itemsProvider.ViewColumnIndex = -1;
      }
      else
      {
        itemsProvider.UseRowReferenceForView = false;
        itemsProvider.ViewColumnIndex = aDs.GetColIndex(reportDef.ViewColumn);
      }

      // Filtering nulls removes exactly the rows whose X cell was undefined.
      var dataItems = itemsProvider.GetDataItems()
        .Where(di => di != null);

      IEnumerable<CombinationReportDataItem> excatCurrentOrderedItems;
      // With DefaultSorting off, data set order is kept. With it on, items are ordered by their X
      // text using the default string comparison, so numbers sort as text: "10", "2", "9". ToArray
      // materializes the sequence once, so the X sequence and the grouping see the same order.
      if (!reportDef.DefaultSorting)
        excatCurrentOrderedItems = dataItems.ToArray();
      else
        excatCurrentOrderedItems = dataItems.OrderBy(di => di.X).ToArray();

      if (excatCurrentOrderedItems.Any(di=>di == null))
        throw new AlfaSolutionException(SolTr.Translate("di null"));
      IList<string> xValueSequence;
      // X order is first appearance in the item list, and each text gets its index once. For
      // example, A, B, A, C gives the sequence [A, B, C] with A=0, B=1, C=2.
      CreateXValuesSequenceAndHash(excatCurrentOrderedItems.Select(di=>di.X), out xValueSequence,
            out _xValueHash);

      // GroupBy keeps the order in which each series first appears, so series order follows the
      // data too.
      var series = excatCurrentOrderedItems.GroupBy(di => di.Series)
          .Select(g=>CreateSerie(g.Key, g))
          .ToArray();
      // No series means there were no items left after filtering; nothing is drawn.
      if (!series.Any())
        return;

      var businessChart = new AlfaCombinationchartBusinessGraphic
      {
        Series = series,
        XAxis = xValueSequence,
        ChartAppearance = reportDef.ChartAppearance,
        Decimals = reportDef.Decimals,
        Height = reportDef.Height,
        Width = reportDef.Width,
        YAxisMaxValue = reportDef.YAxisMaxValue,
        YAxisMinValue = reportDef.YAxisMinValue,
        SecondaryYAxisMinValue = reportDef.Y2AxisMinValue,
        SecondaryYAxisMaxValue = reportDef.Y2AxisMaxValue,       
        Header = Tr.TranslateMM(reportDef.Title),
        EnableNavigation = !reportDef.ViewColumn.IsEmptyOrNull(),
        LabelOrientation = reportDef.LabelOrientation,
        NumberPrefix = reportDef.NumberPrefix,
        NumberSuffix = reportDef.NumberSuffix,
        ShowLegend = reportDef.ShowLegend,
        ShowTooltip = reportDef.ShowTooltip,
        ShowSecondaryYAxis = reportDef.ShowSecondaryYAxis,
        XAxisTitle = Tr.TranslateMM(reportDef.XTitle),
        Stacked = reportDef.Stacked,
        WriteValues = !reportDef.HideValueLabels,
        PrimaryYAxisTitle = Tr.TranslateMM(reportDef.YTitle),
        SecondaryYAxisTitle = Tr.TranslateMM(reportDef.Y2AxisTitle),
        SecondaryAxisNumberPrefix = reportDef.Y2AxisNumberPrefix,
        Bar3DColoring = reportDef.UseBar3DColoring
      };

      //in Data Workbench, object title and axis title have been wrongly translated.
      if (this is BusinessChartDataWorkbench_ReportView dwb)
      {
        // The workbench view replaces the three axis titles with its own attribute name
        // translation, overriding the values set in the initializer.
        businessChart.PrimaryYAxisTitle = dwb.TranslateGenericAttributeName(reportDef.YTitle);
        businessChart.SecondaryYAxisTitle = dwb.TranslateGenericAttributeName(reportDef.Y2AxisTitle);
        businessChart.XAxisTitle = dwb.TranslateGenericAttributeName(reportDef.XTitle);
      }

      // The value tag color only changes the style when the definition's color is not Color.Empty.
      SetValueTagColor(businessChart, reportDef.ValueTagColor);

      // The double-axes descriptor gets the shared canvas and axis settings plus the secondary
      // axis color and thickness.
      var plotAppearance = new AlfaSvgChartBusinessGraphics.DoubleYAxesAndPlotAppearanceDescr();
      SetAxesAndPlotAppearance(plotAppearance);
      plotAppearance.Y2AxisColor = reportDef.Y2AxisColor;
      plotAppearance.Y2AxisThickness = reportDef.Y2AxisThickness;
      businessChart.DoubleYAxesAndPlotAppearance = plotAppearance;

      anObject.GraphicObject = businessChart;
      return;
    }

    /// <summary>
    /// Builds a line or spline chart from BG_Object's series and X values. For the workbench view,
    /// the rows used are capped at BusinessChartMaxRecordCount, and a note is appended to the
    /// caption when the cap applies. Other views pass null and 0 to CreateData. The axis range is
    /// then widened to cover the data.
    /// </summary>
    protected void CreateLineChart(AlfaPresentationBusinessGraphics anObject, AlfaDataSet ds)
    {
      BG_Object bgObject = new BG_Object(anObject.ModelSource, reportDef);
      if (this is BusinessChartDataWorkbench_ReportView)
      {
        // rowsToHeck is the smaller of the row count and the cap: 500 rows with a cap of 200 gives
        // 200, and the caption says first 200 entries. With a cap of 0 it becomes 0, and the
        // message shows the full row count instead.
        var rowsToHeck = ds.Count > bgObject.BusinessChartMaxRecordCount ?
          bgObject.BusinessChartMaxRecordCount : ds.Count;
        if (ds.Count > bgObject.BusinessChartMaxRecordCount)
        {
          anObject.CaptionBarString += SetCaptionMessage(rowsToHeck > 0 ? rowsToHeck : ds.Count, reportDef.XColumns);
        }
        bgObject.CreateData(ds, (this as BusinessChartDataWorkbench_ReportView).GetDataWorkbenchVisibleProps(),
          rowsToHeck);
      }
      else
        bgObject.CreateData(ds, null, 0);

      if (bgObject.Series.Count == 0)
        return;

      var lineChart = new AlfaLinechartGraphic();
      var appearance = new AlfaSvgChartBusinessGraphics.AxesAndPlotAppearanceDescr();
      SetAxesAndPlotAppearance(appearance);
      // A pure white canvas is replaced by the theme's primary background CSS variable; any other
      // color is written as HTML color text.
      lineChart.ThemeBasedBackgroundColor = reportDef.CanvasBackgroundColor == SD.Color.White ? "var(--alfa-background-color-primary);" : SD.ColorTranslator.ToHtml(reportDef.CanvasBackgroundColor);

      lineChart.AxesAndPlotAppearance = appearance;
      
      for (int i = 0; i < bgObject.XValues.Count; i++)
        lineChart.LinechartData.XAxis.Add(bgObject.XValues[i].Image);

      // With a single series each point is labelled with its X text; with several series the item
      // texts stay empty.
      bool bMoreThanOneSerie = bgObject.Series.Count > 1;
      for (int i = 0; i < bgObject.Series.Count; i++)
      {
        int valuesCount = bgObject.Series[i].Values.Length;
        AlfaLineChartSerie serie = new AlfaLineChartSerie(bgObject.Series[i].Name, valuesCount);
        // A series color that does not parse leaves the series at its default color.
        try
        {
          serie.Color = SD.ColorTranslator.FromHtml(bgObject.Series[i].Color);
        }
        catch { }
        serie.View = bgObject.Series[i].View;
        lineChart.LinechartData.Series.Add(serie);
        serie.Reference = bgObject.Series[i].Reference;

        for (int j = 0; j < valuesCount; j++)
        {
          // The cast unboxes Datum directly, so each series value must hold a boxed double here;
          // any other boxed type would throw and surface as the caption exception.
          var item = new AlfaLinechartItem((double)bgObject.Series[i].Values[j].Datum);
          item.Reference = bgObject.Series[i].Values[j].Reference;
          item.View = bgObject.Series[i].Values[j].View;

          item.Text = !bMoreThanOneSerie ? // cant show multiple texts, only the title for the serie
            bgObject.XValues[j].Image : string.Empty;

          serie.Items.Add(item);
        }
      }

      // Collects every value across all series to compare against the configured axis limits.
      List<double> values = new List<double>();
      for (int i = 0; i < bgObject.Series.Count; i++)
      {
        for (int j = 0; j < bgObject.Series[i].Values.Count(); j++)
          values.Add(bgObject.Series[i].Values[j].ToDoubleDatum());
      }

      // Minimum: the data minimum if the configured minimum is at or below it, otherwise 0. For
      // example, configured -5 with data from 3 to 40 gives 3, and configured 10 gives 0.
      if (reportDef.YAxisMinValue <= values.Min())
        lineChart.MinValue = values.Min();
      else
        lineChart.MinValue = 0;
      // Maximum: the data maximum if it exceeds the configured maximum, otherwise the configured
      // one. For example, configured 100 with a data maximum of 40 gives 100.
      if (reportDef.YAxisMaxValue < values.Max())
        lineChart.MaxValue = values.Max();
      else
        lineChart.MaxValue = reportDef.YAxisMaxValue;

      lineChart.Header = Tr.TranslateMM(reportDef.Title);
      lineChart.XAxisName = Tr.TranslateMM(reportDef.XTitle);
      lineChart.YAxisName = Tr.TranslateMM(reportDef.YTitle);

      //in Data Workbench, object title and axis title have been wrongly translated.
      if (this is BusinessChartDataWorkbench_ReportView dwb)
      {
        lineChart.YAxisName = dwb.TranslateGenericAttributeName(reportDef.YTitle);
        lineChart.XAxisName = dwb.TranslateGenericAttributeName(reportDef.XTitle);
      }

      lineChart.Width = reportDef.Width;
      lineChart.Height = reportDef.Height;
      lineChart.WriteValues = !reportDef.HideValueLabels;
      lineChart.LabelOrientation = reportDef.LabelOrientation;

      SetValueTagColor(lineChart, reportDef.ValueTagColor);
      // The configured limits are also applied as separate axis properties, skipping any that hold
      // the double.MinValue unset marker.
      SetYAxisMinMax(lineChart, reportDef);
      SetCommonAttributes(lineChart, reportDef);

      // Spline drawing is enabled only for the SplineChart type.
      lineChart.Spline = reportDef.BusinessGraphicType == BusinessChartReportType.SplineChart;
      anObject.GraphicObject = lineChart;
    }

    /// <summary>
    /// Copies canvas, plot border and axis color and thickness settings from the definition. Line
    /// (and therefore area), bar, combination and scatter charts use it.
    /// </summary>
    protected void SetAxesAndPlotAppearance(AlfaSvgChartBusinessGraphics.AxesAndPlotAppearanceDescr app)
    {
      app.CanvasBackgroundColor = reportDef.CanvasBackgroundColor;
      app.CanvasBackgroundOpacity = reportDef.CanvasBackgroundOpacity;
      app.PlotBorderColor = reportDef.PlotBorderColor;
      app.PlotBorderThickness = reportDef.PlotBorderThickness;
      app.XAxisColor = reportDef.XAxisColor;
      app.XAxisThickness = reportDef.XAxisThickness;
      app.Y1AxisColor = reportDef.Y1AxisColor;
      app.Y1AxisThickness = reportDef.Y1AxisThickness;
    }

    /// <summary>
    /// Reuses the line builder and then turns its result into an area chart. If the line builder
    /// set no graphic, nothing more happens. Stacking and spline come from the definition, and
    /// spline is enabled only for SplineAreaChart.
    /// </summary>
    protected void CreateAreaChart(AlfaPresentationBusinessGraphics anObject, AlfaDataSet ds)
    {
      BusinessChart_ReportView current = this;

      current.CreateLineChart(anObject, ds);
      // The cast assumes the line builder is the only one that set GraphicObject during this call.
      if (anObject.GraphicObject != null)
      {
        var areaChart = anObject.GraphicObject as AlfaLinechartGraphic;
        areaChart.SubType = AlfaLinechartGraphic.ChartSubType.Area;
        areaChart.Stacked = reportDef.Stacked;
        areaChart.Spline = reportDef.BusinessGraphicType == BusinessChartReportType.SplineAreaChart;
      }
    }

    /// <summary>
    /// Builds one waterfall item per row directly from the data set, without CreateData. A row is
    /// skipped when its Y reads as double.MinValue, which is also the value used when there is no Y
    /// column. A row is also skipped when an X column exists but its cell is undefined.
    /// </summary>
    protected void CreateWaterfallChart(AlfaPresentationBusinessGraphics anObject, AlfaDataSet ds)
    {

      BG_Object bgObject = new BG_Object(anObject.ModelSource, reportDef);

      // Column positions for Y, X, reference, color, view and sum come from BG_Object's lookup,
      // and -1 marks an absent column.
      BG_Object.BG_ColumnInfo colInfo = bgObject.GetColumnInfo(ds);
      WaterfallchartGraphics waterFallChart = new WaterfallchartGraphics();

      for (int i = 0; i < ds.Count; i++)
      {
        var currDsRow = ds[i];
        double dValue = double.MinValue;

        if (colInfo.YCol != -1)
          dValue = currDsRow.GetReal(colInfo.YCol);

        if (dValue != double.MinValue)
        {
          var item = new WaterfallchartItem(dValue);

          if (colInfo.XCol != -1)
          {
            var xValue = currDsRow[colInfo.XCol];
            if (!xValue.Defined())
              continue;

            // String X cells use their translated text; other types go through BG_Object's X
            // formatting.
            if (xValue is AlfaStrValue)
              item.Text = xValue.ToTranslatedString();
            else
              item.Text = bgObject.GetXFormattedValue(xValue.Datum);
          }

          if (colInfo.RefCol != -1)
            item.Reference = currDsRow.GetReference(colInfo.RefCol);

          // The "Row Reference" literal takes precedence; otherwise the reference column is used
          // when present.
          if (reportDef.RefColumn.Equals("Row Reference"))
            item.Reference = currDsRow.Reference;
          else if (colInfo.RefCol != -1)
            item.Reference = currDsRow.GetReference(colInfo.RefCol);

          // Color comes from the color column when one exists. Otherwise a data workbench
          // definition may supply a color keyed by the item's text, and anything else keeps the
          // default.
          if (colInfo.ColorCol != -1)
            item.Color = AlfaColorTranslator.FromHtml(currDsRow.GetString(colInfo.ColorCol, bGetTranslated: true));
          else if (reportDef is BusinessChartDataWorkbenchReportDef dwr)
          {
            var c = dwr.GetEnumBasedColor(item.Text);
            if (!string.IsNullOrEmpty(c))
              item.Color = AlfaColorTranslator.FromHtml(c);
          }

          if (colInfo.ViewCol != -1)
            item.View = currDsRow.GetString(colInfo.ViewCol, bGetTranslated: true);

          // The sum column's text is upper-cased invariantly into the item's SubType, so "total"
          // and "Total" give the same subtype.
          if (colInfo.SumCol != -1)
            item.SubType = currDsRow.GetString(colInfo.SumCol, bGetTranslated: true).ToUpperInvariant();

          waterFallChart.ChartData.Add(item);
        }
      }

      waterFallChart.Header = Tr.TranslateMM(reportDef.Title);
      waterFallChart.Width = reportDef.Width;
      waterFallChart.Height = reportDef.Height;
      waterFallChart.WriteValues = !reportDef.HideValueLabels;
      waterFallChart.ShowConnectors = reportDef.ShowConnectors;
      waterFallChart.ConnectorColor = reportDef.ConnectorColor;
      waterFallChart.PositiveColor = reportDef.PositiveColor;
      waterFallChart.NegativeColor = reportDef.NegativeColor;
      waterFallChart.XAxisName = Tr.TranslateMM(reportDef.XTitle);
      waterFallChart.YAxisName = Tr.TranslateMM(reportDef.YTitle);

      //in Data Workbench, object title and axis title have been wrongly translated.
      if (this is BusinessChartDataWorkbench_ReportView dwb)
      {
        waterFallChart.YAxisName = dwb.TranslateGenericAttributeName(reportDef.YTitle);
        waterFallChart.XAxisName = dwb.TranslateGenericAttributeName(reportDef.XTitle);
      }

      waterFallChart.LabelOrientation = reportDef.LabelOrientation;

      SetValueTagColor(waterFallChart, reportDef.ValueTagColor);
      SetYAxisMinMax(waterFallChart, reportDef);
      SetCommonAttributes(waterFallChart, reportDef);

      anObject.GraphicObject = waterFallChart;
    }

    /// <summary>
    /// Prepares data the same way as the line chart, including the workbench row cap, then adds
    /// bar-specific coloring. Workbench definitions may color a series by its name. With a single
    /// uncolored series, each bar takes its own value color. A series' reference and view end up as
    /// those of its last item that has one.
    /// </summary>
    protected void CreateBarChart(AlfaPresentationBusinessGraphics anObject, AlfaDataSet ds)
    {
      BG_Object bgObject = new BG_Object(anObject.ModelSource, reportDef);

      if (this is BusinessChartDataWorkbench_ReportView chart)
      {
        var rowsToHeck = ds.Count > bgObject.BusinessChartMaxRecordCount ?
          bgObject.BusinessChartMaxRecordCount : ds.Count;
        if (ds.Count > bgObject.BusinessChartMaxRecordCount)
        {
          anObject.CaptionBarString += SetCaptionMessage(rowsToHeck > 0 ? rowsToHeck : ds.Count, reportDef.XColumns);
        }
        bgObject.CreateData(ds, chart.GetDataWorkbenchVisibleProps(), rowsToHeck);
      }
      else
        bgObject.CreateData(ds, null, 0);

      if (bgObject.Series.Count == 0)
        return;

      var barChart = new AlfaBarchartGraphics();

      for (int i = 0; i < bgObject.XValues.Count; i++)
        barChart.BarchartData.Labels.Add(bgObject.XValues[i].Image);

      bool bMoreThanOneSerie = bgObject.Series.Count > 1;
      for (int i = 0; i < bgObject.Series.Count; i++)
      {
        int valuesCount = bgObject.Series[i].Values.Length;
        AlfaBarchartSerie serie = new AlfaBarchartSerie(bgObject.Series[i].Name, valuesCount);
        try
        {
          // A color keyed by the series name in the workbench definition takes precedence over the
          // series' own color text.
          if (reportDef is BusinessChartDataWorkbenchReportDef dataWB)
          {
            string seriesColor = dataWB.GetEnumBasedColor(bgObject.Series[i].Name);
            if (!string.IsNullOrEmpty(seriesColor))
            {
              serie.Color = SD.ColorTranslator.FromHtml(seriesColor);
            }
            else
            {
              serie.Color = SD.ColorTranslator.FromHtml(bgObject.Series[i].Color);
            }
          }
          else
          {
            serie.Color = SD.ColorTranslator.FromHtml(bgObject.Series[i].Color);
          }
        }
        catch { }

        serie.Reference = bgObject.Series[i].Reference;
        serie.View = bgObject.Series[i].View;
        barChart.BarchartData.Series.Add(serie);

        for (int j = 0; j < valuesCount; j++)
        {
          var item = new AlfaBarchartItem((double)bgObject.Series[i].Values[j].Datum);
          item.Reference = bgObject.Series[i].Values[j].Reference;
          item.View = bgObject.Series[i].Values[j].View;

          item.Text = !bMoreThanOneSerie ? // cant show multiple texts, only the title for the serie
            bgObject.XValues[j].Image : string.Empty;

          // Per-bar colors apply only when there is exactly one series and that series has no
          // color text of its own.
          if (bgObject.Series.Count == 1 && bgObject.Series[i].Color == "")
          {
            try
            {
              if (bgObject.Series[i].Values[j].Color != "")
                item.Color = SD.ColorTranslator.FromHtml(bgObject.Series[i].Values[j].Color);
            }
            catch { }
          }

          serie.Items.Add(item);

          // Each non-empty item reference overwrites the series reference, so the last one wins;
          // the view below follows the same rule.
          if (!item.Reference.IsEmpty)
          {
            serie.Reference = item.Reference;
          }

          if (!string.IsNullOrEmpty(item.View))
          {
            serie.View = item.View;
          }
        }
      }

      // Both definition flags are inverted: Vertical false gives a horizontal chart, and
      // ValueTagVertical false gives horizontal value tags.
      barChart.ValueTagHorizontal = !reportDef.ValueTagVertical;
      barChart.Horizontal = !reportDef.Vertical;
      barChart.BarSeriesPlacement = reportDef.BarSeriesPlacement;
      barChart.Header = Tr.TranslateMM(reportDef.Title);
      barChart.XAxisName = Tr.TranslateMM(reportDef.XTitle);
      barChart.YAxisName = Tr.TranslateMM(reportDef.YTitle);

      //in Data Workbench, object title and axis title have been wrongly translated.
      if (this is BusinessChartDataWorkbench_ReportView dwb)
      {
        barChart.XAxisName = dwb.TranslateGenericAttributeName(reportDef.XTitle);
        barChart.YAxisName = dwb.TranslateGenericAttributeName(reportDef.YTitle);
      }

      barChart.Width = reportDef.Width;
      barChart.Height = reportDef.Height;
      barChart.WriteValues = !reportDef.HideValueLabels;
      barChart.LabelOrientation = reportDef.LabelOrientation;

      List<double> values = new List<double>();
      for (int i = 0; i < bgObject.Series.Count; i++)
      {
        for (int j = 0; j < bgObject.Series[i].Values.Count(); j++)
          values.Add(bgObject.Series[i].Values[j].ToDoubleDatum());
      }

      // Same limit rule as the line chart, but an empty value list falls back to 0 for the minimum
      // and the configured maximum for the maximum.
      if (values.Count > 0 && reportDef.YAxisMinValue <= values.Min())
        barChart.MinValue = values.Min();
      else
        barChart.MinValue = 0;
      if (values.Count > 0 && reportDef.YAxisMaxValue < values.Max())
        barChart.MaxValue = values.Max();
      else
        barChart.MaxValue = reportDef.YAxisMaxValue;

      SetValueTagColor(barChart, reportDef.ValueTagColor);
      SetYAxisMinMax(barChart, reportDef);
      SetCommonAttributes(barChart, reportDef);

      var appearance = new AlfaSvgChartBusinessGraphics.AxesAndPlotAppearanceDescr();
      SetAxesAndPlotAppearance(appearance);
      barChart.ThemeBasedBackgroundColor = reportDef.CanvasBackgroundColor == SD.Color.White ? "var(--alfa-background-color-primary);" : SD.ColorTranslator.ToHtml(reportDef.CanvasBackgroundColor);

      barChart.AxesAndPlotAppearance = appearance;
      anObject.GraphicObject = barChart;
    }

    /// <summary>
    /// Reuses the pie builder and only switches its subtype; if no pie was produced, nothing
    /// changes.
    /// </summary>
    protected void CreateDoughnutChart(AlfaPresentationBusinessGraphics anObject, AlfaDataSet ds)
    {
      BusinessChart_ReportView current = this;

      current.CreatePieChart(anObject, ds);
      // The cast assumes CreatePieChart set an AlfaPiechartGraphics.
      if (anObject.GraphicObject != null)
        (anObject.GraphicObject as AlfaPiechartGraphics).SubType = AlfaPiechartGraphics.ChartSubType.Doughnut;
    }

    /// <summary>
    /// Flattens every series into pie slices, walking each series with index j over XValues. A
    /// slice's text, reference, color and view come from the X value at the same index, so the
    /// reference taken from the series value is replaced right away.
    /// </summary>
    protected void CreatePieChart(AlfaPresentationBusinessGraphics anObject, AlfaDataSet ds)
    {
      BG_Object bgObject = new BG_Object(anObject.ModelSource, reportDef);

      if (this is BusinessChartDataWorkbench_ReportView chart)
      {
        var rowsToHeck = ds.Count > bgObject.BusinessChartMaxRecordCount ?
          bgObject.BusinessChartMaxRecordCount : ds.Count;
        if (ds.Count > bgObject.BusinessChartMaxRecordCount)
        {
          anObject.CaptionBarString += SetCaptionMessage(rowsToHeck > 0 ? rowsToHeck : ds.Count, reportDef.XColumns);
        }
        bgObject.CreateData(ds, chart.GetDataWorkbenchVisibleProps(), rowsToHeck);
      }
      else
        bgObject.CreateData(ds, null, 0);

      if (bgObject.Series.Count == 0)
        return;

      var pieChart = new AlfaPiechartGraphics();
      for (int i = 0; i < bgObject.Series.Count; i++)
      {
        for (int j = 0, n = bgObject.Series[i].Values.Length; j < n; j++)
        {
          var item = new AlfaPiechartItem(bgObject.Series[i].Values[j].ToDoubleDatum());
          item.Reference = bgObject.Series[i].Values[j].Reference;
          // XValues must have at least as many entries as each series has values, since the same
          // index is used.
          var xVal = bgObject.XValues[j];
          item.Text = xVal.Image;
          item.Reference = xVal.Reference;
          // Only non-empty color text is parsed, and a failed parse leaves the default slice
          // color.
          if (!string.IsNullOrEmpty(xVal.Color))
            try
            {
              item.Color = SD.ColorTranslator.FromHtml(xVal.Color);
            }
            catch
            { }
          item.View = xVal.View;
          pieChart.PiechartData.Add(item);
        }
      }

      pieChart.Header = Tr.TranslateMM(reportDef.Title);
      pieChart.Width = reportDef.Width;
      pieChart.Height = reportDef.Height;
      pieChart.WriteValues = !reportDef.HideValueLabels;
      pieChart.TotalPrefix = Tr.TranslateMM(reportDef.TotalPrefix);
      pieChart.TotalUnitOfMeasure = Tr.TranslateMM(reportDef.TotalUnitOfMeasure);
      pieChart.TotalSuffix = Tr.TranslateMM(reportDef.TotalSuffix);
      pieChart.PieRadius = reportDef.PieRadius;
      pieChart.DoughnutRadius = reportDef.DoughnutRadius;
      pieChart.ShowPersents = reportDef.ShowPercentValues;
      pieChart.ShowTotalDWB = reportDef.ShowTotalDWB;
      pieChart.ThemeBasedBackgroundColor = reportDef.CanvasBackgroundColor == SD.Color.White ? "var(--alfa-background-color-primary);" : SD.ColorTranslator.ToHtml(reportDef.CanvasBackgroundColor);

      SetCommonAttributes(pieChart, reportDef);

      anObject.GraphicObject = pieChart;
    }

    /// <summary>
    /// Builds nested pie items from BG_Object's tree data. Top-level values become slices, and
    /// their child values are attached recursively through CreateMultiLevelPieChartData. Nothing is
    /// drawn when the tree has no values.
    /// </summary>
    protected void CreateMultiLevelPieChart(AlfaPresentationBusinessGraphics anObject, AlfaDataSet ds)
    {
      var graphicObject = new BG_Object(reportDef);
      var treeValue = graphicObject.CreateTreeData(ds);

      // A null value list leaves the graphic unset.
      if (treeValue.Values == null)
        return;

      var pieChart = new AlfaPiechartGraphics();
      for (int i = 0; i < treeValue.Values.Count; i++)
      {
        var currTreeValue = treeValue.Values[i];

        var item = new AlfaPiechartItem(currTreeValue.ToDoubleDatum());
        item.Reference = currTreeValue.Reference;
        item.Text = currTreeValue.Image;
        if (!string.IsNullOrEmpty(currTreeValue.Color))
        {
          try
          {
            item.Color = SD.ColorTranslator.FromHtml(currTreeValue.Color);
          }
          catch { }
        }

        item.View = currTreeValue.View;
        pieChart.PiechartData.Add(item);

        // Children are attached to the item just added, so the nesting mirrors the tree.
        if (currTreeValue.Values != null)
        {
          CreateMultiLevelPieChartData(item, currTreeValue.Values);
        }
      }

      pieChart.SubType = AlfaPiechartGraphics.ChartSubType.MultiLevel;
      pieChart.PieBorderColor = reportDef.PieBorderColor;
      pieChart.PieBorderThickness = reportDef.PieBorderThickness;
      pieChart.PieRadius = reportDef.PieRadius;
      pieChart.PieInnerRadius = reportDef.PieInnerRadius;

      pieChart.Header = Tr.TranslateMM(reportDef.Title);
      pieChart.Width = reportDef.Width;
      pieChart.Height = reportDef.Height;
      pieChart.WriteValues = !reportDef.HideValueLabels;

      SetValueTagColor(pieChart, reportDef.ValueTagColor);
      SetCommonAttributes(pieChart, reportDef);

      anObject.GraphicObject = pieChart;
    }


    /// <summary>
    /// Accepts either a tree data set, which is walked recursively with generated IDs, or a flat
    /// one that must name ID and parent columns. The flat case throws otherwise, and
    /// OnGetBusinessGraphic shows that as the caption exception. Inner radius and both angles are
    /// set only when positive, leaving the graphic's own values otherwise.
    /// </summary>
    protected void CreateSunburstDiagramChart(AlfaPresentationBusinessGraphics anObject, AlfaDataSet ds)
    {
      var bgColInfo = new BG_Object.BG_ColumnInfo();
      bgColInfo.Set(ds, reportDef);

      var diagram = new AlfaSunburstChartBusinessGraphics()
      {
        Header = Tr.TranslateMM(reportDef.Title),
        Width = reportDef.Width,
        Height = reportDef.Height,
        WriteValues = !reportDef.HideValueLabels
      };
      SetCommonAttributes(diagram, reportDef);

      // Zero or negative values from the definition keep the graphic's defaults.
      if (reportDef.PieInnerRadius > 0)
        diagram.InnerRadius = reportDef.PieInnerRadius;

      if (reportDef.CenterAngle > 0.0)
        diagram.CenterAngle = reportDef.CenterAngle;
      if (reportDef.TotalAngle > 0.0)
        diagram.TotalAngle = reportDef.TotalAngle;

      // Tree data sets carry the hierarchy in nested rows, so no ID or parent columns are needed.
      if (ds.IsTree)
      {
        diagram.Items = SunburstItemsFromTree(ds, bgColInfo).ToList();
      }
      else
      {
        if (bgColInfo.IDCol < 0 || bgColInfo.ParentCol < 0)
          throw new AlfaSolutionException(SolTr.Translate("The ID and Parent Columns attribute must be defined for a flat dataset for the Sunburst diagram."));
        diagram.Items = SunburstItemsFromFlatDataset(ds, bgColInfo).ToList();
      }

      anObject.GraphicObject = diagram;
    }

    /// <summary>
    /// Depth-first and pre-order: each row is emitted before its children. IDs come from a running
    /// counter starting at 1, top-level rows get an empty ParentID, and children point to their
    /// parent's generated ID. Example: root A with children B and C, then root D, gives A=1, B=2,
    /// C=3, D=4, with B and C under "1".
    /// </summary>
    IEnumerable<AlfaSunburstChartBusinessGraphics.SunburstChartItem> SunburstItemsFromTree(AlfaDataSet ds,
      BG_Object.BG_ColumnInfo colInfo)
    {
      int yCol = colInfo.YCol, xCol = colInfo.XCol, refCol = colInfo.RefCol, colorCol = colInfo.ColorCol, viewCol = colInfo.ViewCol;
      // The counter lives outside the iterator, so a second enumeration of the result would
      // continue numbering; the caller enumerates once with ToList.
      int currentId = 0;

      IEnumerable<AlfaSunburstChartBusinessGraphics.SunburstChartItem> walkRecursive(string aParentId, AlfaDataSetRowArray aRows)
      {
        if (aRows == null)
          yield break;

        foreach (var aRow in aRows)
        {
          var item = new AlfaSunburstChartBusinessGraphics.SunburstChartItem() { ParentID = aParentId };
          if (yCol >= 0)
          {
            var val = aRow[yCol];
            if (val.Defined())
            {
              // Numbers are written with the invariant culture, so the value text always uses '.'
              // as the decimal separator; 1234.5 becomes "1234.5".
              if (val is AlfaIntValue aIntVal)
                item.Value = aIntVal.Datum.ToString(CultureInfo.InvariantCulture);
              else if (val is AlfaRealValue aRealVal)
                item.Value = aRealVal.Datum.ToString(CultureInfo.InvariantCulture);
              else
                item.Value = aRow.GetString(yCol, bGetTranslated: true);
            }
          }
          if (xCol >= 0)
            item.Text = aRow.GetString(xCol, bGetTranslated: true);
          // A reference column wins over the "Row Reference" literal.
          if (refCol >= 0)
            item.Reference = aRow.GetReference(refCol);
          else if (reportDef.RefColumn == "Row Reference")
            item.Reference = aRow.Reference;
          if (viewCol >= 0)
            item.View = aRow.GetString(viewCol);
          if (colorCol >= 0)
            item.Color = aRow.GetColorValueSafe(colorCol);
          // The ID is assigned before recursing so the children can use it as their ParentID.
          item.ID = (++currentId).ToString();
          yield return item;

          // Recursion goes through nested iterators, so depth grows with the tree depth.
          foreach (var child in walkRecursive(item.ID, aRow.Rows))
            yield return child;
        }
      }

      return walkRecursive( string.Empty, ds.Rows);
    }

    /// <summary>
    /// One item per row, with ID and ParentID read as text from the configured columns. No ordering
    /// or consistency check between IDs and parents is done here. Values, text, reference, view and
    /// color follow the same rules as the tree walk.
    /// </summary>
    IEnumerable<AlfaSunburstChartBusinessGraphics.SunburstChartItem> SunburstItemsFromFlatDataset(AlfaDataSet ds,
      BG_Object.BG_ColumnInfo colInfo)
    {
      int xCol = colInfo.XCol, yCol = colInfo.YCol, refCol = colInfo.RefCol, colorCol = colInfo.ColorCol, viewCol = colInfo.ViewCol,
        idCol = colInfo.IDCol, parentCol = colInfo.ParentCol;
      return ds.Rows.Enumerate().Select(aRow =>
        {
          var item = new AlfaSunburstChartBusinessGraphics.SunburstChartItem()
          {
            ParentID = aRow.GetString(parentCol),
            ID = aRow.GetString(idCol)
          };
          if (yCol >= 0)
          {
            var val = aRow[yCol];
            if (val.Defined())
            {
              if (val is AlfaIntValue aIntVal)
                item.Value = aIntVal.Datum.ToString(CultureInfo.InvariantCulture);
              else if (val is AlfaRealValue aRealVal)
                item.Value = aRealVal.Datum.ToString(CultureInfo.InvariantCulture);
              else
                item.Value = aRow.GetString(yCol, bGetTranslated: true);
            }
          }
          if (xCol >= 0)
            item.Text = aRow.GetString(xCol, bGetTranslated: true);
          if (refCol >= 0)
            item.Reference = aRow.GetReference(refCol);
          else if (reportDef.RefColumn == "Row Reference")
            item.Reference = aRow.Reference;
          if (viewCol >= 0)
            item.View = aRow.GetString(viewCol);
          if (colorCol >= 0)
            item.Color = aRow.GetColorValueSafe(colorCol);

          return item;
        });
    }

    /// <summary>
    /// Mirrors a tree value list into aParent.Items, creating the list on first use, and recurses
    /// into each child that has values of its own. Colors that do not parse are left at the
    /// default.
    /// </summary>
    protected void CreateMultiLevelPieChartData(AlfaPiechartItem aParent, BG_TreeValueArray values)
    {
      // Items are only created when missing, so repeated calls add to the existing list.
      if (aParent.Items == null)
        aParent.Items = new AlfaPiechartItemArray();


      for (int i = 0; i < values.Count; i++)
      {
        var currTreeValue = values[i];

        var item = new AlfaPiechartItem(currTreeValue.ToDoubleDatum());
        item.Reference = currTreeValue.Reference;
        item.Text = currTreeValue.Image;

        if (!string.IsNullOrEmpty(currTreeValue.Color))
        {
          try
          {
            item.Color = SD.ColorTranslator.FromHtml(currTreeValue.Color);
          }
          catch { }
        }

        item.View = currTreeValue.View;
        aParent.Items.Add(item);
      

      // The recursion check runs inside the loop, once per child just added.
      if (currTreeValue.Values != null)
      {
        CreateMultiLevelPieChartData(item, currTreeValue.Values);
      }
      }
    }

    /// <summary>
    /// Builds the caption note used when rows were capped. For example, 200 and a column "Month"
    /// fill the two placeholders. The leading space separates it from caption text already present.
    /// </summary>
    private string SetCaptionMessage(int finalCount, string colName)
    {
      return string.Format(Tr.Translate(" (first: {0} {1} entries shown)"), finalCount, colName); 
    }

    /// <summary>
    /// Prepares data and applies the workbench row cap like the line chart. bAsLine switches the
    /// render type from Radar to RadarLine. Point labels follow the same single-series rule as the
    /// line chart.
    /// </summary>
    protected void CreateRadarChart(AlfaPresentationBusinessGraphics anObject, AlfaDataSet ds, bool bAsLine)
    {
      BG_Object bgObject = new BG_Object(anObject.ModelSource, reportDef);

      if (this is BusinessChartDataWorkbench_ReportView chart)
      {
        var rowsToHeck = ds.Count > bgObject.BusinessChartMaxRecordCount ?
          bgObject.BusinessChartMaxRecordCount : ds.Count;
        if (ds.Count > bgObject.BusinessChartMaxRecordCount)
        {
          anObject.CaptionBarString += SetCaptionMessage(rowsToHeck > 0 ? rowsToHeck : ds.Count, reportDef.XColumns);
        }
        bgObject.CreateData(ds, chart.GetDataWorkbenchVisibleProps(), rowsToHeck);
      }
      else
        bgObject.CreateData(ds, null, 0);

      if (bgObject.Series.Count == 0)
        return;

      var radarChart = new AlfaRadarchartGraphics();
      radarChart.RenderType = AlfaRadarchartGraphics.RenderTypeEnum.Radar;
      if (bAsLine)
        radarChart.RenderType = AlfaRadarchartGraphics.RenderTypeEnum.RadarLine;

      for (int i = 0; i < bgObject.XValues.Count; i++)
        radarChart.ChartData.XAxis.Add(bgObject.XValues[i].Image);

      bool bMoreThanOneSerie = bgObject.Series.Count > 1;
      for (int i = 0; i < bgObject.Series.Count; i++)
      {
        int valuesCount = bgObject.Series[i].Values.Length;
        AlfaRadarchartSerie serie = new AlfaRadarchartSerie(bgObject.Series[i].Name, valuesCount);
        serie.View = bgObject.Series[i].View;
        try
        {
          serie.Color = SD.ColorTranslator.FromHtml(bgObject.Series[i].Color);
        }
        catch { }
        radarChart.ChartData.Series.Add(serie);

        for (int j = 0; j < valuesCount; j++)
        {
          var item = new AlfaRadarchartItem((double)bgObject.Series[i].Values[j].Datum);
          item.Reference = bgObject.Series[i].Values[j].Reference;
          item.View = bgObject.Series[i].Values[j].View;

          item.Text = !bMoreThanOneSerie ? 
            bgObject.XValues[j].Image : string.Empty;

          serie.Items.Add(item);
        }
      }
      
      radarChart.Header = Tr.TranslateMM(reportDef.Title);
      radarChart.Width = reportDef.Width;
      radarChart.Height = reportDef.Height;
      radarChart.WriteValues = !reportDef.HideValueLabels;

      SetValueTagColor(radarChart, reportDef.ValueTagColor);
      SetYAxisMinMax(radarChart, reportDef);
      SetCommonAttributes(radarChart, reportDef);
      radarChart.ThemeBasedBackgroundColor = reportDef.CanvasBackgroundColor == SD.Color.White ? "var(--alfa-background-color-primary);" : SD.ColorTranslator.ToHtml(reportDef.CanvasBackgroundColor);
      anObject.GraphicObject = radarChart;
    }
    
    /// <summary>
    /// Uses the radar graphic with the Polar render type. Unlike the line, bar, pie and radar
    /// builders, no row cap is applied for the workbench view: 0 is passed and no caption note is
    /// added. Items carry only value and reference.
    /// </summary>
    protected void CreatePolarChart(AlfaPresentationBusinessGraphics anObject, AlfaDataSet ds)
    {
      BG_Object bgObject = new BG_Object(anObject.ModelSource, reportDef);

      if (this is BusinessChartDataWorkbench_ReportView workbench)
        bgObject.CreateData(ds, workbench.GetDataWorkbenchVisibleProps(), 0);
      else
        bgObject.CreateData(ds, null, 0);

      if (bgObject.Series.Count == 0)
        return;

      var radarChart = new AlfaRadarchartGraphics();
      radarChart.RenderType = AlfaRadarchartGraphics.RenderTypeEnum.Polar;

      for (int i = 0; i < bgObject.XValues.Count; i++)
        radarChart.ChartData.XAxis.Add(bgObject.XValues[i].Image);

      for (int i = 0; i < bgObject.Series.Count; i++)
      {
        int valuesCount = bgObject.Series[i].Values.Length;
        AlfaRadarchartSerie serie = new AlfaRadarchartSerie(bgObject.Series[i].Name, valuesCount);
        try
        {
          serie.Color = SD.ColorTranslator.FromHtml(bgObject.Series[i].Color);
        }
        catch { }
        radarChart.ChartData.Series.Add(serie);

        for (int j = 0; j < valuesCount; j++)
        {
          // The same direct unboxing as the line chart applies, so values must be boxed doubles.
          var item = new AlfaRadarchartItem((double)bgObject.Series[i].Values[j].Datum);
          item.Reference = bgObject.Series[i].Values[j].Reference;
          serie.Items.Add(item);
        }
      }

      radarChart.Header = Tr.TranslateMM(reportDef.Title);
      radarChart.Width = reportDef.Width;
      radarChart.Height = reportDef.Height;
      radarChart.WriteValues = !reportDef.HideValueLabels;

      SetValueTagColor(radarChart, reportDef.ValueTagColor);
      SetYAxisMinMax(radarChart, reportDef);
      SetCommonAttributes(radarChart, reportDef);

      anObject.GraphicObject = radarChart;
    }

    /// <summary>
    /// Builds the scatter graphic: points come from ScatterChartItemDataProvider, and labelled X
    /// categories come from a second query that runs only when one is configured. The workbench
    /// view again overrides the axis titles.
    /// </summary>
    protected void CreateScatterChart(AlfaPresentationBusinessGraphics anObject, AlfaDataSet ds)
    {
      // The graphic is cleared first, so an empty data set ends with no graphic at all.
      anObject.GraphicObject = null;
      if (AlfaDataSet.IsNullOrEmpty(ds))
        return;

      AlfaScatterChartBusinessGraphic scatterChart = new AlfaScatterChartBusinessGraphic()
      {
        Header = Tr.TranslateMM(reportDef.Title),
        XAxisName = Tr.TranslateMM(reportDef.XTitle),
        YAxisName = Tr.TranslateMM(reportDef.YTitle),
        Width = reportDef.Width,
        Height = reportDef.Height,
        WriteValues = !reportDef.HideValueLabels,
        LabelOrientation = reportDef.LabelOrientation,
        XAxisMinValue = reportDef.ScatterChartXAxisMinValue,
        XAxisMaxValue = reportDef.ScatterChartXAxisMaxValue
      };

      //in Data Workbench, object title and axis title have been wrongly translated.
      if (this is BusinessChartDataWorkbench_ReportView dwb)
      {
        scatterChart.YAxisName = dwb.TranslateGenericAttributeName(reportDef.YTitle);
        scatterChart.XAxisName = dwb.TranslateGenericAttributeName(reportDef.XTitle);
      }

      // Local function so it can read anObject and scatterChart directly. It needs both the X
      // value and label columns in the category result. An optional column turns on vertical
      // lines, and rows whose X reads as double.MinValue are skipped.
      void createCategoryItems()
      {
        if (reportDef.ScatterChartCategoryQuery.Query.IsEmptyOrNull())
          return;

        var dsCat = GetDataSet(anObject, reportDef.ScatterChartCategoryQuery, artifactRef, AlfaReference.Empty);
        if (AlfaDataSet.IsNullOrEmpty(dsCat))
          return;

        var xValueColumnIdx = QuanoLix.Utilities.StringExtensions.HasContent(reportDef.ScatterChartXValueColumn) ?  dsCat.GetColIndex(reportDef.ScatterChartXValueColumn) : -1;
        var xLabelColumnIdx = QuanoLix.Utilities.StringExtensions.HasContent(reportDef.ScatterChartXLabelColumn) ? dsCat.GetColIndex(reportDef.ScatterChartXLabelColumn) : -1;
        var xShowVertLineColumnIdx = QuanoLix.Utilities.StringExtensions.HasContent(reportDef.ScatterChartXShowVerticalLineColumn) ?  dsCat.GetColIndex(reportDef.ScatterChartXShowVerticalLineColumn) : -1;

        // Without both an X value and a label column, no categories are added.
        if (xValueColumnIdx < 0 || xLabelColumnIdx < 0)
          return;

        var catItems = scatterChart.CategoryItems;
        foreach (var row in dsCat.Rows.Enumerate())
        {
          var item = new AlfaScatterChartBusinessGraphic.AlfaScatterChartCategoryItem
          {
            X = row.GetReal(xValueColumnIdx),
            Text = row.GetString(xLabelColumnIdx, bGetTranslated: true),
            ShowVerticalLine = (xShowVertLineColumnIdx >= 0) && row.GetBool(xShowVertLineColumnIdx)
          };

          if (item.X != double.MinValue)
            catItems.Add(item);
        }
      }

      // Points are filled first; the category items go to their own collection afterwards.
      ScatterChartItemDataProvider.GetScatterChartData(reportDef, ds, scatterChart);
      createCategoryItems();

      SetCommonAttributes(scatterChart, reportDef);
      // The scatter graphic's own appearance descriptor is filled in place rather than replaced.
      SetAxesAndPlotAppearance(scatterChart.AxesAndPlotAppearance);
      SetYAxisMinMax(scatterChart, reportDef);

      anObject.GraphicObject = scatterChart;
    }

    /// <summary>
    /// Color.Empty means keep the current value tag color. Otherwise a clone of the style's text
    /// attributes gets the new color and is assigned back to the style.
    /// </summary>
    private void SetValueTagColor(AlfaSvgChartBusinessGraphics aGraphicObject, SD.Color aColor)
    {
      if (aColor != SD.Color.Empty)
      {
        var attributes = (aGraphicObject.Style.ValueTagsTextAttributes.Clone() as TextAttributes);
        attributes.Color = aColor;
        aGraphicObject.Style.ValueTagsTextAttributes = attributes;
      }
    }

    /// <summary>
    /// double.MinValue is the unset marker for both limits; any other value, including 0, is
    /// applied.
    /// </summary>
    private void SetYAxisMinMax(AlfaSvgChartBusinessGraphics aGraphicObject, BusinessChartReportDef aDef)
    {
      if (aDef.YAxisMinValue != double.MinValue)
        aGraphicObject.YAxisMinValue = aDef.YAxisMinValue;
      if (aDef.YAxisMaxValue != double.MinValue)
        aGraphicObject.YAxisMaxValue = aDef.YAxisMaxValue;
    }

    /// <summary>
    /// Decimals, number affixes and legend are read from the reportDef field, while the tooltip
    /// flag comes from aDef. Every caller passes reportDef, so both refer to the same definition.
    /// </summary>
    private void SetCommonAttributes(AlfaSvgChartBusinessGraphics aGraphicObject, BusinessChartReportDef aDef)
    {
      aGraphicObject.Decimals = reportDef.Decimals;
      aGraphicObject.NumberPrefix = Tr.TranslateMM(reportDef.NumberPrefix);
      aGraphicObject.NumberSuffix = Tr.TranslateMM(reportDef.NumberSuffix);
      aGraphicObject.ShowLegend = reportDef.ShowLegend;
      aGraphicObject.ShowTooltip = aDef.ShowTooltip;
    }

    /// <summary>
    /// Builds the distinct X sequence in first-seen order and the index of each text. Duplicates
    /// keep the index of their first occurrence, so A, B, A gives [A, B] with A=0 and B=1.
    /// </summary>
    private static void CreateXValuesSequenceAndHash(IEnumerable<string> aDataItems,
      out IList<string> aSequence, out IDictionary<string, int> aHash)
    {
      var xValHash = new Dictionary<string, int>();
      var valList = new List<string>();
      foreach (string x in aDataItems)
      {
        if (!xValHash.ContainsKey(x))
        {
          xValHash.Add(x, valList.Count);
          valList.Add(x);
        }
      }

      aSequence = valList;
      aHash = xValHash;
    }

    /// <summary>
    /// Merges the items of one series that share an X text. A single item is returned unchanged.
    /// Otherwise Y is summed with nulls counted as zero, and every other property takes its first
    /// non-default value in data order. For example, Y values 3, null and 4 give 7, while two nulls
    /// give 0 rather than null.
    /// </summary>
    private CombinationReportDataItem CombineDataItemsByXValue(string anXValue, IEnumerable<CombinationReportDataItem> anItems)
    {
      var itemsArr = anItems.ToArray();
      // The single-item shortcut keeps a null Y as null; only merged groups turn nulls into 0.
      if (itemsArr.Length == 1)
        return itemsArr.First();
      return new CombinationReportDataItem
      {
        X = anXValue,
        Y = itemsArr.Sum(item => item.Y.GetValueOrDefault()),
        ChartType = itemsArr.Select(item => item.ChartType).FirstOrDefault(ct => ct != reportDef.DefaultChartType, reportDef.DefaultChartType),
        Color = itemsArr.Select(item => item.Color).FirstOrDefault(c => !c.IsEmptyOrNull(), string.Empty),
        Reference = itemsArr.Select(item => item.Reference).FirstOrDefault(r => !r.IsEmpty, AlfaReference.Empty),
        YAxisType = itemsArr.Select(item => item.YAxisType).FirstOrDefault(yat => yat != AlfaCombinationchartSerie.YAxisType.Primary, AlfaCombinationchartSerie.YAxisType.Primary),
        View = itemsArr.Select(item => item.View).FirstOrDefault(v => !v.IsEmptyOrNull(), string.Empty),
        Series = itemsArr.Select(item => item.Series).FirstOrDefault()
      };
    }

    /// <summary>
    /// Copies Y, reference and view; empty or unparsable color text becomes Color.Empty.
    /// </summary>
    private static AlfaCombinationchartItem CreateChartItem(CombinationReportDataItem anItem)
    {
      var itemToAdd = new AlfaCombinationchartItem
      {
        Value = anItem.Y,
        Reference = anItem.Reference,
        View = anItem.View,
        Color = GetColorFromHtmlSafe( anItem.Color)
      };
      return itemToAdd;
    }

    /// <summary>
    /// Returns a new placeholder on every access. It fills X positions where a series has no data,
    /// so each series has exactly one item per X category.
    /// </summary>
    private static AlfaCombinationchartItem EmptyCombinationChartItem
    {
      get
      {
        var result = new AlfaCombinationchartItem
        {
          Value = null,
          Reference = AlfaReference.Empty,
          View = string.Empty,
          Color = SD.Color.Empty
        };
        return result;
      }
    }

    /// <summary>
    /// Groups a series' items by X, merges duplicates, and places each merged item at its
    /// _xValueHash index in an array as long as the whole X axis, filling gaps with empty items.
    /// For example, axis [A, B, C] and a series with data for A and C gives [A item, empty, C
    /// item].
    /// </summary>
    private AlfaCombinationchartSerie CreateSerie(string serieName, IEnumerable<CombinationReportDataItem> aDataItems)
    {
      var combinedItems = aDataItems
        .GroupBy(di => di.X)
        .Select(g => CombineDataItemsByXValue(g.Key, g))
        .ToArray();

      // create the items...
      var orderedItem = new AlfaCombinationchartItem[_xValueHash.Count];
      // Every item X is in the hash, because the hash was built from the same item list before
      // grouping.
      foreach (var item in combinedItems)
      {
        var hashIndex = _xValueHash[item.X];
        orderedItem[hashIndex] = CreateChartItem(item);
      }
      var serie = new AlfaCombinationchartSerie
      {
        Items = orderedItem
            .Select(it=>it==null ? EmptyCombinationChartItem : it)
            .ToArray(),
          ChartType = combinedItems.Select(item => item.ChartType).FirstOrDefault(ct => ct != reportDef.DefaultChartType, reportDef.DefaultChartType),
        Reference = combinedItems.Select(item => item.Reference).FirstOrDefault(r => !r.IsEmpty, AlfaReference.Empty),
        ParentYAxis = combinedItems.Select(item => item.YAxisType).FirstOrDefault(yat => yat != AlfaCombinationchartSerie.YAxisType.Primary, AlfaCombinationchartSerie.YAxisType.Primary),
        Name = serieName,
        View = combinedItems.Select(item => item.View).FirstOrDefault(v => !v.IsEmptyOrNull(), string.Empty),
      };
      // Without any non-empty color the result is null, which GetColorFromHtmlSafe turns into
      // Color.Empty through its empty-or-null check.
      var csi = combinedItems.Select(item => item.Color).FirstOrDefault(c => !c.IsEmptyOrNull());
      serie.Color = GetColorFromHtmlSafe( csi );

      return serie;
    }

    /// <summary>
    /// Empty text, or text that makes the parser throw, gives Color.Empty instead of an exception.
    /// </summary>
    private static SD.Color GetColorFromHtmlSafe(string aColorStr)
    {
      if (aColorStr.IsEmptyOrNull())
        return SD.Color.Empty;
      try
      {
        return AlfaColorTranslator.FromHtml(aColorStr);
      }
      catch
      {
        return SD.Color.Empty;
      }
    }

    /// <summary>
    /// Returns the first business graphics presentation control among the controls
    /// TraverseControlDefs yields, or null when the view or such a control is missing.
    /// </summary>
    protected static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
    {
      if (aViewDef == null)
        return null;

      return aViewDef.TraverseControlDefs().FirstOrDefault(c =>
        c.Type == "Presentation" &&
          c.SubType == "BusinessGraphics");
    }

    #region ITranslatableReportTemplate Members

    /// <summary>
    /// Collects translatable texts from a fresh parse of the report's chart XML, without using the
    /// cached reportDef. Non-empty titles and the three pie total texts come first, then whatever
    /// the query scanner finds in the combined query text. Scanner errors are only logged at debug
    /// level, and the strings gathered so far are still returned.
    /// </summary>
    public virtual AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
    {
      var strArr = new AlfaStrArray();

      var grView = GetGraphicControlDef(aReport.ViewDef);
      if (grView == null || grView.XmlDef.IsEmptyOrNull())
        return strArr;

      var bgReportDef = new BusinessChartReportDef();
      bgReportDef.ReadXml(grView.XmlDef);

      if (bgReportDef.Title.HasContent())
        strArr.Adjoin(bgReportDef.Title);
      if (bgReportDef.XTitle.HasContent())
        strArr.Adjoin(bgReportDef.XTitle);
      if (bgReportDef.YTitle.HasContent())
        strArr.Adjoin(bgReportDef.YTitle);
      if (bgReportDef.Y2AxisTitle.HasContent())
        strArr.Adjoin(bgReportDef.Y2AxisTitle);
      if (bgReportDef.TotalPrefix.HasContent())
        strArr.Adjoin(bgReportDef.TotalPrefix);
      if (bgReportDef.TotalSuffix.HasContent())
        strArr.Adjoin(bgReportDef.TotalSuffix);
      if (bgReportDef.TotalUnitOfMeasure.HasContent())
        strArr.Adjoin(bgReportDef.TotalUnitOfMeasure);

      // The query text and its instructions are combined before scanning, so texts in either part
      // can be found.
      try
      {
        AlfaTranslationScanner.ScanReportQuery(this.CombineQueryTextAndInstructions(bgReportDef.Query, bgReportDef.QueryInstructions), strArr, Cntx.ModelSource);
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.WebApplication, ex.Message, ex);
      }

      return strArr;
    }

    /// <summary>
    /// Registers the report's main query, built from the query text and its instructions, with the
    /// query info object. For scatter charts it also registers the category query. Owners that are
    /// not reports, and views without chart XML, are ignored. Errors are only logged at debug
    /// level.
    /// </summary>
    public void ScanForQueries(QueryInfoObject aQueryInfoObj)
    {
      var owner = aQueryInfoObj.Owner as AlfaReport;
      if (owner == null)
        return;

      var grView = GetGraphicControlDef(owner.ViewDef);
      if (grView == null || grView.XmlDef.IsEmptyOrNull())
        return;

      var bgReportDef = new BusinessChartReportDef();
      bgReportDef.ReadXml(grView.XmlDef);

      try
      {
        string query = this.CombineQueryTextAndInstructions(bgReportDef.Query, bgReportDef.QueryInstructions);
        aQueryInfoObj.AddQuery(query, string.Format(SolTr.Translate("'{0}' report template query"), owner.Template));
        // The category query is registered only for the scatter chart type, the only type whose
        // builder runs it.
        if (bgReportDef.BusinessGraphicType == BusinessChartReportType.ScatterChart)
        {
          aQueryInfoObj.AddQuery(bgReportDef.ScatterChartCategoryQuery, SolTr.Translate("Scatter Chart Category Query"));
        }
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.WebApplication, ex.Message, ex);
      }      
    }

    #endregion
  }
}
