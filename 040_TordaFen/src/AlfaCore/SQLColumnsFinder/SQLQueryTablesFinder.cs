using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using gudusoft.gsqlparser;
using gudusoft.gsqlparser.nodes;
using gudusoft.gsqlparser.stmt;

namespace AlfaCore.SQLColumnsFinder
{
    /// <summary>
    /// Recursively finds all tables that are used in given query
    /// </summary>
    /// <remarks>
    /// Beware that this visitor is not optimized in terms of memory usage. It has not 
    /// been tested against a very complex query (recursion stack may overflow)
    /// </remarks>
    public class SQLQueryTablesFinder : IExpressionVisitor
    {
        private const char NAME_PARTS_DELIMITER = '.';
        private const char DOUBLE_QUOTE = '\"';
        private const char SQUARE_BRACKET_OPEN = '[';
        private const char SQUARE_BRACKET_CLOSE = ']';

        /// <summary>
        /// Invoked once per table reference found, in traversal order.
        /// </summary>
        private readonly Action<TTable> _action;

        /// <summary>
        /// Initializes visitor
        /// </summary>
        /// <param name="action">
        /// Every time a table is found in parse tree, this action is invoked
        /// to signal this discovery
        /// </param>
        public SQLQueryTablesFinder(Action<TTable> action)
        {
            _action = action;
        }

        private static string RemoveAllQuotes(string str)
        {
            if (str == null)
            {
                return str;
            }
            str = str.Trim();
            // A dotted name shorter than 128 characters is split into parts and rejoined with the
            // delimiter, which also upper-cases it; for example dbo.orders becomes DBO.ORDERS.
            if (str.Contains(NAME_PARTS_DELIMITER) && 128 > str.Length)
            {
                // Probably generic SQL notation used by this application. Typically
                // dbo."TABLE_NAME" was used
                IList<string> split = ParseSQLObjectName(str);
                return string.Join(NAME_PARTS_DELIMITER, split);
            }
            else if (str.StartsWith(DOUBLE_QUOTE) && str.EndsWith(DOUBLE_QUOTE) || str.StartsWith(SQUARE_BRACKET_OPEN) && str.EndsWith(SQUARE_BRACKET_CLOSE))
            {
                // Simple quotes notation. Just remove quotes to prevent many db's failures
                string name = str;
                // Drops the first and last character only, so "[Orders]" becomes Orders and any
                // inner quotes are kept.
                return name.Substring(1, name.Length - 1 - 1);
            }
            return str;
        }

        /// <summary>
        /// When given full SQL name as a string literal, tries to parse it and return
        /// individual parts of this name
        /// </summary>
        /// <param name="sqlName">SQL object name</param>
        /// <returns>List of individual name parts</returns>
        private static IList<string> ParseSQLObjectName(string sqlName)
        {
            List<string> parts = new List<string>();
            string name = sqlName.Trim();
            // The split works on an upper-cased copy, so every returned part is upper case; only
            // the quote checks on the next lines use the original casing.
            string[] split = name.ToUpper().Split(NAME_PARTS_DELIMITER);
            // Only a name that starts with a quote or bracket closed later in the name is scanned
            // for split quoted parts; any other name is split plainly at every delimiter.
            if (name.StartsWith(DOUBLE_QUOTE) && name.IndexOf(DOUBLE_QUOTE, 1) > 0 || name.StartsWith(SQUARE_BRACKET_OPEN) && name.Contains(SQUARE_BRACKET_CLOSE))
            {
                // Complex quotes notation. Quotes may be on unexpected places
                for (int i = 0; i < split.Length; i++)
                {
                    string part = split[i].Trim();
                    if (part.StartsWith(SQUARE_BRACKET_OPEN) && false == part.EndsWith(SQUARE_BRACKET_CLOSE))
                    {
                        StringBuilder join = new StringBuilder(split[i]);
                        // Rejoins a bracketed part that the split cut at an inner delimiter, so
                        // "[A.B].C" yields "[A.B]" and "C" rather than "[A", "B]" and "C".
                        while (false == (part = split[++i].Trim()).EndsWith(SQUARE_BRACKET_CLOSE))
                        {
                            join.Append(NAME_PARTS_DELIMITER);
                            join.Append(split[i]);
                        }
                        join.Append(NAME_PARTS_DELIMITER);
                        join.Append(split[i]);
                        parts.Add(join.ToString());
                    }
                    else if (part.StartsWith(DOUBLE_QUOTE) && false == part.EndsWith(DOUBLE_QUOTE))
                    {
                        StringBuilder join = new StringBuilder(split[i]);
                        // Rejoins a double-quoted part that the split cut at an inner delimiter,
                        // so "\"A.B\".C" yields "\"A.B\"" and "C".
                        while (false == (part = split[++i].Trim()).EndsWith(DOUBLE_QUOTE))
                        {
                            join.Append(NAME_PARTS_DELIMITER);
                            join.Append(split[i]);
                        }
                        join.Append(NAME_PARTS_DELIMITER);
                        join.Append(split[i]);
                        parts.Add(join.ToString());
                    }
                    else
                    {
                        parts.Add(split[i]);
                    }
                }
            }
            else
            {
                parts.AddRange(split);
            }
            return parts;
        }

        /// <summary>
        /// Collects every table that is found in every statement
        /// </summary>
        /// <param name="statement">Input statement</param>
        private IList<TTable> GetStatementTables(TSelectSqlStatement statement)
        {
            #region RecursionAvoid
            // Instead of direct recursive calls a stack is used
            Stack<TSelectSqlStatement> stack = new Stack<TSelectSqlStatement>();
            // Many places including subqueries may contain set operands
            // (queries may be stiched together with set operators)
            stack.Push(statement);
            // HashSet prevents reporting the same table multiple times
            HashSet<TTable> visitedTables = new HashSet<TTable>();
            while (stack.TryPop(out TSelectSqlStatement current))
            {
                if (ESetOperatorType.none != current.SetOperatorType)
                {
                    // The right operand is pushed first so that the left one pops first and set
                    // operands are handled left to right.
                    stack.Push(current.RightStmt);
                    stack.Push(current.LeftStmt);
                }
                else
                {
                    if (null != current.tables)
                    {
                        // Tables are collected only from the set operands of the given statement;
                        // subqueries are not entered, and the set removes repeats.
                        visitedTables.UnionWith(current.tables.Cast<TTable>());
                    }
                }
            }
            // Return back into list for compatibility with rest of implementation
            return visitedTables.ToList();
            #endregion RecursionAvoid
        }

        /// <summary>
        /// Entry point that wraps the callback in a new visitor and walks the whole statement once.
        /// </summary>
        public static void VisitTables(TSelectSqlStatement statement, Action<TTable> action)
        {
            SQLQueryTablesFinder visitor = new SQLQueryTablesFinder(action);
            visitor.VisitAllTablesImpl(statement);
        }
        
        /// <summary>
        /// Visits every table that is found in every statement recursively
        /// </summary>
        /// <param name="statement">Input statement</param>
        /// <remarks>
        /// Duplicated tables (same object found multiple times) can occur depending on 
        /// input statement
        /// </remarks>
        private void VisitAllTablesImpl(TSelectSqlStatement statement)
        {
            #region RecursionAvoid
            // A null statement reports nothing.
            if (statement == null)
            {
                return;
            }
            // Instead of direct recursive calls of VisitAllTablesImpl(statement) stack is used
            Stack<TSelectSqlStatement> stack = new Stack<TSelectSqlStatement>();
            // Many places including subqueries may contain set operands
            // (queries may be stiched together with set operators)
            stack.Push(statement);
            while (stack.TryPop(out TSelectSqlStatement current))
            {
                if (0 != current.SetOperator)
                {
                    // The right operand is pushed first so that the left one pops first, which
                    // keeps callback order matching the query text.
                    stack.Push(current.RightStmt);
                    stack.Push(current.LeftStmt);
                }
                else
                {
                    if (null != current.tables)
                    {
                        // It looks possible that same table appears multiple times in the same statement. 
                        // It also looks possible that tables contain same table multiple times but with 
                        // different table types (Store as both physical table and query for example)
                        foreach (TTable table in current.tables)
                        {
                            // table.TableType == ETableSource.subquery ... inline select
                            //   control flow should continue with the subquery statement
                            // table.TableType == ETableSource.function ... some select function
                            // anything else ... real table
                            if (table.TableType == ETableSource.subquery)
                            {
                                // A derived table goes onto the same stack and is later handled as
                                // a full statement, so its own WHERE, ORDER BY and GROUP BY are
                                // walked too.
                                stack.Push(table.Subquery);
                            }
                            else if (table.TableType == ETableSource.function)
                            {
                                // A table-valued function is not reported itself; only tables
                                // inside its arguments are.
                                InterpretFunction(table.FuncCall);
                            }
                            else
                            {
                                // Every other table source reaches the callback with no
                                // deduplication, so the same table can be reported more than once.
                                _action(table);
                            }
                        }
                    }

                    // Where clause may contain inline [SELECT ...] expression with tables too
                    current.WhereClause?.Condition.inOrderTraverse(this);
                    // Order clause has expressions
                    if (current.OrderbyClause != null)
                    {
                        foreach (TOrderByItem orderByItem in current.OrderbyClause.Items)
                        {
                            orderByItem.SortKey.inOrderTraverse(this);
                        }
                    }
                    // Group by clause has expressions
                    if (current.GroupByClause != null)
                    {
                        foreach (TGroupByItem groupByItem in current.GroupByClause.Items)
                        {
                            // Grouping set is shortcut for several grouping expressions and grouping set is NOT used 
                            groupByItem.Expr?.inOrderTraverse(this);
                            // If its used 
                            if (groupByItem.GroupingSet != null)
                            {
                                foreach (TGroupingSetItem groupingSetItem in groupByItem.GroupingSet.Items)
                                {
                                    groupingSetItem.Grouping_expression.inOrderTraverse(this);
                                }
                            }
                        }
                    }

                }
            }
            #endregion RecursionAvoid
        }

        private void InterpretFunction(TFunctionCall func)
        {
            switch (func.FunctionType)
            {
                case EFunctionType.trim_t:
                    // trim_t functions are expected to carry a trim argument; its two parts may
                    // each be missing.
                    gudusoft.gsqlparser.nodes.TTrimArgument trimArg = func.TrimArgument;
                    trimArg.StringExpression?.inOrderTraverse(this);
                    trimArg.TrimCharacter?.inOrderTraverse(this);
                    break;
                case EFunctionType.extract_t:
                    func.Expr1?.inOrderTraverse(this);
                    break;
                case EFunctionType.overlay_t:
                    func.Expr1?.inOrderTraverse(this);
                    func.Expr2?.inOrderTraverse(this);
                    func.Parameter?.inOrderTraverse(this);
                    break;
                case EFunctionType.in_t:
                case EFunctionType.not_in_t:
                    func.Expr1?.inOrderTraverse(this);
                    gudusoft.gsqlparser.nodes.TInExpr inExpr = func.InExpr;
                    // The IN list and a function-style right side are each walked if present,
                    // after the left operand.
                    if (inExpr.ExprList != null)
                    {
                        foreach (gudusoft.gsqlparser.nodes.TExpression expr in inExpr.ExprList)
                        {
                            expr.inOrderTraverse(this);
                        }
                    }
                    inExpr.Func_expr?.inOrderTraverse(this);
                    break;
                case EFunctionType.xmlpi_t:
                    func.XMLType_Instance?.inOrderTraverse(this);
                    func.XPath_String?.inOrderTraverse(this);
                    func.Namespace_String?.inOrderTraverse(this);
                    break;
                case EFunctionType.bit_or_agg_t:
                    foreach (TOrderByItem orderByItem in func.OrderByList)
                    {
                        orderByItem.SortKey?.inOrderTraverse(this);
                    }
                    break;
                // Function kinds with no case of their own fall back to walking their plain
                // argument list.
                default:
                    // Try some default handling for other types best we can
                    if (func.Args != null)
                    {
                        foreach (TExpression expr in func.Args)
                        {
                            expr?.inOrderTraverse(this);
                        }
                    }
                    break;
            }
            // Analytic and window parts are walked after the switch, whatever the function type.
            TAnalyticFunction analyticFunction = func.AnalyticFunction;
            if (analyticFunction != null)
            {
                // Analytic functions have all attributes submitted as a list
                foreach (TExpression expr in analyticFunction.PartitionBy_ExprList)
                {
                    expr?.inOrderTraverse(this);
                }
                if (analyticFunction.OrderBy != null)
                {
                    foreach (TOrderByItem orderByItem in analyticFunction.OrderBy.Items)
                    {
                        orderByItem.SortKey.inOrderTraverse(this);
                    }
                }
            }
            // Window is set in case OVER is applied
            TWindowDef windowDef = func.WindowDef;
            if (windowDef != null)
            {
                // Window has several clauses. Every clause has expression list
                if (windowDef.PartitionClause != null)
                {
                    foreach (TExpression expr in windowDef.PartitionClause.ExpressionList)
                    {
                        expr.inOrderTraverse(this);
                    }
                }
                if (windowDef.orderBy != null)
                {
                    // Sort keys are taken from the ORDER BY items, and a missing key is skipped.
                    foreach (TExpression expr in windowDef.orderBy.Items.Cast<TOrderByItem>().Select(p => p.SortKey))
                    {
                        expr?.inOrderTraverse(this);
                    }
                }
            }
        }

        /// <summary>
        /// Method of IExpressionVisitor interface implementation
        /// </summary>
        public bool exprVisit(TParseTreeNode pNode, bool isLeafNode)
        {
            // Only expression nodes are expected here; any other node type makes this cast throw.
            TExpression tExpression = (TExpression)pNode;
            switch (tExpression.ExpressionType)
            {
                case EExpressionType.between_t:
                    tExpression.BetweenOperand?.inOrderTraverse(this);
                    break;
                case EExpressionType.function_t:
                    TFunctionCall funcCall = tExpression.FunctionCall;
                    if (null != funcCall)
                    {
                        InterpretFunction(funcCall);
                    }
                    break;
                case EExpressionType.case_t:
                    TCaseExpression caseExpression = tExpression.CaseExpression;
                    caseExpression.Input_expr?.inOrderTraverse(this);
                    caseExpression.Else_expr?.inOrderTraverse(this);
                    foreach (TWhenClauseItem when in caseExpression.WhenClauseItemList)
                    {
                        when.Comparison_expr.inOrderTraverse(this);
                        when.Return_expr.inOrderTraverse(this);
                    }
                    break;
                case EExpressionType.subquery_t:
                    // A subquery in an expression starts a new walk with its own stack, so nesting
                    // depth here still uses the call stack.
                    VisitAllTablesImpl(tExpression.SubQuery);
                    break;
            }
            // Returning true lets inOrderTraverse continue into child nodes after this node's
            // extra parts have been walked.
            return true;
        }
    }
}
