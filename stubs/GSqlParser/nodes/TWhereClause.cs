// Stand-in for General SQL Parser's TWhereClause (gudusoft, not served by NuGet): only the members
// this product calls.
using System.Collections.Generic;

namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// A WHERE clause. Setting Condition writes the new condition's text in place of the old one;
    /// an empty condition removes the clause from the statement text.
    /// </summary>
    public class TWhereClause : TParseTreeNode
    {
        private TExpression condition;

        internal TWhereClause()
        {
        }

        public TExpression Condition
        {
            get
            {
                return condition;
            }
            set
            {
                string newText = value?.ToString() ?? string.Empty;
                if (condition != null && condition.HasTokens)
                {
                    condition.String = newText;
                    if (newText.Trim().Length == 0)
                    {
                        String = string.Empty;
                    }
                }
                condition = value;
            }
        }

        internal void SetCondition(TExpression expression)
        {
            condition = expression;
        }

        internal override IEnumerable<TParseTreeNode> GetChildren()
        {
            yield return condition;
        }
    }
}
