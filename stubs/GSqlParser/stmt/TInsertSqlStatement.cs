// Stand-in for General SQL Parser's TInsertSqlStatement (gudusoft, not served by NuGet): only the
// members this product calls.
using System.Collections.Generic;
using gudusoft.gsqlparser.nodes;

namespace gudusoft.gsqlparser.stmt
{
    public class TInsertSqlStatement : TCustomSqlStatement
    {
        internal TInsertSqlStatement()
            : base(ESqlStatementType.sstinsert)
        {
        }

        public EInsertSource InsertSource { get; internal set; }

        /// <summary>
        /// The query of INSERT ... SELECT.
        /// </summary>
        public TSelectSqlStatement SubQuery { get; internal set; }

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            foreach (var child in base.GetChildren())
            {
                yield return child;
            }
            yield return SubQuery;
        }
    }
}
