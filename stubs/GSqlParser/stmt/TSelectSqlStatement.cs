// Stand-in for General SQL Parser's TSelectSqlStatement (gudusoft, not served by NuGet): only the
// members this product calls.
using System.Collections.Generic;
using gudusoft.gsqlparser.nodes;

namespace gudusoft.gsqlparser.stmt
{
    /// <summary>
    /// A query. A UNION, EXCEPT or INTERSECT has its two sides in LeftStmt and RightStmt and no
    /// select list of its own.
    /// </summary>
    public class TSelectSqlStatement : TCustomSqlStatement
    {
        private TGroupBy groupByClause;

        internal TSelectSqlStatement()
            : base(ESqlStatementType.sstselect)
        {
        }

        public ESetOperatorType SetOperatorType { get; internal set; }

        public ESetOperatorType SetOperator => SetOperatorType;

        public TSelectSqlStatement LeftStmt { get; internal set; }

        public TSelectSqlStatement RightStmt { get; internal set; }

        public TOrderBy OrderbyClause { get; internal set; }

        /// <summary>
        /// GROUP BY with its HAVING. Setting it to null removes both from the statement text.
        /// </summary>
        public TGroupBy GroupByClause
        {
            get
            {
                return groupByClause;
            }
            set
            {
                if (value == null && groupByClause != null && groupByClause.HasTokens)
                {
                    groupByClause.String = string.Empty;
                }
                groupByClause = value;
            }
        }

        /// <summary>
        /// COMPUTE is not read by this parse; always null.
        /// </summary>
        public TParseTreeNode ComputeClause => null;

        internal void SetGroupBy(TGroupBy groupBy)
        {
            groupByClause = groupBy;
        }

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            foreach (var child in base.GetChildren())
            {
                yield return child;
            }
            yield return LeftStmt;
            yield return RightStmt;
            yield return groupByClause;
            yield return OrderbyClause;
        }
    }
}
