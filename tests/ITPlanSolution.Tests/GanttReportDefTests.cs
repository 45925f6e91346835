using AlfaCore;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// A Gantt definition is stored as its XML and read back from it when the report opens again.
    /// </summary>
    public class GanttReportDefTests
    {
        [Fact]
        public void TheLabelDefinitionSurvivesASaveAndReload()
        {
            GanttReportDef def = new GanttReportDef { Caption = "Roadmap" };
            def.LabelDef.LabelTextColumn = "Name";
            def.LabelDef.LabelBackgroundColorColumn = "Color";

            GanttReportDef reloaded = new GanttReportDef();
            reloaded.ReadXml(XmlSerializableUtils.WriteXml(def));

            Assert.Equal("Name", reloaded.LabelDef.LabelTextColumn);
            Assert.Equal("Color", reloaded.LabelDef.LabelBackgroundColorColumn);
        }
    }
}
