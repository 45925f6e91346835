using AlfaCore;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The translation scan asks a report's handler for its texts as AlfaTranslationScanner does:
    /// the handler named by the report view (ITPlan, ITPlanSolution.CustomGanttReport), created by
    /// the report, its context set; the texts come from the Gantt definition in the view's Gantt
    /// control.
    /// </summary>
    public class GanttReportTranslationTests
    {
        [Fact]
        public void TheGanttReportHandlerGivesTheTextsOfItsDefinition()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);

            GanttReportDef def = new GanttReportDef { Caption = "Roadmap" };
            GanttReportItem item = new GanttReportItem { Name = "Projects" };
            GanttReportItem child = new GanttReportItem { Name = "Phases" };
            child.Milestones.Add(new GanttReportMilestone { Name = "Gate", Label = "Go-live", Hint = "Planned go-live" });
            item.Items.Add(child);
            def.Items.Add(item);

            AlfaViewDef view = new AlfaViewDef { Name = "Report_View", AssemblyName = "ITPlan", AssemblyClass = "ITPlanSolution.CustomGanttReport" };
            AlfaControlDef panel = new AlfaControlDef { Name = "Panel", Type = "Panel" };
            panel.Controls.Add(new AlfaControlDef { Name = "Gantt", Type = AlfaControlDef.PRESENTATION, SubType = PresentationSubTypes.GanttDiagram, XmlDef = XmlSerializableUtils.WriteXml(def) });
            view.Controls.Add(panel);
            AlfaReport report = new AlfaReport("Roadmap") { Template = "CustomGantt", ViewDef = view };

            ITranslatableReportTemplate handler = report.CreateReportHandler(ms) as ITranslatableReportTemplate;
            Assert.NotNull(handler);
            ((AlfaExecutable)handler).SetContext(ms.Context);
            AlfaStrArray texts = handler.GetTranslatableStrings(report);

            Assert.Contains("Roadmap", texts);
            Assert.Contains("Go-live", texts);
            Assert.Contains("Planned go-live", texts);
        }
    }
}
