using System.Linq;
using AlfaCore;
using Newtonsoft.Json.Linq;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// A business chart report of type waterfall draws one bar per row of its query: the value
    /// rows as steps, the rows whose sum info column says "Subtotal" or "Total" as sum bars.
    /// </summary>
    public class WaterfallChartTests
    {
        private class WaterfallReportView : BusinessChart_ReportView
        {
            public AlfaFusionChartsBusinessGraphicBase Draw(BusinessChartReportDef aDef, AlfaDataSet ds)
            {
                reportDef = aDef;
                var po = new AlfaPresentationBusinessGraphics(null, null) { ModelSource = new AlfaModelSource(true) };
                CreateWaterfallChart(po, ds);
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
            foreach (var (step, amount, kind) in new[] { ("Budget", 100, ""), ("Costs", -30, ""), ("Q1", 0, "Subtotal"), ("Sales", 50, ""), ("End", 0, "Total") })
            {
                AlfaDataSetRow row = ds.AddEmptyRow();
                row[0].Set(step);
                row[1].Set(amount);
                row[2].Set(kind);
            }
            var def = new BusinessChartReportDef { BusinessGraphicType = BusinessChartReportType.WaterFallChart, XColumns = "Step", YColumn = "Amount", SumColumn = "Kind" };

            var chart = new WaterfallReportView().Draw(def, ds);

            JObject json = chart.CreateFusionChartsOptionsModel("c", 400, 300, true);
            Assert.Equal("waterfall2d", (string)json["type"]);
            JArray data = (JArray)json["dataSource"]["data"];
            Assert.Equal(new[] { "Budget", "Costs", "Q1", "Sales", "End" }, data.Select(d => (string)d["label"]));
            Assert.Equal("-30", (string)data[1]["value"]);
            Assert.Equal("1", (string)data[2]["issum"]);
            Assert.Equal("0", (string)data[2]["cumulative"]);
            Assert.Equal("1", (string)data[4]["issum"]);
            Assert.Null(data[4]["cumulative"]);
            Assert.Null(data[0]["issum"]);
            Assert.Equal("0", (string)json["dataSource"]["chart"]["showSumAtEnd"]);
        }
    }
}
