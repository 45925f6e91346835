using AlfaCore;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// A new technology-adoption report gets its view from the handler's CreateView, and its
    /// designers (094/095) find the diagram's control through GetGraphicControlDef; the stored view
    /// XML names the control's sub type as the lookup compares it.
    /// </summary>
    public class TechnologyAdoptionReportViewTests
    {
        [Fact]
        public void TheDesignersFindTheDiagramControlOfTheCreatedView()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaReport report = new AlfaReport("Adoption");

            TechnologyAdoptionPhaseDiagramReport_ViewHandler.CreateView(ms, report);

            AlfaControlDef ctrl = TechnologyAdoptionPhaseDiagramReport_ViewHandler.GetGraphicControlDef(report.ViewDef);
            Assert.NotNull(ctrl);
            Assert.Equal("TechnologyAdoptionPhaseDiagram", ctrl.Name);
            Assert.Equal(AlfaControlDef.FILL, ctrl.Dock);
            Assert.Contains("SubType=\"BusinessGraphics\"", report.ObjectView);
        }
    }
}
