using System.Linq;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The meta-model analyzer's usage scan creates a custom report's handler by the names its view
    /// gives (AlfaReport.CreateReportHandler) and asks it for the objects the report uses: a diagram
    /// view report names the diagram definition its diagram control's definition holds.
    /// </summary>
    public class DiagramViewReportUsageTests
    {
        [Fact]
        public void TheUsageScanFindsTheDiagramDefinitionOfADiagramViewReport()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            AlfaReport report = new AlfaReport("Landscape");
            AlfaViewDef viewDef = new AlfaViewDef();
            viewDef.AssemblyName = "ITPlan";
            viewDef.AssemblyClass = "ITPlanSolution.DiagramViewReport";
            AlfaControlDef diagram = new AlfaControlDef();
            diagram.Type = "Presentation";
            diagram.SubType = "Diagram";
            diagram.XmlDef = XmlSerializableUtils.WriteXml(new DiagramViewReportDef { DiagramDef = "ApplicationLandscape" });
            viewDef.Controls.Add(diagram);
            report.ViewDef = viewDef;

            IMetamodelObjectsConsumer consumer = report.CreateReportHandler(ms) as IMetamodelObjectsConsumer;

            Assert.NotNull(consumer);
            MetamodelObjectIdentifier used = Assert.Single(consumer.EnumerateUsedObjects(report, null).ToList());
            Assert.Equal("DiagramDefinition", used.Type);
            Assert.Equal("ApplicationLandscape", used.Name);
            Assert.Empty(consumer.EnumerateUsedObjects(report, "Report"));
        }
    }
}
