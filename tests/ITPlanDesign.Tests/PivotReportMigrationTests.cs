using AlfaCore;
using ITPlanSolution;
using QuanoLix;
using Xunit;

namespace ITPlanDesign.Tests
{
    /// <summary>
    /// The pivot-table upgrade step (CustomPivotTableReport_Migration) retires the custom pivot
    /// table reports that still show the Active Analysis component: those whose pivot definition,
    /// in the HtmlView control of the report's view, was not written by the PivotGrid definition
    /// (CustomPivotTableDef) the designers write today.
    /// </summary>
    public class PivotReportMigrationTests
    {
        private static AlfaReport PivotReport(string aPivotXml)
        {
            AlfaControlDef control = new AlfaControlDef { Type = "Presentation", SubType = "HtmlView", XmlDef = aPivotXml };
            AlfaViewDef view = new AlfaViewDef();
            view.Controls.Add(control);
            return new AlfaReport("Costs") { Template = "CustomPivotTable", ViewDef = view, State = AlfaReport.States.Active };
        }

        [Fact]
        public void OnlyAPivotDefinitionNotWrittenForThePivotGridCountsAsActiveAnalysis()
        {
            CustomPivotTableDef current = new CustomPivotTableDef { QueryString = "SELECT Name FROM Application" };
            AlfaReport upToDate = PivotReport(current.WriteXml());
            AlfaReport activeAnalysis = PivotReport("<CustomPivotTableDef SourceType=\"MDX\" QueryString=\"SELECT Name FROM Application\"/>");

            Assert.False(AlfaReportManager.IsCustomPivotTableReportWithActiveAnalysisComponent(upToDate));
            Assert.True(AlfaReportManager.IsCustomPivotTableReportWithActiveAnalysisComponent(activeAnalysis));

            activeAnalysis.Template = "CustomGridReport";
            Assert.False(AlfaReportManager.IsCustomPivotTableReportWithActiveAnalysisComponent(activeAnalysis));
        }
    }
}
