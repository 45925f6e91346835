/*
 * Draws a cost chart for an ICT object over the fiscal years between its StartDate and EndDate.
 * OnGetData reads the selected cost types, chart type and optional currency from the view context
 * and asks the monetary object manager for lifecycle costs per fiscal year. It reads the returned
 * data set by fixed row positions and by columns named after years. A line chart shows four series
 * with an empty padding year at each end, while any other chart type gives a stacked bar chart of
 * the first two rows only.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Globalization;
using System.Text;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ObdaLix;
using PrideRen;
using MibeNor;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lucene.Net.Codecs;
using ZendeLin;
using System.Drawing;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Data.Common;
using FlexCel.Core;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
    public class ICTO_LifecycleCostsChart: AlfaExecutable
	{
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {

            
                MonetaryManagerDef monetaryMangerDef = MonetaryManagerDef.GetDefinition(Cntx);
                AlfaRefArray costTypes = Cntx.GetRefArrayValue(anObject.ContextReference, "CostTypes");
                // With no cost types selected no graphic is assigned at all.
                if (costTypes.Count == 0)
                {
                    return;
                }
                string chartType = Cntx.GetStrValue(anObject.ContextReference, "ChartType");
                DateTime startDate = Cntx.GetDateTimeValue(anObject.BaseReference, "StartDate");
                // A missing date falls back to today, so with both missing the range is the
                // current fiscal year only.
                if (startDate == DateTime.MinValue)
                {
                    startDate = DateTime.Today;
                }
                DateTime endDate = Cntx.GetDateTimeValue(anObject.BaseReference, "EndDate");
                if (endDate == DateTime.MinValue)
                {
                    endDate = DateTime.Today;
                }
                // Swapping keeps the year loops ascending: start 2027 and end 2024 become 2024 to
                // 2027.
                if (startDate > endDate)
                {
                    DateTime temp = startDate;
                    startDate = endDate;
                    endDate = temp;
                }
                // These are fiscal years from the monetary definition, not calendar years, and
                // they name the data-set columns read below.
                int startYear = monetaryMangerDef.GetFiscalYear(startDate);
                int endYear = monetaryMangerDef.GetFiscalYear(endDate);

                MonetaryObjectManager monetaryObjectManager = new MonetaryObjectManager(Cntx);
                AlfaReference curDef = Cntx.GetRefValue((AlfaCore.IAlfaInstance)anObject.ContextInstance, "Currency");
                // An empty Currency leaves the manager's default in place; either way its symbol
                // is appended to the Y axis title.
                if (!curDef.IsEmpty)
                {
                    monetaryObjectManager.SetDefaultCurrency(curDef);
                }

                AlfaDataSet dataSet = monetaryObjectManager.GetICTObjectLifecycleCosts(anObject.BaseReference, costTypes, startYear, endYear);

                string currency = " (" + monetaryObjectManager.DefaultCurrency.Symbol + ")";

                if (chartType == "Line")
                {
                    AlfaLinechartGraphic chart = new AlfaLinechartGraphic();
                    anObject.GraphicObject = chart;
                    chart.XValueFormat = "yyyy";
                    chart.Header = Tr.TranslateMM(anObject.Control.View.ViewDef.Caption);
                    chart.XAxisName = SolTr.Translate("Years");
                    chart.YAxisName = SolTr.Translate("Costs") + currency;

                    // X values and series items are filled in the same loop so every series has
                    // one item per x value. Series names come from the Name column of rows 0, 1, 3
                    // and 4; row 2 is not charted.
                    AlfaDTArray xnumbers = new AlfaDTArray();
                    //'CapEX', 'OpEX', 'Inflation', 'Financing'
                    AlfaLineChartSerie serieCapex = new AlfaLineChartSerie(dataSet.GetString(0, "Name"));
                    AlfaLineChartSerie serieOpex = new AlfaLineChartSerie(dataSet.GetString(1, "Name"));
                    AlfaLineChartSerie serieInflation = new AlfaLineChartSerie(dataSet.GetString(3, "Name"));
                    AlfaLineChartSerie serieFinancing = new AlfaLineChartSerie(dataSet.GetString(4, "Name"));
                    // Double.MinValue marks a point as missing, which the padding years use.
                    chart.MissingValue = Double.MinValue;
                    // The loop runs one year past each end: fiscal years 2024 to 2026 give x
                    // values 2023 through 2027, where 2023 and 2027 carry missing values on all
                    // four series and only widen the axis.
                    for (int i = startYear - 1; i <= endYear + 1; i++)
                    {
                        double val = 0;
                        AlfaLinechartItem item = null;
                        if (i == startYear - 1 || i == endYear + 1)
                        {
                            val = Double.MinValue;
                            item = new AlfaLinechartItem(val);
                            serieCapex.Items.Add(item);
                            item = new AlfaLinechartItem(val);
                            serieOpex.Items.Add(item);
                            item = new AlfaLinechartItem(val);
                            serieInflation.Items.Add(item);
                            item = new AlfaLinechartItem(val);
                            serieFinancing.Items.Add(item);
                            xnumbers.Add(new DateTime(i, 1, 1));
                        }
                        else
                        {
                            string sYear = i.ToString(CultureInfo.InvariantCulture);
                            // A year with no column of its own is skipped for both the x axis and
                            // the series, which keeps items aligned with x values.
                            if (dataSet.Columns.IndexOf(sYear) != -1)
                            {
                                xnumbers.Add(new DateTime(i, 1, 1));
                                //'CapEX', 'OpEX', 'Inflation', 'Financing'
                                val = dataSet.GetReal(0, sYear);
                                // A Double.MinValue read from the cost data is drawn as 0 rather
                                // than as a missing point.
                                if (val == Double.MinValue)
                                {
                                    val = 0;
                                }
                                item = new AlfaLinechartItem(val);
                                serieCapex.Items.Add(item);
                                val = dataSet.GetReal(1, sYear);
                                if (val == Double.MinValue)
                                {
                                    val = 0;
                                }
                                item = new AlfaLinechartItem(val);
                                serieOpex.Items.Add(item);
                                val = dataSet.GetReal(3, sYear);
                                if (val == Double.MinValue)
                                {
                                    val = 0;
                                }
                                item = new AlfaLinechartItem(val);
                                serieInflation.Items.Add(item);
                                val = dataSet.GetReal(4, sYear);
                                if (val == Double.MinValue)
                                {
                                    val = 0;
                                }
                                item = new AlfaLinechartItem(val);
                                serieFinancing.Items.Add(item);
                            }
                        }
                    }
                    // Only the collected x values go onto the axis, matching the item count of
                    // each series.
                    for (int i = 0; i < xnumbers.Count; i++)
                    {
                        chart.LinechartData.XAxis.Add(xnumbers[i]);
                    }
                    //'CapEX', 'OpEX', 'Inflation', 'Financing'

                    serieCapex.Color = Color.MediumSlateBlue;
                    serieOpex.Color = Color.DarkMagenta;
                    serieInflation.Color = Color.LightCoral;
                    serieFinancing.Color = Color.DarkCyan;

                    chart.LinechartData.Series.Add(serieCapex);
                    chart.LinechartData.Series.Add(serieOpex);
                    chart.LinechartData.Series.Add(serieInflation);
                    chart.LinechartData.Series.Add(serieFinancing);
                }
                else
                {
                    // Any chart type other than Line falls through to this stacked column chart.
                    AlfaBarchartGraphics chart = new AlfaBarchartGraphics();
                    anObject.GraphicObject = chart;
                    chart.Header = Tr.TranslateMM(anObject.Control.View.ViewDef.Caption);
                    chart.Horizontal = false;
                    chart.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Stacked;
                    chart.WriteValues = true;
                    chart.CumulativeValues = true;
                    chart.XAxisName = SolTr.Translate("Years");
                    chart.YAxisName = SolTr.Translate("Costs") + currency;
                    // Bar values are written as whole numbers.
                    chart.ValueTagFormat = "#0";
                    // The value-tag text attributes are cloned, recolored white and assigned back,
                    // so the change is made on a copy of the style's attributes.
                    TextAttributes attributes = (TextAttributes)chart.Style.ValueTagsTextAttributes.Clone();
                    attributes.Color = Color.White;
                    chart.Style.ValueTagsTextAttributes = attributes;
                    AlfaStrArray labelx = new AlfaStrArray();
                    //'CapEX', 'OpEX', 'Inflation', 'Financing'
                    AlfaBarchartSerie serieCapex = new AlfaBarchartSerie(dataSet.GetString(0, "Name"));
                    AlfaBarchartSerie serieOpex = new AlfaBarchartSerie(dataSet.GetString(1, "Name"));
                    // Unlike the line chart, the bars cover exactly startYear to endYear with no
                    // padding years, and only rows 0 and 1 are used.
                    for (int i = startYear; i <= endYear; i++)
                    {
                        string sYear = i.ToString(CultureInfo.InvariantCulture);
                        if (dataSet.Columns.IndexOf(sYear) != -1)
                        {
                            labelx.Add(sYear);
                            //'CapEX', 'OpEX', 'Inflation', 'Financing'
                            double val = dataSet.GetReal(0, sYear);
                            if (val == Double.MinValue)
                            {
                                val = 0;
                            }
                            AlfaBarchartItem item = new AlfaBarchartItem(val);
                            serieCapex.Items.Add(item);
                            val = dataSet.GetReal(1, sYear);
                            if (val == Double.MinValue)
                            {
                                val = 0;
                            }
                            item = new AlfaBarchartItem(val);
                            serieOpex.Items.Add(item);
                        }
                    }
                    //'CapEX', 'OpEX', 'Inflation', 'Financing'

                    serieCapex.Color = Color.MediumSlateBlue;
                    serieOpex.Color = Color.DarkMagenta;
                    chart.BarchartData.Labels = labelx;
                    // Series are added OpEx first, then CapEx, the reverse of the order used for
                    // the line chart.
                    chart.BarchartData.Series.Add(serieOpex);
                    chart.BarchartData.Series.Add(serieCapex);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

     
    }
}
