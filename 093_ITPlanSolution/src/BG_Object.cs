/*
 * Turns the rows of an AlfaDataSet into chart data laid out by a BusinessChartReportDef: a list of
 * distinct X categories plus one or more series whose value slots line up index by index with
 * those categories, or a tree of values for nested rows. CreateData works in three passes that
 * must run in order: it builds XValues, then creates the series sized to XValues.Count, then fills
 * each series by summing the Y readings of rows whose formatted X text matches a category. Colors
 * come from a color column, from enum-based colors of data workbench definitions, or from the
 * theme palette in turn. CreateTreeData walks nested rows recursively with column indexes resolved
 * once through BG_ColumnInfo.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.UIThemes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ITPlanSolution
{
    public class BG_Object
    {
        /// <summary>
        /// Holds the dataset column indexes named by the chart definition; every field stays -1
        /// when its column is not configured or not found in the dataset.
        /// </summary>
        public class BG_ColumnInfo
        {
            public int SerieCol = -1;
            public int XCol = -1;
            public int YCol = -1;
            public int RefCol = -1;
            public int ColorCol = -1;
            public int ViewCol = -1;
            public int SumCol = -1;
            public int IDCol = -1;
            public int ParentCol = -1;

            public void Set(AlfaDataSet ds, BusinessChartReportDef bgDef)
            {
                // Series and X columns are pipe-separated lists, but only the first name of each
                // is resolved here; an empty list leaves the index at -1.
                AlfaStrArray sColNames = new AlfaStrArray(bgDef.SerieColumns, '|');
                AlfaStrArray xColNames = new AlfaStrArray(bgDef.XColumns, '|');

                if (sColNames.Count > 0)
                    SerieCol = ds.GetColIndex(sColNames[0]);
                if (xColNames.Count > 0)
                    XCol = ds.GetColIndex(xColNames[0]);

                YCol = ds.GetColIndex(bgDef.YColumn);
                RefCol = ds.GetColIndex(bgDef.RefColumn);
                ColorCol = ds.GetColIndex(bgDef.ColorColumn);
                ViewCol = ds.GetColIndex(bgDef.ViewColumn);
                SumCol = ds.GetColIndex(bgDef.SumColumn);
                IDCol = ds.GetColIndex(bgDef.SunburstChartIdColumn);
                ParentCol = ds.GetColIndex(bgDef.SunburstChartParentColumn);
            }
        }

        /// <summary>
        /// The chart definition drives every method here; CreateData can also change its
        /// BarSeriesPlacement.
        /// </summary>
        private BusinessChartReportDef bgDef;
        /// <summary>
        /// Set only by the two-argument constructor; used for the theme palette and the solution
        /// options lookup.
        /// </summary>
        private AlfaModelSource _ms;
        private int businessChartMaxRecordCount;
        private const int DefaultMaxRecordCount = 50;

        public BG_Object(BusinessChartReportDef aDef)
        {
            bgDef = aDef;
        }

        public BG_Object(AlfaModelSource ms, BusinessChartReportDef aDef)
        {
            bgDef = aDef;
            _ms = ms;
        }

        private BG_SerieArray series = new BG_SerieArray();
        private BG_ValueArray xValues = new BG_ValueArray();

        public BG_ValueArray XValues
        {
            get
            {
                return xValues;
            }
        }
        public BG_SerieArray Series
        {
            get
            {
                return series;
            }
        }

        /// <summary>
        /// Reads the limit from the solution options of the model source context and returns 50
        /// when the option is zero or negative.
        /// </summary>
        public int BusinessChartMaxRecordCount
        {
            get
            {
                SolutionOptions so = SolutionOptionsManager.GetOptions(_ms.Context);
                if (so.BusinessChartMaxRecordCount <= 0)
                    return DefaultMaxRecordCount;
                else
                    return so.BusinessChartMaxRecordCount;
            }
        }
        /// <summary>
        /// Starts at Double.MinValue and is only replaced by CreateData when it has gathered Y
        /// readings.
        /// </summary>
        private double minValue = Double.MinValue;
        public double MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
            }
        }

        /// <summary>
        /// Starts at Double.MinValue like MinValue and is set together with it by CreateData.
        /// </summary>
        private double maxValue = Double.MinValue;
        public double MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                maxValue = value;
            }
        }

        /// <summary>
        /// Builds a fresh column map per call, so indexes match the dataset passed in even if it
        /// gained columns.
        /// </summary>
        public BG_ColumnInfo GetColumnInfo(AlfaDataSet ds)
        {
            BG_ColumnInfo aInfo = new BG_ColumnInfo();
            aInfo.Set(ds, bgDef);
            return aInfo;
        }
        /// <summary>
        /// Merges several category columns into one text column for data workbench charts, so the
        /// rest of CreateData can treat them as a single column. Combination and scatter charts,
        /// and lists of zero or one name, are left unchanged. On return sColNames holds just the
        /// new column name.
        /// </summary>
        public void ConcatenateColsForDataWorkbenchChart(ref AlfaStrArray sColNames, ref AlfaDataSet ds)
        {
            if (!(bgDef is BusinessChartDataWorkbenchReportDef))
                return;

            if (bgDef.BusinessGraphicType == BusinessChartReportType.CombinationChart)
                return;

            if (bgDef.BusinessGraphicType == BusinessChartReportType.ScatterChart)
                return;

            if (sColNames?.Count <= 1 )
                return;

            // The original names are copied before sColNames is replaced, because the loop below
            // still needs them to read the source values.
            var colNames = new AlfaStrArray(sColNames);

            // A guid suffix keeps the added column from clashing with an existing one when both
            // the X and series lists are merged on the same dataset.
            string newColName = "concat_" + AlfaGuid.New();
            sColNames = new AlfaStrArray(newColName);

            ds.AddColumn(newColName, AlfaValueType.String, false);

            // Each row gets the translated texts of the source columns joined by " / ", e.g.
            // "North" and 2020 give "North / 2020". The separator is only added once the text so
            // far is non-empty, so an empty first value does not produce a leading " / ".
            for (int i = 0; i < ds.Count; i++){

                string value = "";

                for (int j = 0; j < colNames.Count; j++){

                    if (!string.IsNullOrEmpty(value))
                        value += " / ";

                    var colValue = ds.GetValue(i, colNames[j]);

                    if (colValue != null)
                        value += colValue.ToTranslatedString();

                }

                ds.PutValue(i, newColName, value);

            }
        }

        /// <summary>
        /// Rebuilds XValues and Series from the dataset rows. dwProps switches on column merging
        /// and the Indicator fallback; bussChartMaxCount limits how many leading rows are read.
        /// </summary>
        public void CreateData(AlfaDataSet ds, AlfaQueryPropArray dwProps = null, int bussChartMaxCount = 0)
        {

            // A positive limit wins; zero or less means all rows, e.g. limit 50 on 200 rows reads
            // rows 0 to 49 only.
            int max = (bussChartMaxCount > 0 ? bussChartMaxCount : ds.Count);

            // Both lists are cleared so a repeated call rebuilds the chart instead of appending to
            // the previous result.
            xValues.Clear();
            series.Clear();

            AlfaStrArray sColNames = new AlfaStrArray(bgDef.SerieColumns, '|');
            AlfaStrArray xColNames = new AlfaStrArray(bgDef.XColumns, '|');

            var themeColors = UIGraphicalThemes.GetThemeForGraphic(_ms);

            // X columns are merged before series columns; each call adds its own column, and the
            // indexes below are resolved only afterwards so they see the merged dataset.
            if (dwProps != null){
                ConcatenateColsForDataWorkbenchChart(ref xColNames, ref ds);
                ConcatenateColsForDataWorkbenchChart(ref sColNames, ref ds);
            }

            int refCol = ds.GetColIndex(bgDef.RefColumn);
            int colorCol = ds.GetColIndex(bgDef.ColorColumn);
            int viewCol = ds.GetColIndex(bgDef.ViewColumn);

            // With several X columns each column name becomes one category, e.g. "Q1|Q2|Q3" gives
            // three categories, and the fill pass later reads each of those columns as the value
            // for its category.
            if (xColNames.Count > 1)
            {
                for(int i = 0 ; i < xColNames.Count ; i++)
                {
                    XValues.Add(new BG_Value(xColNames[i]));
                }
            }
            else
            {
                // With a single X column the categories are the distinct values of that column
                // within the first max rows; undefined values are skipped.
                AlfaObjectArray objs = new AlfaObjectArray();
                int colorsIdx = 0;

                for (int i = 0; i < max; i++)
                {
                    AlfaValue v = ds.GetValue(i, xColNames[0]);
                    if (!v.Defined())
                        continue;

                    BG_Value val = new BG_Value(v.Datum);

                    // Translated strings use their translated text, which matches what
                    // GetXFormattedValue(ds, row, col) returns during the fill pass.
                    if (v is AlfaStrValue && v.TranslationDefined())
                        val = new BG_Value(v.TranslatedDatum);

                    // A category is added only for the first row with a given datum, since
                    // BG_Value equality compares data; its reference, color and view therefore
                    // come from that first row.
                    if (objs.IndexOf(val) == -1)
                    {
                        if (refCol != -1)
                            val.Reference = ds[i].GetReference(refCol);

                        // The literal RefColumn name "Row Reference" selects the row's own
                        // reference instead of a reference read from a column.
                        if (bgDef.RefColumn.Equals("Row Reference"))
                            val.Reference = ds[i].Reference;
                        else if (refCol != -1)
                            val.Reference = ds[i].GetReference(refCol);

                        // A color column takes precedence; otherwise data workbench definitions
                        // map a string category to an enum-based color.
                        if (colorCol != -1)
                            val.Color = ds[i].GetString(colorCol);
                        else
                        {
                            if (bgDef is BusinessChartDataWorkbenchReportDef && val.Datum != null && val.Datum is string)
                            {
                                var lDef = bgDef as BusinessChartDataWorkbenchReportDef;
                                val.Color = lDef.GetEnumBasedColor((string)val.Datum);
                            }
                        }

                        // Categories still without a color take palette entries in turn, wrapping
                        // at the end, e.g. with three theme colors the indexes run 0, 1, 2, 0, 1.
                        if (themeColors.Count > 0 && val.Color == "")
                        {
                            if (colorsIdx == themeColors.Count)
                                colorsIdx = 0;
                            val.Color = UIGraphicalThemes.SetColor(val.Color, themeColors, colorsIdx);
                            colorsIdx++;
                        }

                        if (viewCol != -1)
                            val.View = ds[i].GetString(viewCol);

                        objs.Add(val);
                    }
                }

                // Sorting runs on the raw data before formatting, so dates and numbers order by
                // value rather than by their formatted text.
                if (bgDef.DefaultSorting)
                    objs.Sort();

                // Each category is rebuilt with its formatted text as datum, so from here on
                // XValues holds strings that the fill pass matches against.
                for(int i = 0 ; i < objs.Count ; i++)
                {
                    BG_Value v = (BG_Value)objs[i];
                    BG_Value nv = new BG_Value(GetXFormattedValue(v.Datum), v.Reference);
                    nv.Color = v.Color;
                    nv.View = v.View;
                    XValues.Add(nv);
                }
            }

            // Collects Y readings of the single-X-column fill branch, across all series, for
            // MinValue and MaxValue.
            List<double> values = new List<double>();

            // Pie and doughnut charts, and any chart without series columns, get one unnamed
            // series covering all categories.
            if (bgDef.BusinessGraphicType == BusinessChartReportType.PieChart ||
                bgDef.BusinessGraphicType == BusinessChartReportType.DoughnutChart || 
                (bgDef.BusinessGraphicType == BusinessChartReportType.BarChart && sColNames.Count == 0) ||
                sColNames.Count == 0
              )
            {

                // A stacked bar chart with nothing to stack is switched to side-by-side bars; this
                // changes the definition object itself, so it stays changed after the call.
                if(bgDef.BusinessGraphicType == BusinessChartReportType.BarChart && sColNames.Count == 0 && bgDef.BarSeriesPlacement == AlfaBarchartGraphics.BarSeriesPlacementType.Stacked)
                    bgDef.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;

                // The series gets one placeholder slot per category, holding Double.MinValue until
                // the fill pass adds values.
                BG_Serie serie = new BG_Serie("", XValues.Count);

                // Data workbench charts copy each category color onto the matching slot so
                // single-series bars keep the per-category colors.
                if (bgDef is BusinessChartDataWorkbenchReportDef)
                {
                    for(int i = 0 ; i < XValues.Count ; i++)
                    {
                        serie.Values[i].Color = XValues[i].Color;
                    }
                }

                Series.Add(serie);
            }
            else if (sColNames.Count > 1)
            {
                // With several series columns each existing column name becomes one series, and
                // the fill pass later reads values from the column of the same name. Names not in
                // the dataset are skipped, duplicates are ignored, and MaxSeriesCount caps the
                // count unless it is -1.
                for (int i = 0; i < sColNames.Count; i++)
                {
                    if (Series.FindByName(sColNames[i]) == null)
                    {
                        if (bgDef.MaxSeriesCount != -1 && Series.Count >= bgDef.MaxSeriesCount)
                            break;


                        var colId = ds.Columns.IndexOf(sColNames[i]);
                        if (colId != -1)
                        { 
                            BG_Serie serie = new BG_Serie(sColNames[i], XValues.Count);
                            Series.Add(serie);
                        }
                    }
                }
            }
            else
            {

                // With one series column the distinct non-empty values of that column within the
                // first max rows become the series, in order of first appearance, up to
                // MaxSeriesCount unless it is -1.
                int colorsIdx = 0;

                for (int i = 0; i < max; i++)
                {

                    if (bgDef.MaxSeriesCount != -1 && Series.Count >= bgDef.MaxSeriesCount)
                        break;


                    // The series name is the column text formatted by its ValueFormat, if the
                    // column has one.
                    string value = GetFormattedValue(ds, i, sColNames[0]);

                    if (value == "")
                        continue;

                    if (Series.FindByName(value) == null)
                    {
                        BG_Serie serie = new BG_Serie(value, XValues.Count);

                        // Reference, color, palette and view follow the same rules as for
                        // categories, taken from the first row that creates the series.
                        if (bgDef.RefColumn.Equals("Row Reference"))
                            serie.Reference = ds[i].Reference;
                        else if (refCol != -1)
                            serie.Reference = ds[i].GetReference(refCol);

                        if (colorCol != -1)
                            serie.Color = ds[i].GetString(colorCol);
                        else
                        {
                            if (bgDef is BusinessChartDataWorkbenchReportDef && !string.IsNullOrEmpty(value))
                            {
                                var lDef = bgDef as BusinessChartDataWorkbenchReportDef;
                                serie.Color = lDef.GetEnumBasedColor(value);
                            }
                        }


                        if(themeColors.Count > 0 && serie.Color == "")
                        {
                            if(colorsIdx == themeColors.Count)
                                colorsIdx = 0;
                            serie.Color = UIGraphicalThemes.SetColor(serie.Color, themeColors, colorsIdx);
                            colorsIdx++;
                        }

                        if (viewCol != -1)
                            serie.View = ds[i].GetString(viewCol);

                        Series.Add(serie);
                    }
                }
            }

            // Fill pass: every slot index refers to the category at the same position in XValues,
            // so the series must have been created with the current XValues.Count.
            for(int j = 0 ; j < Series.Count ; j++)
            {
                BG_Serie serie = Series[j];
                

                // Series named after columns read their own column as values, with categories from
                // the first X column.
                if (sColNames.Count > 1)
                {
                    int serieCol = ds.GetColIndex(serie.Name);
                    int xCol = ds.GetColIndex(xColNames[0]);
                    int valueCol = serieCol;

                    if (serieCol != -1 && xCol != -1 && valueCol != -1)
                    {
                        int colorsIdx = 0;

                        // Each row in range whose formatted X text matches a category adds its
                        // reading into that category's slot.
                        for (int i = 0; i < max; i++)
                        {
                            string xValue = GetXFormattedValue(ds, i, xCol);
                            int index = xValues.IndexOf(xValue);

                            if (index != -1)
                            {

                                double val = ds[i].GetReal(valueCol);

                                // Double.MinValue marks a row with no numeric reading; for columns
                                // that dwProps describes as an Indicator the value is read again
                                // through GetValueAsDoubleSafe.
                                if (val == double.MinValue && dwProps != null){
                                    var queryprop = dwProps.FindByName(serie.Name);
                                    if(queryprop != null && queryprop.Type == "Indicator")
                                        val = ds[i].GetValueAsDoubleSafe(valueCol);
                                }

                                if (val != double.MinValue)
                                {
                                    // Slots start as Double.MinValue placeholders, so the first
                                    // matching row replaces the placeholder and later rows add to
                                    // it, e.g. readings 5 and 7 for the same category give 12.
                                    BG_Value ab = serie.Values[index];
                                    if (ab == null)
                                    {
                                        ab = new BG_Value(val);
                                        serie.Values[index] = ab;
                                    }
                                    else
                                    {
                                        double dval = (double)ab.Datum;
                                        if (dval == double.MinValue)
                                            ab.Datum = val;
                                        else
                                            ab.Datum = dval + val;
                                    }

                                    // Reference, color and view are overwritten by each matching
                                    // row, so the last matching row in range decides them.
                                    if (refCol != -1)
                                        ab.Reference = ds[i].GetReference(refCol);

                                    if (bgDef.RefColumn.Equals("Row Reference"))
                                        ab.Reference = ds[i].Reference;

                                    if (colorCol != -1)
                                        ab.Color = ds[i].GetString(colorCol);
                                    else
                                    {
                                        if (bgDef is BusinessChartDataWorkbenchReportDef && ab != null && ab.Datum is string)
                                        {
                                            var lDef = bgDef as BusinessChartDataWorkbenchReportDef;
                                            ab.Color = lDef.GetEnumBasedColor((string)ab.Datum);
                                        }
                                    }

                                    // colorsIdx is local to this series, so every series starts
                                    // again at the first palette color.
                                    if (themeColors.Count > 0 && ab.Color == "")
                                    {
                                        if (colorsIdx == themeColors.Count)
                                            colorsIdx = 0;
                                        ab.Color = UIGraphicalThemes.SetColor(ab.Color, themeColors, colorsIdx);
                                        colorsIdx++;
                                    }

                                    if (viewCol != -1)
                                        ab.View = ds[i].GetString(viewCol);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Rows belong to this series when the series column text equals the series
                    // name; without a series column every row counts.
                    int serieCol = -1;
                    if (sColNames.Count > 0)
                        serieCol = ds.GetColIndex(sColNames[0]);

                    // With several X columns each column is both category and value source: its
                    // readings are summed into the slot of the category that carries its name.
                    if (xColNames.Count > 1)
                    {
                        for (int k = 0 ; k < xColNames.Count ; k++ )
                        {
                            int valueIndex = xValues.IndexOf(xColNames[k]);
                            if (valueIndex != -1)
                            {
                                int valueCol = ds.GetColIndex(xColNames[k]);
                                if (valueCol != -1)
                                {
                                    int colorsIdx = 0;

                                    for (int i = 0; i < max; i++)
                                    {
                                        if (serieCol == -1 || ds[i].GetString(serieCol).Equals(serie.Name))
                                        {
                                            double val = ds[i].GetReal(valueCol);

                                            if (val == double.MinValue && dwProps != null)
                                            {
                                                var queryprop = dwProps.FindByName(xColNames[k]);
                                                if (queryprop != null && queryprop.Type == "Indicator")
                                                    val = ds[i].GetValueAsDoubleSafe(valueCol);
                                            }

                                            if (val != double.MinValue)
                                            {
                                                BG_Value ab = serie.Values[valueIndex];
                                                if (ab == null)
                                                {
                                                    ab = new BG_Value(val);
                                                    serie.Values[valueIndex] = ab;
                                                }
                                                else
                                                {
                                                    double dval = (double)ab.Datum;
                                                    if (dval == double.MinValue)
                                                        ab.Datum = val;
                                                    else
                                                        ab.Datum = dval + val;
                                                }

                                                if (refCol != -1)
                                                    ab.Reference = ds[i].GetReference(refCol);

                                                if (bgDef.RefColumn.Equals("Row Reference"))
                                                    ab.Reference = ds[i].Reference;

                                                if (colorCol != -1)
                                                    ab.Color = ds[i].GetString(colorCol);
                                                else
                                                {
                                                    if (bgDef is BusinessChartDataWorkbenchReportDef && ab != null && ab.Datum is string)
                                                    {
                                                        var lDef = bgDef as BusinessChartDataWorkbenchReportDef;
                                                        ab.Color = lDef.GetEnumBasedColor((string)ab.Datum);
                                                    }
                                                }

                                                if (themeColors.Count > 0 && ab.Color == "")
                                                {
                                                    if (colorsIdx == themeColors.Count)
                                                        colorsIdx = 0;
                                                    ab.Color = UIGraphicalThemes.SetColor(ab.Color, themeColors, colorsIdx);
                                                    colorsIdx++;
                                                }

                                                if (viewCol != -1)
                                                    ab.View = ds[i].GetString(viewCol);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With one X column, values come from YColumn; if either column is missing
                        // the series keeps its placeholders and the loop moves to the next series.
                        int xCol = ds.GetColIndex(xColNames[0]);
                        if (xCol == -1)
                            continue;

                        int valueCol = ds.GetColIndex(bgDef.YColumn);

                        if (valueCol == -1)
                            continue;

                        int colorsIdx = 0;

                        for (int i = 0; i < max; i++)
                        {
                            if (serieCol == -1 || ds[i].GetString(serieCol).Equals(serie.Name))
                            {
                                string xValue = GetXFormattedValue(ds, i, xCol);
                                int index = xValues.IndexOf(xValue);
                                if (index != -1)
                                {
                                    double val = ds[i].GetReal(valueCol);

                                    // The raw reading is recorded before the Indicator retry and
                                    // the placeholder check.
                                    values.Add(val);

                                    if (val == double.MinValue && dwProps != null)
                                    {
                                        var queryprop = dwProps.FindByName(bgDef.YColumn);
                                        if (queryprop != null && queryprop.Type == "Indicator")
                                            val = ds[i].GetValueAsDoubleSafe(valueCol);
                                    }

                                    if (val != double.MinValue)
                                    {
                                        BG_Value ab = serie.Values[index];
                                        if (ab == null)
                                        {
                                            ab = new BG_Value(val);
                                            serie.Values[index] = ab;
                                        }
                                        else
                                        {
                                            double dval = (double)ab.Datum;
                                            if (dval == double.MinValue)
                                                ab.Datum = val;
                                            else
                                                ab.Datum = dval + val;
                                        }

                                        if (refCol != -1)
                                            ab.Reference = ds[i].GetReference(refCol);

                                        if (bgDef.RefColumn.Equals("Row Reference"))
                                            ab.Reference = ds[i].Reference;

                                        if (colorCol != -1)
                                            ab.Color = ds[i].GetString(colorCol);
                                        else
                                        {
                                            if (bgDef is BusinessChartDataWorkbenchReportDef && ab != null && ab.Datum is string)
                                            {
                                                var lDef = bgDef as BusinessChartDataWorkbenchReportDef;
                                                ab.Color = lDef.GetEnumBasedColor((string)ab.Datum);
                                            }
                                        }

                                        if (themeColors.Count > 0 && ab.Color == "")
                                        {
                                            if (colorsIdx == themeColors.Count)
                                                colorsIdx = 0;
                                            ab.Color = UIGraphicalThemes.SetColor(ab.Color, themeColors, colorsIdx);
                                            colorsIdx++;
                                        }

                                        if (viewCol != -1)
                                            ab.View = ds[i].GetString(viewCol);
                                    }
                                }
                            }
                        }
                    }

                    // values keeps growing across series, so after the last series MinValue and
                    // MaxValue cover the readings gathered for all of them.
                    if (values.Count > 0)
                    {
                        MinValue = values.Min();
                        MaxValue = values.Max();
                    }

                }
            }
        }


        /// <summary>
        /// Builds a tree whose unlabelled root has a null datum and whose children mirror ds.Rows
        /// and their nested Rows.
        /// </summary>
        public BG_TreeValue CreateTreeData(AlfaDataSet ds)
        {
            BG_ColumnInfo colInfo = GetColumnInfo(ds);
            BG_TreeValue aRoot = new BG_TreeValue(null);
            CreateTreeData(aRoot, ds.Rows, colInfo);

            return aRoot;
        }
        /// <summary>
        /// Adds one node per row under aParent and recurses into nested rows; only the Y, X, Ref,
        /// Color and View indexes of anInfo are read.
        /// </summary>
        private void CreateTreeData(BG_TreeValue aParent, AlfaDataSetRowArray rows, BG_ColumnInfo anInfo)
        {

            // The child array is created only if the parent has none, sized to the number of rows.
            if (aParent.Values == null)
                aParent.Values = new BG_TreeValueArray(rows.Count);

            for (int i = 0; i < rows.Count; i++)
            {
                AlfaDataSetRow row = rows[i];
                // Datum stays Double.MinValue unless a defined Y value is present.
                BG_TreeValue val = new BG_TreeValue(Double.MinValue);
                if (anInfo.YCol != -1)
                {
                    AlfaValue yV = row[anInfo.YCol];
                    if (yV.Defined())
                    {
                        val.Datum = yV.Datum;
                    }
                }
                if (anInfo.XCol != -1)
                {
                    AlfaValue xV = row[anInfo.XCol];
                    // Rows with an undefined X value are skipped together with all their nested
                    // rows.
                    if (!xV.Defined())
                        continue;
                    // The label is the translated text for strings, otherwise the value formatted
                    // with XFormat.
                    if (xV is AlfaStrValue)
                        val.Image = xV.ToTranslatedString();
                    else
                        val.Image = GetXFormattedValue(xV.Datum);
                }

                if (anInfo.RefCol != -1)
                {
                    val.Reference = row.GetReference(anInfo.RefCol);
                }

                // Same reference rule as for categories: the literal "Row Reference" uses the
                // row's own reference.
                if (bgDef.RefColumn.Equals("Row Reference"))
                    val.Reference = row.Reference;
                else if (anInfo.RefCol != -1)
                    val.Reference = row.GetReference(anInfo.RefCol);

                if (anInfo.ColorCol != -1)
                {
                    val.Color = row.GetString(anInfo.ColorCol);
                }
                if (anInfo.ViewCol != -1)
                {
                    val.View = row.GetString(anInfo.ViewCol);
                }
                aParent.Values.Add(val);

                if (row.Rows != null && row.Rows.Count > 0)
                {
                    // Nested rows become children of this node, using the same column map.
                    CreateTreeData(val, row.Rows, anInfo);
                }
            }

        }

        /// <summary>
        /// Returns "" when the column does not exist, which CreateData treats as a row to skip.
        /// </summary>
        private string GetFormattedValue(AlfaDataSet ds, int aRow, string aColName)
        {
            int iCol = ds.GetColIndex(aColName);
            if (iCol == -1)
                return "";
            return GetFormattedValue(ds, aRow, iCol);
        }

        /// <summary>
        /// Formats a cell with its column's ValueFormat from ds.Info, for DateTime and double data
        /// only; undefined cells give "" and everything else uses the translated text.
        /// </summary>
        private string GetFormattedValue(AlfaDataSet ds, int aRow, int iCol)
        {
            AlfaValue aValue = ds[aRow][iCol];
            if (!aValue.Defined())
                return "";
            if (ds.Info != null)
            {
                AlfaDataSetColInfo infoDSC = (AlfaDataSetColInfo)ds.Info.FindColumnByIndex(iCol);
                if (infoDSC != null && infoDSC.ValueFormat != "")
                {
                    if (aValue.Datum is DateTime)
                    {
                        // A format string that throws falls back by value type, e.g. a POSIX value
                        // of 1970-01-02 00:00 gives "86400", seconds since 1970-01-01. A type
                        // matching none of these falls through to the translated text.
                        try
                        {
                             return ((DateTime)aValue.Datum).ToString(infoDSC.ValueFormat);
                        }
                        catch
                        {
                                if (aValue.Type == AlfaValueType.Date)
                                    return ((DateTime)aValue.Datum).ToShortDateString();
                                if (aValue.Type == AlfaValueType.Time)
                                    return ((DateTime)aValue.Datum).ToLongTimeString();
                                if (aValue.Type == AlfaValueType.DateTime)
                                    return ((DateTime)aValue.Datum).ToShortDateString() + " " +
                                           ((DateTime)aValue.Datum).ToLongTimeString();
                                if (aValue.Type == AlfaValueType.POSIX)
                                {
                                    try
                                    {
                                        int unixTimestamp = (int)((DateTime)aValue.Datum).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                                        return unixTimestamp.ToString();
                                    }
                                    catch (Exception)
                                    {
                                        return aValue.Datum.ToString();
                                    }
                                }
                        }
                    }
                    if (aValue.Datum is Double)
                    {
                        try
                        {
                            // A failing numeric format falls back to "N2", two decimals with group
                            // separators in the current culture.
                            return ((double)aValue.Datum).ToString(infoDSC.ValueFormat);
                        }
                        catch
                        {
                            return ((double)aValue.Datum).ToString("N2");
                        }
                    }
                }
            }
            return aValue.ToTranslatedString();
        }

        /// <summary>
        /// Formats a cell for matching against categories: "" when undefined, translated text for
        /// translated strings, otherwise the datum formatted by XFormat.
        /// </summary>
        private string GetXFormattedValue(AlfaDataSet ds, int aRow, int iCol)
        {
            AlfaValue aValue = ds[aRow][iCol];
            if (!aValue.Defined())
                return "";
            if (aValue is AlfaStrValue && aValue.TranslationDefined())
                return (string)aValue.TranslatedDatum;

            return GetXFormattedValue(aValue.Datum);
        }

        /// <summary>
        /// Formats a category value: strings stay as they are, dates and doubles or floats use
        /// XFormat when set, otherwise short date or "N2", and any other type uses ToString. For
        /// example 3.14159 with no XFormat gives "3.14" in a culture using a decimal point, and
        /// null gives "".
        /// </summary>
        public string GetXFormattedValue(object aDatum)
        {
            if (aDatum == null)
                return "";

            string result = "";
            if (aDatum is string)
                result = (string)aDatum;
            else if (aDatum is DateTime)
            {
                if (bgDef.XFormat != "")
                {
                    try
                    {
                        result = ((DateTime)aDatum).ToString(bgDef.XFormat);
                    }
                    catch
                    {
                        result = ((DateTime)aDatum).ToShortDateString();
                    }
                }
                else
                {
                        result = ((DateTime)aDatum).ToShortDateString();
                }
            }
            else if (aDatum is double || aDatum is float)
                if (bgDef.XFormat != "")
                {
                    try
                    {
                        result = Convert.ToDouble(aDatum).ToString(bgDef.XFormat);
                    }
                    catch
                    {
                        result = Convert.ToDouble(aDatum).ToString("N2");
                    }
                }
                else
                {
                    result = Convert.ToDouble(aDatum).ToString("N2");
                }
            else
                result = aDatum.ToString();

            return result;
        }

    }
}
