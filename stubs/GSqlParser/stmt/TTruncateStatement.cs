// Stand-in for General SQL Parser's TTruncateStatement (gudusoft, not served by NuGet): only the
// members this product calls.
using gudusoft.gsqlparser.nodes;

namespace gudusoft.gsqlparser.stmt
{
    public class TTruncateStatement : TCustomSqlStatement
    {
        internal TTruncateStatement()
            : base(ESqlStatementType.sstmssqltruncate)
        {
        }

        public TObjectName TableName { get; internal set; }
    }
}
