// Stand-in for General SQL Parser's TUpdateSqlStatement (gudusoft, not served by NuGet): only the members this
// product calls; the target table is TargetTable.
namespace gudusoft.gsqlparser.stmt
{
    public class TUpdateSqlStatement : TCustomSqlStatement
    {
        internal TUpdateSqlStatement()
            : base(ESqlStatementType.sstupdate)
        {
        }
    }
}
