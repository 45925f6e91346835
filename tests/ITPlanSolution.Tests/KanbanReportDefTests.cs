using AlfaCore;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// A lane report keeps its class entries in its saved definition; what an entry was set to
    /// must come back when the definition is read again, as KanbanReport reads it.
    /// </summary>
    public class KanbanReportDefTests
    {
        [Fact]
        public void ALaneEntryThatCreatesObjectsStillCreatesThemAfterReload()
        {
            AlfaRunTimeEnv.InitAssemblyManager();
            AlfaModelSource ms = new AlfaModelSource(true);

            KanbanReportDef def = new KanbanReportDef(ms) { Type = KanbanReportDef.ReportType.RowLane };
            def.Entries.Add(new KanbanReportDef.ClassEntry { ClassName = "Application", EnableObjectCreation = true });
            string xml = XmlSerializableUtils.WriteXml(def);

            KanbanReportDef read = new KanbanReportDef(ms);
            read.ReadXml(xml);

            Assert.Single(read.Entries);
            Assert.True(read.Entries[0].EnableObjectCreation);
        }
    }
}
