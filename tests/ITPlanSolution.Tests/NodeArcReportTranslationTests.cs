using AlfaCore;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The translation scan asks a node/arc report's handler for its texts as it asks every report
    /// template: the handler named by the report view (ITPlan, ITPlanSolution.NodeArcReport),
    /// created by the report, its context set; the texts come from the node/arc definition in the
    /// view's diagram control (the names of its indicator rules).
    /// </summary>
    public class NodeArcReportTranslationTests
    {
        [Fact]
        public void TheNodeArcReportHandlerGivesTheIndicatorRuleNamesOfItsDefinition()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);

            NodeArcReportDef def = new NodeArcReportDef();
            def.IndicatorRules.Add(new ReportIndicatorRule { Name = "Overdue Interfaces" });

            AlfaViewDef view = new AlfaViewDef { Name = "Report_View", AssemblyName = "ITPlan", AssemblyClass = "ITPlanSolution.NodeArcReport" };
            view.Controls.Add(new AlfaControlDef { Name = "Diagram", Type = AlfaControlDef.PRESENTATION, SubType = "Diagram", XmlDef = XmlSerializableUtils.WriteXml(def) });
            AlfaReport report = new AlfaReport("Interfaces") { Template = "NodeArcReport", ViewDef = view };

            ITranslatableReportTemplate handler = report.CreateReportHandler(ms) as ITranslatableReportTemplate;
            Assert.IsType<NodeArcReport>(handler);
            ((AlfaExecutable)handler).SetContext(ms.Context);
            AlfaStrArray texts = handler.GetTranslatableStrings(report);

            Assert.Contains("Overdue Interfaces", texts);
        }
    }
}
