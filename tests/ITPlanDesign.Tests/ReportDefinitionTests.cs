using System;
using System.IO;
using System.Reflection;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace ITPlanDesign.Tests
{
    /// <summary>
    /// The designers (094, 095) create their report definition from the solution assembly ITPlan
    /// and hand it on as XML: they write it with WriteXml and, pasting, read it back from the
    /// element that bears the definition's name.
    /// </summary>
    public class ReportDefinitionTests
    {
        [Fact]
        public void ATechnologyAdoptionDefinitionKeepsItsPointsQueryThroughTheDesignersXml()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            Type defType = ms.AssemblyManager.GetClass("ITPlan", "ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef");
            Assert.NotNull(defType);

            dynamic def = Activator.CreateInstance(defType);
            def.Width = 640;
            def.PointsQuery.ValueColName = "Phase";
            def.PointsQuery.Query = "SELECT Name, Phase FROM Technology";

            StringWriter text = new StringWriter();
            AlfaXmlWriter writer = new AlfaXmlWriter(text);
            def.WriteXml(writer);
            writer.Flush();

            dynamic pasted = Activator.CreateInstance(defType);
            pasted.ReadXml(text.ToString());

            Assert.Equal(640, (int)pasted.Width);
            Assert.Equal("Phase", (string)pasted.PointsQuery.ValueColName);
            Assert.Equal("SELECT Name, Phase FROM Technology", (string)pasted.PointsQuery.Query);
        }

        [Fact]
        public void ALaneReportDefinitionKeepsItsLanesThroughTheLaneDesignersXml()
        {
            // The lane designers (CustomLaneReport_DesignerWeb, DynamicLaneReport_DesignerWeb) store the
            // definition with report.WriteXml() into the control's XmlDef and read it back with ReadXml.
            ITPlanSolution.LaneReportDef def = new ITPlanSolution.LaneReportDef { ShowClassIcon = true };
            def.Lanes.Add(new ITPlanSolution.LaneDef { Name = "Applications" });
            def.Lanes.Add(new ITPlanSolution.LaneDef { Name = "Servers" });

            ITPlanSolution.LaneReportDef pasted = new ITPlanSolution.LaneReportDef();
            pasted.ReadXml(def.WriteXml());

            Assert.True(pasted.ShowClassIcon);
            Assert.Equal(2, pasted.Lanes.Count);
            Assert.Equal("Servers", ((ITPlanSolution.LaneDef)pasted.Lanes[1]).Name);
        }
    }
}
