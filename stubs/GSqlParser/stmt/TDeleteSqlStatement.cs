// Stand-in for General SQL Parser's TDeleteSqlStatement (gudusoft, not served by NuGet): only the members this
// product calls; the target table is TargetTable.
namespace gudusoft.gsqlparser.stmt
{
    public class TDeleteSqlStatement : TCustomSqlStatement
    {
        internal TDeleteSqlStatement()
            : base(ESqlStatementType.sstdelete)
        {
        }
    }
}
