// Stand-in for General SQL Parser's TMergeSqlStatement (gudusoft, not served by NuGet): only the members this
// product calls; the target table is TargetTable.
namespace gudusoft.gsqlparser.stmt
{
    public class TMergeSqlStatement : TCustomSqlStatement
    {
        internal TMergeSqlStatement()
            : base(ESqlStatementType.sstmerge)
        {
        }
    }
}
