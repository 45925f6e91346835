/*
 * Maps the output columns of SQL SELECT statements back to model class properties. Analyze takes
 * the first select list of each SELECT in the statement list and works out each column's output
 * name. For each column, ResultColumnAnalyzer collects the base table and column pairs that feed
 * it, using BaseObjectsFinder. Those pairs are matched to classes and properties through a
 * TableNamesToClassMappingHelper, and the result is passed to the callback together with the
 * statement's index.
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
    /// <summary>
    /// Callback data for one output column: the statement it belongs to, its unquoted output name
    /// and the model properties found behind it.
    /// </summary>
    public class ColumnAliasFoundActionArgs
    {
        public int StatementIndex { get; set; }
        public string ColumnAlias { get; set; }
        public ICollection<AlfaQueryProperty> Properties { get; set; }
    }

    public class NativeQuerySelectListAnalyzer
    {
        private class ResultColumnAnalyzer : TParseTreeVisitor
        {
            /// <summary>
            /// Таблицы, в которых происходит поиск, и искомые столбцы
            /// </summary>
            private List<Tuple<string, string>> _accumulator = [];

            /// <summary>
            /// Resolves one column reference to its base-table columns and records each usable one
            /// as an unquoted (table, column) pair. Objects with no base table or with an empty
            /// table or column name are skipped.
            /// </summary>
            private void RegisterObjectName(TObjectName anObjName)
            {
                var finder = new BaseObjectsFinder();
                ICollection<TObjectName> foundBaseObjects = finder.SearchForBaseObjects(anObjName);
                if (foundBaseObjects.Count == 0)
                {
                    return;
                }

                foreach (TObjectName foundBaseObject in foundBaseObjects)
                {
                    TTable baseTable = foundBaseObject.SourceTable;
                    string columnName = NativeQuerySemanticAnalyzerVisitor.Unquote(foundBaseObject.ColumnNameOnly);
                    if (baseTable == null || !baseTable.BaseTable || columnName.IsEmptyOrNull())
                    {
                        continue;
                    }

                    string tName = NativeQuerySemanticAnalyzerVisitor.Unquote(baseTable.Name);
                    if (tName.IsEmptyOrNull())
                    {
                        continue;
                    }

                    // Pairs are kept unique, ignoring case, so "T.Col" and "t.col" are recorded
                    // only once.
                    if (!_accumulator.Any(tpl => tpl.Item1.Equals(tName, StringComparison.OrdinalIgnoreCase) &&
                                                 tpl.Item2.Equals(columnName, StringComparison.OrdinalIgnoreCase)))
                    {
                        _accumulator.Add(Tuple.Create(tName, columnName));
                    }
                }
            }

            /// <summary>
            /// Returns a view over the live accumulator, not a copy, so callers materialise it
            /// before the same analyzer is used again.
            /// </summary>
            internal IEnumerable<Tuple<string, string>> SearchForFields(TExpression aResultExpr)
            {
                _accumulator.Clear();
                aResultExpr.acceptChildren(this);
                return _accumulator.AsEnumerable();
            }

            public override void postVisit(TExpression node)
            {
                if (node.ExpressionType == EExpressionType.simple_object_name_t)
                {
                    RegisterObjectName(node.ObjectOperand);
                }
                else if (node.ExpressionType == EExpressionType.subquery_t && node.SubQuery != null)
                {
                    // For a scalar subquery, only the first column of its leftmost select list is
                    // followed.
                    TResultColumnList sublist = GetFirstResultColumnList(node.SubQuery);
                    if (sublist != null && sublist.Count > 0)
                    {
                        TResultColumn resultElem = sublist.getResultColumn(0);
                        resultElem.acceptChildren(this);
                    }
                }

                base.postVisit(node);
            }

            /// <summary>
            /// Follows LeftStmt down to the leftmost branch. For a set operation, that branch's
            /// select list supplies the column names.
            /// </summary>
            internal static TResultColumnList GetFirstResultColumnList(TSelectSqlStatement aStatement)
            {
                while (aStatement.LeftStmt != null)
                {
                    aStatement = aStatement.LeftStmt;
                }

                return aStatement.ResultColumnList;
            }
        }

        /// <summary>
        /// Strings that are empty or at most two characters long come back unchanged, so "''" stays
        /// "''". A single-quoted alias such as "'Total'" becomes "Total". Anything else goes to
        /// NativeQuerySemanticAnalyzerVisitor.Unquote.
        /// </summary>
        private static string RemoveQuotesFromAlias(string anAlias)
        {
            if (anAlias.IsEmptyOrNull() || anAlias.Length <= 2)
            {
                return anAlias;
            }

            string quotStr = "'";
            if (anAlias.StartsWith(quotStr) && anAlias.EndsWith(quotStr))
            {
                return anAlias.Substring(1, anAlias.Length - 2);
            }

            return NativeQuerySemanticAnalyzerVisitor.Unquote(anAlias);
        }

        public static void Analyze(TStatementList stmtList, AlfaModelSource ms, Action<ColumnAliasFoundActionArgs> onColumnAliasFound)
        {
            // The class-mapping helper is only built once a column with base-table fields is
            // found, and it is then shared by all statements.
            var classes = new Lazy<TableNamesToClassMappingHelper>(() => TableNamesToClassMappingHelper.Create(ms));
            // The index i counts every statement, so StatementIndex is the position in stmtList
            // even when non-SELECT statements come before it.
            for (int i = 0, cnt = stmtList.Count; i < cnt; ++i)
            {
                TCustomSqlStatement stmt = stmtList[i];
                if (stmt.sqlstatementtype != ESqlStatementType.sstselect)
                {
                    continue;
                }

                TResultColumnList resultColList = ResultColumnAnalyzer.GetFirstResultColumnList((TSelectSqlStatement)stmt);
                if (resultColList == null || resultColList.Count == 0)
                {
                    continue;
                }

                foreach (TResultColumn resultCol in resultColList)
                {
                    var analyzer = new ResultColumnAnalyzer();
                    // An explicit alias takes priority over the column's own name. Columns whose
                    // name is empty after unquoting are skipped.
                    string columnName = resultCol.AliasClause == null
                        ? resultCol.ColumnNameOnly
                        : resultCol.ColumnAlias;
                    columnName = RemoveQuotesFromAlias(columnName);
                    if (columnName.IsEmptyOrNull())
                    {
                        continue;
                    }

                    var foundProperties = analyzer.SearchForFields(resultCol.Expr).ToArray();
                    if (!foundProperties.Any())
                    {
                        continue;
                    }

                    TableNamesToClassMappingHelper helper = classes.Value;
                    var properties = new List<AlfaQueryProperty>();

                    // Base pairs whose table has no class, or whose column has no property on that
                    // class, are dropped.
                    foreach (Tuple<string, string> matchedProperty in foundProperties)
                    {
                        AlfaClass cls = helper.FindClass(matchedProperty.Item1);
                        if (cls == null)
                        {
                            continue;
                        }

                        AlfaProperty prop = helper.FindProperty(cls, matchedProperty.Item2);
                        if (prop != null)
                        {
                            properties.Add(new AlfaQueryProperty(cls.Name, prop.Name));
                        }
                    }

                    // The callback runs for every named column with base-table fields, even when
                    // none of them mapped to a property and the Properties list is empty.
                    var cba = new ColumnAliasFoundActionArgs
                    {
                        StatementIndex = i,
                        ColumnAlias = columnName,
                        Properties = properties
                    };
                    onColumnAliasFound(cba);
                }
            }
        }
    }
}
