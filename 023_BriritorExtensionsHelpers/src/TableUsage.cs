using QuanoLix;
using static AlfaCore.DatabaseTableUsageModel.DatabaseTableUsageEntry;

namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// One ALFA_TABLE_USAGE instance: the table its owner uses, how it is used and whether its
    /// indices are rebuilt afterwards.
    /// </summary>
    public class TableUsage
    {
        public AlfaReference REFSTR { get; set; }
        public AlfaReference Owner { get; set; }
        public string TableName { get; set; }
        public TableUsageMode UsageMode { get; set; }
        public bool RebuildIndex { get; set; }
    }
}
