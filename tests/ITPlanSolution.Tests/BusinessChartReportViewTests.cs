/*
 * A test-only subclass of BusinessChart_ReportView sets the report definition and calls the
 * waterfall or scatter builder on a fresh presentation object. Each test then turns the resulting
 * chart into FusionCharts options JSON and checks the chart type, the labels, the sum markers and
 * the series.
 */
using System.Linq;
using AlfaCore;
using Newtonsoft.Json.Linq;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The business chart report view draws its chart from the rows of its query. A waterfall:
    /// the value rows as steps, the rows whose sum info column says "Subtotal" or "Total" as sum
    /// bars. A scatter chart: one point per row, one series per value of the series column.
    /// </summary>
    public class BusinessChartReportViewTests
    {
        /// <summary>
        /// The subclass reaches the base view's reportDef field and its chart builders, which are
        /// not called directly from outside the class.
        /// </summary>
        private class ChartReportView : BusinessChart_ReportView
        {
            public AlfaFusionChartsBusinessGraphicBase Draw(BusinessChartReportDef aDef, AlfaDataSet ds)
            {
                // The definition must be set before drawing, because the builders are given only
                // the presentation object and the rows.
                reportDef = aDef;
                // The presentation object gets no view or control, only a new model source.
                var po = new AlfaPresentationBusinessGraphics(null, null) { ModelSource = new AlfaModelSource(true) };
                if (aDef.BusinessGraphicType == BusinessChartReportType.WaterFallChart)
                    CreateWaterfallChart(po, ds);
                else
                    CreateScatterChart(po, ds);
                // The builder leaves the chart on the presentation object's GraphicObject, which
                // is cast to the FusionCharts base type here.
                return (AlfaFusionChartsBusinessGraphicBase)po.GraphicObject;
            }
        }

        [Fact]
        public void SumInfoRowsBecomeSumBars()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            var ds = new AlfaDataSet();
            ds.AddColumn("Step", AlfaValueType.String);
            ds.AddColumn("Amount", AlfaValueType.Integer);
            ds.AddColumn("Kind", AlfaValueType.String);
            // Rows Budget 100 and Costs -30 are steps, Q1 is a subtotal, Sales 50 is a step, and
            // End is the total.
            foreach (var (step, amount, kind) in new[] { ("Budget", 100, ""), ("Costs", -30, ""), ("Q1", 0, "Subtotal"), ("Sales", 50, ""), ("End", 0, "Total") })
            {
                AlfaDataSetRow row = ds.AddEmptyRow();
                row[0].Set(step);
                row[1].Set(amount);
                row[2].Set(kind);
            }
            // The Kind column, named in SumColumn, holds the Subtotal and Total markers; Amount
            // holds the values.
            var def = new BusinessChartReportDef { BusinessGraphicType = BusinessChartReportType.WaterFallChart, XColumns = "Step", YColumn = "Amount", SumColumn = "Kind" };

            var chart = new ChartReportView().Draw(def, ds);

            JObject json = chart.CreateFusionChartsOptionsModel("c", 400, 300, true);
            Assert.Equal("waterfall2d", (string)json["type"]);
            JArray data = (JArray)json["dataSource"]["data"];
            // Labels follow the row order, sum rows included.
            Assert.Equal(new[] { "Budget", "Costs", "Q1", "Sales", "End" }, data.Select(d => (string)d["label"]));
            Assert.Equal("-30", (string)data[1]["value"]);
            // The subtotal row is marked issum 1 with cumulative 0, so its bar is not added up
            // from the start.
            Assert.Equal("1", (string)data[2]["issum"]);
            Assert.Equal("0", (string)data[2]["cumulative"]);
            // The total row has issum but no cumulative key, unlike the subtotal.
            Assert.Equal("1", (string)data[4]["issum"]);
            Assert.Null(data[4]["cumulative"]);
            // Plain value rows carry no issum key at all.
            Assert.Null(data[0]["issum"]);
            // showSumAtEnd is 0, so no extra end bar is added besides the End row.
            Assert.Equal("0", (string)json["dataSource"]["chart"]["showSumAtEnd"]);
        }

        [Fact]
        public void ScatterRowsBecomePointsOfTheirSeries()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            var ds = new AlfaDataSet();
            ds.AddColumn("Kind", AlfaValueType.String);
            ds.AddColumn("Cost", AlfaValueType.Integer);
            ds.AddColumn("Value", AlfaValueType.Integer);
            // App appears twice, as (1,5) and (4,7), and Infra once, as (2,3).
            foreach (var (kind, cost, value) in new[] { ("App", 1, 5), ("Infra", 2, 3), ("App", 4, 7) })
            {
                AlfaDataSetRow row = ds.AddEmptyRow();
                row[0].Set(kind);
                row[1].Set(cost);
                row[2].Set(value);
            }
            // Kind splits the rows into series, Cost gives x and Value gives y.
            var def = new BusinessChartReportDef { BusinessGraphicType = BusinessChartReportType.ScatterChart, SerieColumns = "Kind", XColumns = "Cost", YColumn = "Value" };

            JObject json = new ChartReportView().Draw(def, ds).CreateFusionChartsOptionsModel("c", 400, 300, true);

            Assert.Equal("scatter", (string)json["type"]);
            JArray series = (JArray)json["dataSource"]["dataset"];
            // The series are listed in order of first appearance, App before Infra.
            Assert.Equal(new[] { "App", "Infra" }, series.Select(d => (string)d["seriesname"]));
            // The App series keeps both of its rows, in row order, as x:y pairs.
            Assert.Equal(new[] { "1:5", "4:7" }, series[0]["data"].Select(p => (string)p["x"] + ":" + (string)p["y"]));
        }
    }
}
