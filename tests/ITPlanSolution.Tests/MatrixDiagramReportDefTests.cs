using AlfaCore;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// A matrix report definition is kept as XML in the view's control; its name must come back
    /// when the definition is read again.
    /// </summary>
    public class MatrixDiagramReportDefTests
    {
        [Fact]
        public void TheNameOfADefinitionIsReadBackFromItsXml()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);
            MatrixDiagramReportDef def = new MatrixDiagramReportDef(ms) { Name = "Capabilities by Region" };
            string xml = QuanoLix.XmlSerializableUtils.WriteXml(def);

            MatrixDiagramReportDef read = new MatrixDiagramReportDef(ms);
            read.ReadXml(xml);

            Assert.Equal("Capabilities by Region", read.Name);
        }
    }
}
