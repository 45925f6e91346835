// Stand-in for General SQL Parser's TResultColumn (gudusoft, not served by NuGet): only the
// members this product calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// One column of a select list: its expression and alias.
    /// </summary>
    public class TResultColumn : TParseTreeNode
    {
        internal TResultColumn()
        {
        }

        public TExpression Expr { get; internal set; }

        public TAliasClause AliasClause { get; internal set; }

        /// <summary>
        /// The alias, or null when the column has none.
        /// </summary>
        public string ColumnAlias => AliasClause?.AliasName;

        /// <summary>
        /// The column's name when the column is a plain column reference, otherwise null.
        /// </summary>
        public string ColumnNameOnly => Expr != null && Expr.ExpressionType == EExpressionType.simple_object_name_t ? Expr.ObjectOperand?.ColumnNameOnly : null;

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return Expr;
        }
    }
}
