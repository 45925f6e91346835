using Briritor.Extensions.ServiceNowDataGetter;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 026: a copy of an entry's execution instruction keeps its include-all-columns flag, which
    /// the import reads to fetch all columns.
    /// </summary>
    public class EntryExecutionInstructionTests
    {
        [Fact]
        public void CopyKeepsTheIncludeAllColumnsFlag()
        {
            var instruction = new EntryExecutionInstruction { DataConnectionName = "Prod", DataConnectionEntryName = "Incidents", bIncludeAllColumns = true };

            Assert.True(instruction.CreateCopy().bIncludeAllColumns);
        }
    }
}
