// Stand-in for General SQL Parser's TCustomSqlStatement (gudusoft, not served by NuGet): only the
// members this product calls.
using System.Collections.Generic;
using System.Linq;
using gudusoft.gsqlparser.nodes;

namespace gudusoft.gsqlparser
{
    /// <summary>
    /// A parsed statement. Its text is the run of source tokens it covers, so edits made to its
    /// clauses show in String and ToScript.
    /// </summary>
    public class TCustomSqlStatement : TParseTreeNode
    {
        private TCTEList cteList;

        internal TCustomSqlStatement(ESqlStatementType type)
        {
            sqlstatementtype = type;
        }

        public ESqlStatementType sqlstatementtype { get; internal set; }

        public TGSqlParser Gsqlparser { get; internal set; }

        public EDbVendor dbvendor { get; internal set; }

        /// <summary>
        /// The statements inside this one: the body of a procedure or block, the query of a view.
        /// </summary>
        public TStatementList Statements { get; } = new TStatementList();

        /// <summary>
        /// Every table source of the statement's FROM clause, joined tables included.
        /// </summary>
        public TTableList tables { get; } = new TTableList();

        /// <summary>
        /// The entries of the statement's FROM clause.
        /// </summary>
        public TJoinList joins { get; } = new TJoinList();

        public TWhereClause WhereClause { get; internal set; }

        /// <summary>
        /// The select list; for UPDATE, the SET assignments.
        /// </summary>
        public TResultColumnList ResultColumnList { get; internal set; }

        /// <summary>
        /// The WITH clause. Setting it to null removes the clause from the statement text.
        /// </summary>
        public TCTEList CteList
        {
            get
            {
                return cteList;
            }
            set
            {
                if (value == null && cteList != null && cteList.HasTokens)
                {
                    cteList.String = string.Empty;
                }
                cteList = value;
            }
        }

        public TReturningClause ReturningClause { get; internal set; }

        public TOutputClause OutputClause { get; internal set; }

        /// <summary>
        /// The table an INSERT, UPDATE, DELETE or MERGE writes to.
        /// </summary>
        public TTable TargetTable { get; internal set; }

        /// <summary>
        /// The first named table of the FROM clause, or the target table when there is none.
        /// </summary>
        public TTable FirstPhysicalTable => tables.FirstOrDefault(t => t.TableType == ETableSource.objectname) ?? TargetTable;

        /// <summary>
        /// The source tokens of this statement.
        /// </summary>
        public TSourceTokenList sourcetokenlist
        {
            get
            {
                var list = new List<TSourceToken>();
                if (HasTokens)
                {
                    for (int i = StartTokenIndex; i <= EndTokenIndex; i++)
                    {
                        list.Add(Tokens[i]);
                    }
                }
                return new TSourceTokenList(list);
            }
        }

        /// <summary>
        /// Adds a WHERE clause with the condition after the FROM clause (or at the end of the
        /// statement when there is no FROM).
        /// </summary>
        public void addWhereClause(string condition)
        {
            if (Tokens != null && WhereInsertTokenIndex >= 0)
            {
                Tokens[WhereInsertTokenIndex].astext += " WHERE " + condition;
            }
            else
            {
                AppendText(" WHERE " + condition);
            }
        }

        /// <summary>
        /// The token after which addWhereClause writes.
        /// </summary>
        internal int WhereInsertTokenIndex { get; set; } = -1;

        /// <summary>
        /// Expressions of the statement that belong to no clause above, such as the values of
        /// DECLARE and SET.
        /// </summary>
        internal List<TExpression> OtherExpressions { get; } = new List<TExpression>();

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return cteList;
            yield return TargetTable;
            yield return ResultColumnList;
            yield return joins;
            yield return WhereClause;
            foreach (var expression in OtherExpressions)
            {
                yield return expression;
            }
        }
    }
}
