// Stand-in for General SQL Parser's TMssqlBulkInsert (gudusoft, not served by NuGet): only the
// members this product calls.
using gudusoft.gsqlparser.nodes;

namespace gudusoft.gsqlparser.stmt.mssql
{
    public class TMssqlBulkInsert : TCustomSqlStatement
    {
        internal TMssqlBulkInsert()
            : base(ESqlStatementType.sstmssqlbulkinsert)
        {
        }

        public TObjectName TableName { get; internal set; }
    }
}
