/*
 * Traces one column reference in a parsed SQL statement back to the base-table columns that feed
 * it, following derived-table subqueries, CTEs and set operations. DoSearchForBaseObjects resolves
 * the reference's source table. A base table ends the path; otherwise the method finds which
 * select-list position the column occupies and hands that result column's expression to the nested
 * visitor. The visitor calls back into DoSearchForBaseObjects for every plain column name it
 * meets. The instance keeps its results and visited CTE names in fields, so each search runs on
 * one instance at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using gudusoft.gsqlparser;
using gudusoft.gsqlparser.nodes;
using gudusoft.gsqlparser.stmt;

namespace AlfaCore.QuerySemanticAnalysis
{
    internal class BaseObjectsFinder
    {
        /// <summary>
        /// Depth limit on the subquery/CTE chain. Past it, the path is logged and abandoned, and
        /// results found so far are kept.
        /// </summary>
        private const int maxRecursionLevel = 100;

        /// <summary>
        /// CTE names already expanded during the current search. Each CTE is followed at most once
        /// per SearchForBaseObjects call. This stops recursive CTEs from looping, and it also means
        /// a second reference to the same CTE in that search adds nothing.
        /// </summary>
        private List<string> usedCTENames = [];

        /// <summary>
        /// Column references whose source table is a base table, in the order they were found.
        /// Duplicates are not filtered here.
        /// </summary>
        private List<TObjectName> foundBaseObjects = [];

        /// <summary>
        /// Clears the state left by the previous search, then returns the instance's own list. A
        /// later call on the same instance clears the collection the caller already holds.
        /// </summary>
        public ICollection<TObjectName> SearchForBaseObjects(TObjectName objName)
        {
            usedCTENames.Clear();
            foundBaseObjects.Clear();
            DoSearchForBaseObjects(objName, 0);
            return foundBaseObjects;
        }

        private void DoSearchForBaseObjects(TObjectName objName, int aRecursionLevel)
        {
            string bareName = objName?.ColumnNameOnly;
            if (bareName.IsEmptyOrNull())
            {
                return;
            }

            TTable sourceTable = objName.SourceTable;
            if (sourceTable == null)
            {
                return;
            }

            // A reference straight into a base table is itself a result and needs no further
            // tracing.
            if (sourceTable.BaseTable)
            {
                foundBaseObjects.Add(objName);
                return;
            }

            if (maxRecursionLevel <= aRecursionLevel)
            {
                LogHelper.WriteDebug(
                    LogSubjects.Query,
                    Tr.Translate("Maximum recursion level exceeded in finding the table field name: ") + objName.ToString());
                return;
            }

            ++aRecursionLevel;

            // For a CTE the column's position comes from the CTE's own column list if it has one,
            // and otherwise from the subquery's select list.
            if (sourceTable.CTEName)
            {
                TCTE cte = sourceTable.CTE;
                if (cte == null)
                {
                    return;
                }

                string cteName = NativeQuerySemanticAnalyzerVisitor.Unquote(cte.TableName?.ObjectString);
                // An already expanded CTE, or one whose name cannot be read, stops this path.
                if (cteName.IsEmptyOrNull() || usedCTENames.Contains(cteName))
                {
                    return;
                }

                TSelectSqlStatement subquery = cte.Subquery;
                if (subquery == null)
                {
                    return;
                }

                usedCTENames.Add(cteName);
                int addedOrdinalIndex = -1;
                // With an explicit column list the match is by position. For example, in WITH c(a,
                // b) AS (SELECT x, y FROM t), a reference to c.b gives index 1, which leads to the
                // result column y.
                if (cte.ColumnList != null)
                {
                    for (int i = 0, len = cte.ColumnList.Count; i < len; ++i)
                    {
                        if (cte.ColumnList.getObjectName(i).ColumnNameOnly.Equals(bareName, StringComparison.OrdinalIgnoreCase))
                        {
                            addedOrdinalIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    addedOrdinalIndex = FindObjectPositionInSubquery(subquery, bareName);
                }

                if (addedOrdinalIndex >= 0)
                {
                    FindBaseObjectsInSubquery(subquery, addedOrdinalIndex, aRecursionLevel);
                }
            }
            else
            {
                // A derived table in FROM. An unmatched name gives -1, which
                // FindBaseObjectsInSubquery rejects.
                TSelectSqlStatement subquery = sourceTable.Subquery;
                if (subquery != null)
                {
                    int position = FindObjectPositionInSubquery(subquery, bareName);
                    FindBaseObjectsInSubquery(subquery, position, aRecursionLevel);
                }
            }
        }

        private void FindBaseObjectsInSubquery(TSelectSqlStatement aSubquery, int aPosition, int aRecursionLevel)
        {
            if (aSubquery == null || aPosition < 0)
            {
                return;
            }

            // A plain SELECT is resolved through the expression at the given position. A set
            // operation applies the same position to both branches, because a UNION's column 2 is
            // column 2 of every branch.
            if (aSubquery.SetOperatorType == ESetOperatorType.none)
            {
                TResultColumnList resultColList = aSubquery.ResultColumnList;
                if (resultColList == null || resultColList.Count <= aPosition)
                {
                    // в select-запросах, работающих с наборами, в наборах объявлено не столько результатов
                    return;
                }

                TExpression expr = resultColList.getResultColumn(aPosition).Expr;
                // Each step into a result expression adds one level, so nested subqueries count
                // towards maxRecursionLevel.
                var finder = new BaseObjectsFinderInExpression(this, ++aRecursionLevel);
                finder.Search(expr);
            }
            else
            {
                FindBaseObjectsInSubquery(aSubquery.LeftStmt, aPosition, aRecursionLevel);
                FindBaseObjectsInSubquery(aSubquery.RightStmt, aPosition, aRecursionLevel);
            }
        }

        private int FindObjectPositionInSubquery(TSelectSqlStatement aSubquery, string aNameToFind)
        {
            // The names of a set operation come from its leftmost part; LeftStmt is followed down
            // to the first statement that is not a set operation.
            TSelectSqlStatement leftmost = aSubquery;
            while (leftmost != null && leftmost.SetOperatorType != ESetOperatorType.none)
            {
                leftmost = leftmost.LeftStmt;
            }

            TResultColumnList resultColList = leftmost?.ResultColumnList;
            if (resultColList == null)
            {
                return -1;
            }

            // The first column whose alias or bare name matches, ignoring case, wins. For example,
            // in SELECT a AS x, b, "x" gives 0 and "b" gives 1.
            for (int i = 0, len = resultColList.Count; i < len; ++i)
            {
                TResultColumn rescol = resultColList.getResultColumn(i);
                if (aNameToFind.Equals(rescol.ColumnAlias, StringComparison.OrdinalIgnoreCase)
                    || aNameToFind.Equals(rescol.ColumnNameOnly, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Visits one result-column expression and sends every column name inside it back to the
        /// outer finder at the stored depth, so expressions such as a + b lead to both a and b.
        /// </summary>
        private class BaseObjectsFinderInExpression : TParseTreeVisitor
        {
            private readonly BaseObjectsFinder _parent;
            private int _recursionLevel;

            internal BaseObjectsFinderInExpression(BaseObjectsFinder aParent, int aRecursionLevel)
            {
                _parent = aParent;
                _recursionLevel = aRecursionLevel;
            }

            internal void Search(TExpression anExpression)
            {
                if (anExpression == null)
                {
                    return;
                }

                anExpression.acceptChildren(this);
            }

            public override void postVisit(TExpression node)
            {
                if (node.ExpressionType == EExpressionType.simple_object_name_t)
                {
                    _parent.DoSearchForBaseObjects(node.ObjectOperand, _recursionLevel);
                }
                else if (node.ExpressionType == EExpressionType.subquery_t)
                {
                    // A scalar subquery inside the expression contributes through its first result
                    // column only.
                    ScanSubquery(node.SubQuery);
                }
            }

            private void ScanSubquery(TSelectSqlStatement aSubquery)
            {
                // For a set operation, the first result column of every branch is scanned.
                if (aSubquery.SetOperatorType == ESetOperatorType.none)
                {
                    TResultColumnList resultColList = aSubquery.ResultColumnList;
                    if (resultColList != null && resultColList.Count > 0)
                    {
                        TExpression expr = resultColList.getResultColumn(0).Expr;
                        // The nested finder reuses the current depth, so scanning a scalar
                        // subquery does not by itself count towards the limit.
                        var finder = new BaseObjectsFinderInExpression(_parent, _recursionLevel);
                        finder.Search(expr);
                    }
                }
                else
                {
                    ScanSubquery(aSubquery.LeftStmt);
                    ScanSubquery(aSubquery.RightStmt);
                }
            }
        }
    }
}
