using AlfaCore;
using GaldaTo;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The text of a monitor's changes, as the monitor jobs put it into their mails.
    /// </summary>
    public class MonitorObjectChangesTests
    {
        [Fact]
        public void ValuesOfAListEntryWithoutNameOrIdAreIndentedOneLevel()
        {
            MonitorObjectChanges entry = new MonitorObjectChanges();
            entry.Values.Add("Status", new AlfaStrValue("Done"));
            MonitorObjectChangesArray list = new MonitorObjectChangesArray();
            list.Add(entry);
            MonitorObjectChanges changes = new MonitorObjectChanges();
            changes.Values.Add("Tasks", list);

            Assert.Equal("Tasks\r\n\tStatus : Done\r\n", changes.GetChangedValues());
        }
    }
}
