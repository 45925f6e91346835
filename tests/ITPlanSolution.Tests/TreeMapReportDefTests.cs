using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// A tree map definition is stored as its XML and read back from it when the report opens again.
    /// </summary>
    public class TreeMapReportDefTests
    {
        [Fact]
        public void TheClassIconOfANewTreeMapSurvivesASaveAndReload()
        {
            TreeMapReportDef def = new TreeMapReportDef { Layout = TreeMapLayout.TreeMap, ShowClassIcon = true };

            TreeMapReportDef reloaded = new TreeMapReportDef();
            reloaded.ReadXml(XmlSerializableUtils.WriteXml(def));

            Assert.True(reloaded.ShowClassIcon);
        }
    }
}
