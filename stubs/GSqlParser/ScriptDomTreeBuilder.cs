// Part of the stand-in for General SQL Parser (gudusoft, not served by NuGet): turns the syntax
// tree of Microsoft.SqlServer.TransactSql.ScriptDom into the statement and expression nodes this
// product reads, each bound to the source tokens it covers.
using System;
using System.Collections.Generic;
using System.Linq;
using gudusoft.gsqlparser.nodes;
using gudusoft.gsqlparser.stmt;
using gudusoft.gsqlparser.stmt.mssql;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace gudusoft.gsqlparser
{
    internal sealed class ScriptDomTreeBuilder
    {
        private readonly TGSqlParser parser;
        private readonly List<TSourceToken> tokens;
        private readonly List<QueryScope> scopes = new List<QueryScope>();
        private readonly List<TCTEList> cteScopes = new List<TCTEList>();

        private sealed class QueryScope
        {
            public QueryScope(TCustomSqlStatement statement)
            {
                Statement = statement;
            }

            public TCustomSqlStatement Statement { get; }

            public List<TTable> Tables { get; } = new List<TTable>();

            public List<TObjectName> Columns { get; } = new List<TObjectName>();
        }

        private sealed class IdentifierMarker : TSqlFragmentVisitor
        {
            private readonly ScriptDomTreeBuilder owner;

            public IdentifierMarker(ScriptDomTreeBuilder owner)
            {
                this.owner = owner;
            }

            public override void Visit(Identifier node)
            {
                if (owner.TryGetRange(node, out int first, out int last))
                {
                    for (int i = first; i <= last; i++)
                    {
                        if (owner.tokens[i].tokentype == ETokenType.ttkeyword)
                        {
                            owner.tokens[i].tokentype = ETokenType.ttidentifier;
                        }
                    }
                }
            }
        }

        public ScriptDomTreeBuilder(TGSqlParser parser, List<TSourceToken> tokens)
        {
            this.parser = parser;
            this.tokens = tokens;
        }

        public IEnumerable<TCustomSqlStatement> BuildScript(TSqlScript script)
        {
            var result = new List<TCustomSqlStatement>();
            if (script == null)
            {
                return result;
            }

            foreach (var batch in script.Batches)
            {
                foreach (var statement in batch.Statements)
                {
                    result.Add(BuildStatement(statement));
                }
            }
            script.Accept(new IdentifierMarker(this));
            return result;
        }

        public TExpression BuildLooseExpression(TSqlFragment fragment)
        {
            fragment.Accept(new IdentifierMarker(this));
            if (fragment is BooleanExpression condition)
            {
                return Boolean(condition);
            }
            return Scalar(fragment as ScalarExpression);
        }

        #region Statements

        private TCustomSqlStatement BuildStatement(TSqlStatement statement)
        {
            switch (statement)
            {
                case SelectStatement select:
                    return BuildSelectStatement(select);
                case InsertStatement insert:
                    return BuildInsert(insert);
                case UpdateStatement update:
                    return BuildUpdate(update);
                case DeleteStatement delete:
                    return BuildDelete(delete);
                case MergeStatement merge:
                    return BuildMerge(merge);
                case TruncateTableStatement truncate:
                    {
                        var result = Init(new TTruncateStatement(), truncate);
                        result.TableName = ObjectName(truncate.TableName, EDbObjectType.table);
                        return result;
                    }
                case BulkInsertStatement bulkInsert:
                    {
                        var result = Init(new TMssqlBulkInsert(), bulkInsert);
                        result.TableName = ObjectName(bulkInsert.To, EDbObjectType.table);
                        return result;
                    }
            }

            var other = Init(new TCustomSqlStatement(MapStatementType(statement)), statement);
            switch (statement)
            {
                case ViewStatementBody view:
                    other.Statements.Add(BuildSelectStatement(view.SelectStatement));
                    break;
                case ProcedureStatementBody procedure:
                    AddStatements(other, procedure.StatementList);
                    break;
                case BeginEndBlockStatement block:
                    AddStatements(other, block.StatementList);
                    break;
                case IfStatement ifStatement:
                    other.OtherExpressions.Add(Boolean(ifStatement.Predicate));
                    AddStatement(other, ifStatement.ThenStatement);
                    AddStatement(other, ifStatement.ElseStatement);
                    break;
                case WhileStatement whileStatement:
                    other.OtherExpressions.Add(Boolean(whileStatement.Predicate));
                    AddStatement(other, whileStatement.Statement);
                    break;
                case DeclareVariableStatement declare:
                    foreach (var element in declare.Declarations.Where(d => d.Value != null))
                    {
                        var assignment = Expr(EExpressionType.assignment_t, element);
                        assignment.LeftOperand = Child(assignment, VariableExpression(element.VariableName, element.VariableName.Value));
                        assignment.RightOperand = Child(assignment, Scalar(element.Value));
                        other.OtherExpressions.Add(assignment);
                    }
                    break;
                case SetVariableStatement setVariable:
                    {
                        var assignment = Expr(EExpressionType.assignment_t, setVariable);
                        assignment.LeftOperand = Child(assignment, Scalar(setVariable.Variable));
                        assignment.RightOperand = Child(assignment, Scalar(setVariable.Expression));
                        other.OtherExpressions.Add(assignment);
                        break;
                    }
            }
            return other;
        }

        private void AddStatements(TCustomSqlStatement owner, StatementList list)
        {
            if (list == null)
            {
                return;
            }
            foreach (var statement in list.Statements)
            {
                AddStatement(owner, statement);
            }
        }

        private void AddStatement(TCustomSqlStatement owner, TSqlStatement statement)
        {
            if (statement != null)
            {
                owner.Statements.Add(BuildStatement(statement));
            }
        }

        private T Init<T>(T statement, TSqlFragment fragment) where T : TCustomSqlStatement
        {
            statement.Gsqlparser = parser;
            statement.dbvendor = parser.DbVendor;
            Place(statement, fragment);
            return statement;
        }

        private TSelectSqlStatement BuildSelectStatement(SelectStatement select)
        {
            return BuildQuery(select.QueryExpression, select.WithCtesAndXmlNamespaces, select);
        }

        private TSelectSqlStatement BuildQuery(QueryExpression query, WithCtesAndXmlNamespaces with, TSqlFragment placeOn)
        {
            var statement = Init(new TSelectSqlStatement(), placeOn ?? query);
            bool hasCtes = AddCtes(statement, with);
            FillQuery(statement, query);
            if (hasCtes)
            {
                cteScopes.RemoveAt(cteScopes.Count - 1);
            }
            return statement;
        }

        private void FillQuery(TSelectSqlStatement statement, QueryExpression query)
        {
            switch (query)
            {
                case QueryParenthesisExpression parenthesis:
                    FillQuery(statement, parenthesis.QueryExpression);
                    break;
                case BinaryQueryExpression binary:
                    statement.SetOperatorType = MapSetOperator(binary);
                    statement.LeftStmt = BuildQuery(binary.FirstQueryExpression, null, null);
                    statement.RightStmt = BuildQuery(binary.SecondQueryExpression, null, null);
                    break;
                case QuerySpecification specification:
                    FillQuerySpecification(statement, specification);
                    break;
            }

            if (query?.OrderByClause != null && statement.OrderbyClause == null)
            {
                statement.OrderbyClause = OrderBy(query.OrderByClause);
            }
        }

        private void FillQuerySpecification(TSelectSqlStatement statement, QuerySpecification specification)
        {
            PushScope(statement);
            AddFrom(statement, specification.FromClause);
            statement.ResultColumnList = SelectList(specification.SelectElements);
            statement.WhereInsertTokenIndex = LastTokenIndex(specification.FromClause)
                ?? LastTokenIndex(specification.SelectElements.LastOrDefault()) ?? -1;
            statement.WhereClause = Where(specification.WhereClause);
            if (specification.GroupByClause != null || specification.HavingClause != null)
            {
                statement.SetGroupBy(GroupBy(specification.GroupByClause, specification.HavingClause));
            }
            // ORDER BY is read here so that its columns are linked to this query's tables.
            statement.OrderbyClause = OrderBy(specification.OrderByClause);
            PopScope();
        }

        private TInsertSqlStatement BuildInsert(InsertStatement insert)
        {
            var statement = Init(new TInsertSqlStatement(), insert);
            bool hasCtes = AddCtes(statement, insert.WithCtesAndXmlNamespaces);
            var specification = insert.InsertSpecification;
            PushScope(statement);
            statement.TargetTable = Table(specification.Target, false);
            switch (specification.InsertSource)
            {
                case SelectInsertSource selectSource:
                    statement.InsertSource = EInsertSource.istQuery;
                    statement.SubQuery = BuildQuery(selectSource.Select, null, null);
                    break;
                case ValuesInsertSource values:
                    statement.InsertSource = values.IsDefaultValues ? EInsertSource.istDefaultValues : EInsertSource.istValues;
                    foreach (var row in values.RowValues)
                    {
                        foreach (var value in row.ColumnValues)
                        {
                            statement.OtherExpressions.Add(Scalar(value));
                        }
                    }
                    break;
                case ExecuteInsertSource _:
                    statement.InsertSource = EInsertSource.istExecute;
                    break;
            }
            statement.OutputClause = Output(specification.OutputIntoClause);
            PopScope();
            if (hasCtes)
            {
                cteScopes.RemoveAt(cteScopes.Count - 1);
            }
            return statement;
        }

        private TUpdateSqlStatement BuildUpdate(UpdateStatement update)
        {
            var statement = Init(new TUpdateSqlStatement(), update);
            bool hasCtes = AddCtes(statement, update.WithCtesAndXmlNamespaces);
            var specification = update.UpdateSpecification;
            PushScope(statement);
            AddFrom(statement, specification.FromClause);
            statement.TargetTable = TargetTable(specification.Target);

            var assignments = new TResultColumnList();
            PlaceSpan(assignments, specification.SetClauses.FirstOrDefault(), specification.SetClauses.LastOrDefault());
            foreach (var setClause in specification.SetClauses)
            {
                var column = Place(new TResultColumn(), setClause);
                if (setClause is AssignmentSetClause assignmentClause)
                {
                    var assignment = Expr(EExpressionType.assignment_t, assignmentClause);
                    assignment.LeftOperand = Child(assignment, assignmentClause.Column != null ? Scalar(assignmentClause.Column) : Scalar(assignmentClause.Variable));
                    assignment.RightOperand = Child(assignment, Scalar(assignmentClause.NewValue));
                    column.Expr = assignment;
                }
                assignments.Add(column);
            }
            statement.ResultColumnList = assignments;
            statement.WhereInsertTokenIndex = LastTokenIndex(specification.FromClause)
                ?? LastTokenIndex(specification.SetClauses.LastOrDefault()) ?? -1;
            statement.WhereClause = Where(specification.WhereClause);
            statement.OutputClause = Output(specification.OutputIntoClause);
            PopScope();
            if (hasCtes)
            {
                cteScopes.RemoveAt(cteScopes.Count - 1);
            }
            return statement;
        }

        private TDeleteSqlStatement BuildDelete(DeleteStatement delete)
        {
            var statement = Init(new TDeleteSqlStatement(), delete);
            bool hasCtes = AddCtes(statement, delete.WithCtesAndXmlNamespaces);
            var specification = delete.DeleteSpecification;
            PushScope(statement);
            AddFrom(statement, specification.FromClause);
            statement.TargetTable = TargetTable(specification.Target);
            statement.WhereInsertTokenIndex = LastTokenIndex(specification.FromClause)
                ?? LastTokenIndex(specification.Target) ?? -1;
            statement.WhereClause = Where(specification.WhereClause);
            statement.OutputClause = Output(specification.OutputIntoClause);
            PopScope();
            if (hasCtes)
            {
                cteScopes.RemoveAt(cteScopes.Count - 1);
            }
            return statement;
        }

        private TMergeSqlStatement BuildMerge(MergeStatement merge)
        {
            var statement = Init(new TMergeSqlStatement(), merge);
            bool hasCtes = AddCtes(statement, merge.WithCtesAndXmlNamespaces);
            var specification = merge.MergeSpecification;
            PushScope(statement);
            statement.TargetTable = Table(specification.Target, false);
            if (specification.TableReference != null)
            {
                statement.joins.Add(Join(specification.TableReference));
            }
            if (specification.SearchCondition != null)
            {
                statement.OtherExpressions.Add(Boolean(specification.SearchCondition));
            }
            statement.OutputClause = Output(specification.OutputIntoClause);
            PopScope();
            if (hasCtes)
            {
                cteScopes.RemoveAt(cteScopes.Count - 1);
            }
            return statement;
        }

        /// <summary>
        /// The table an UPDATE or DELETE writes to. When the target is an alias of a FROM table
        /// (UPDATE a SET ... FROM t a), that FROM table is the target.
        /// </summary>
        private TTable TargetTable(TableReference target)
        {
            if (target is NamedTableReference named && named.SchemaObject.SchemaIdentifier == null)
            {
                string name = Unquote(RawText(named.SchemaObject.BaseIdentifier));
                var aliased = CurrentScope?.Tables.FirstOrDefault(t => t.AliasName != null && string.Equals(Unquote(t.AliasName), name, StringComparison.OrdinalIgnoreCase));
                if (aliased != null)
                {
                    return aliased;
                }
            }
            return Table(target, false);
        }

        private bool AddCtes(TCustomSqlStatement statement, WithCtesAndXmlNamespaces with)
        {
            if (with == null || with.CommonTableExpressions.Count == 0)
            {
                return false;
            }

            var list = Place(new TCTEList(), with);
            cteScopes.Add(list);
            foreach (var expression in with.CommonTableExpressions)
            {
                var cte = Place(new TCTE(), expression);
                cte.TableName = NameNode(expression.ExpressionName, EDbObjectType.table, RawText(expression.ExpressionName), null);
                if (expression.Columns.Count > 0)
                {
                    cte.ColumnList = new TObjectNameList();
                    PlaceSpan(cte.ColumnList, expression.Columns.First(), expression.Columns.Last());
                    foreach (var column in expression.Columns)
                    {
                        cte.ColumnList.Add(NameNode(column, EDbObjectType.column, null, RawText(column)));
                    }
                }
                // Added before its query is read, so that a recursive CTE finds itself.
                list.Add(cte);
                cte.Subquery = BuildQuery(expression.QueryExpression, null, null);
            }
            statement.CteList = list;
            return true;
        }

        private static ESetOperatorType MapSetOperator(BinaryQueryExpression binary)
        {
            switch (binary.BinaryQueryExpressionType)
            {
                case BinaryQueryExpressionType.Union:
                    return binary.All ? ESetOperatorType.unionall : ESetOperatorType.union;
                case BinaryQueryExpressionType.Except:
                    return ESetOperatorType.except;
                case BinaryQueryExpressionType.Intersect:
                    return ESetOperatorType.intersect;
                default:
                    return ESetOperatorType.none;
            }
        }

        private static ESqlStatementType MapStatementType(TSqlStatement statement)
        {
            switch (statement)
            {
                case CreateViewStatement _:
                case CreateOrAlterViewStatement _:
                    return ESqlStatementType.sstcreateview;
                case AlterViewStatement _:
                    return ESqlStatementType.sstalterview;
                case DropViewStatement _:
                    return ESqlStatementType.sstdropview;
                case CreateTableStatement _:
                    return ESqlStatementType.sstcreatetable;
                case AlterTableStatement _:
                    return ESqlStatementType.sstaltertable;
                case DropTableStatement _:
                    return ESqlStatementType.sstdroptable;
                case CreateIndexStatement _:
                    return ESqlStatementType.sstcreateindex;
                case AlterIndexStatement _:
                    return ESqlStatementType.sstalterindex;
                case DropIndexStatement _:
                    return ESqlStatementType.sstdropindex;
                case CreateProcedureStatement _:
                case CreateOrAlterProcedureStatement _:
                    return ESqlStatementType.sstcreateprocedure;
                case AlterProcedureStatement _:
                    return ESqlStatementType.sstalterprocedure;
                case DropProcedureStatement _:
                    return ESqlStatementType.sstdropprocedure;
                case CreateSchemaStatement _:
                    return ESqlStatementType.sstcreateschema;
                case AlterSchemaStatement _:
                    return ESqlStatementType.sstalterschema;
                case DropSchemaStatement _:
                    return ESqlStatementType.sstdropschema;
                case CreateSynonymStatement _:
                    return ESqlStatementType.sstcreatesynonym;
                case DropSynonymStatement _:
                    return ESqlStatementType.sstdropsynonym;
                case CreateDatabaseStatement _:
                    return ESqlStatementType.sstcreatedatabase;
                case CreateLoginStatement _:
                    return ESqlStatementType.sstcreatelogin;
                case CreateUserStatement _:
                    return ESqlStatementType.sstcreateuser;
                case CreateStatisticsStatement _:
                    return ESqlStatementType.sstcreatestatistics;
                case AlterMasterKeyStatement _:
                    return ESqlStatementType.sstaltermasterkey;
                case BackupStatement _:
                    return ESqlStatementType.sstmssqlbackup;
                case RestoreStatement _:
                    return ESqlStatementType.sstmssqlrestore;
                case DbccStatement _:
                    return ESqlStatementType.sstmssqldbcc;
                case WaitForStatement _:
                    return ESqlStatementType.sstmssqlwaitfor;
                case WhileStatement _:
                    return ESqlStatementType.sstmssqlwhile;
                // IF, BEGIN...END, DECLARE and SET statements, like any other statement not listed
                // here, get sstunknown and a plain TCustomSqlStatement in this stub. General SQL
                // Parser gives such T-SQL statements their own statement types and classes, such
                // as TMssqlIf, TMssqlBlock, TMssqlDeclare and TMssqlSet.
                default:
                    return ESqlStatementType.sstunknown;
            }
        }

        #endregion

        #region Clauses

        private void AddFrom(TCustomSqlStatement statement, FromClause from)
        {
            if (from == null)
            {
                return;
            }
            foreach (var reference in from.TableReferences)
            {
                statement.joins.Add(Join(reference));
            }
        }

        private TJoin Join(TableReference reference)
        {
            var join = Place(new TJoin(), reference);
            var parts = new List<KeyValuePair<TableReference, BooleanExpression>>();
            Flatten(reference, parts);
            join.Table = Table(parts[0].Key, true);
            PlaceSpan(join.JoinItems, parts.Count > 1 ? parts[1].Key : null, parts.Count > 1 ? reference : null);
            for (int i = 1; i < parts.Count; i++)
            {
                var item = new TJoinItem();
                PlaceSpan(item, parts[i].Key, (TSqlFragment)parts[i].Value ?? parts[i].Key);
                item.Table = Table(parts[i].Key, true);
                item.OnCondition = Boolean(parts[i].Value);
                join.JoinItems.Add(item);
            }
            return join;
        }

        private static void Flatten(TableReference reference, List<KeyValuePair<TableReference, BooleanExpression>> parts)
        {
            switch (reference)
            {
                case JoinParenthesisTableReference parenthesis:
                    Flatten(parenthesis.Join, parts);
                    break;
                case QualifiedJoin qualified:
                    Flatten(qualified.FirstTableReference, parts);
                    Flatten(qualified.SecondTableReference, parts);
                    var last = parts[parts.Count - 1];
                    if (last.Value == null)
                    {
                        parts[parts.Count - 1] = new KeyValuePair<TableReference, BooleanExpression>(last.Key, qualified.SearchCondition);
                    }
                    break;
                case UnqualifiedJoin unqualified:
                    Flatten(unqualified.FirstTableReference, parts);
                    Flatten(unqualified.SecondTableReference, parts);
                    break;
                default:
                    parts.Add(new KeyValuePair<TableReference, BooleanExpression>(reference, null));
                    break;
            }
        }

        private TTable Table(TableReference reference, bool readTable)
        {
            if (reference == null)
            {
                return null;
            }

            TTable table;
            switch (reference)
            {
                case NamedTableReference named:
                    table = Place(new TTable(ETableSource.objectname), named);
                    table.TableName = ObjectName(named.SchemaObject, EDbObjectType.table);
                    if (named.SchemaObject.SchemaIdentifier == null)
                    {
                        table.CTE = FindCte(table.TableName.ObjectString);
                    }
                    break;
                case VariableTableReference variable:
                    table = Place(new TTable(ETableSource.objectname), variable);
                    table.TableName = NameNode(variable.Variable, EDbObjectType.table, RawText(variable.Variable), null);
                    break;
                case QueryDerivedTable derived:
                    table = Place(new TTable(ETableSource.subquery), derived);
                    table.Subquery = BuildQuery(derived.QueryExpression, null, null);
                    break;
                case SchemaObjectFunctionTableReference function:
                    {
                        table = Place(new TTable(ETableSource.function), function);
                        var call = Place(new TFunctionCall(), function);
                        call.FunctionName = ObjectName(function.SchemaObject, EDbObjectType.function);
                        call.Args = Arguments(function.Parameters, null);
                        table.FuncCall = call;
                        break;
                    }
                default:
                    table = Place(new TTable(ETableSource.tableExpr), reference);
                    break;
            }

            if (reference is TableReferenceWithAlias withAlias && withAlias.Alias != null)
            {
                table.AliasClause = Place(new TAliasClause(RawText(withAlias.Alias)), withAlias.Alias);
            }

            var scope = CurrentScope;
            if (scope != null)
            {
                scope.Tables.Add(table);
                if (readTable)
                {
                    scope.Statement.tables.Add(table);
                }
            }
            return table;
        }

        private TCTE FindCte(string name)
        {
            string bare = Unquote(name);
            for (int i = cteScopes.Count - 1; i >= 0; i--)
            {
                var found = cteScopes[i].FirstOrDefault(c => string.Equals(Unquote(c.TableName?.ObjectString), bare, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private TResultColumnList SelectList(IList<SelectElement> elements)
        {
            var list = new TResultColumnList();
            PlaceSpan(list, elements.FirstOrDefault(), elements.LastOrDefault());
            foreach (var element in elements)
            {
                var column = Place(new TResultColumn(), element);
                switch (element)
                {
                    case SelectScalarExpression scalar:
                        column.Expr = Scalar(scalar.Expression);
                        if (scalar.ColumnName != null)
                        {
                            column.AliasClause = Place(new TAliasClause(RawText(scalar.ColumnName)), scalar.ColumnName);
                        }
                        break;
                    case SelectStarExpression star:
                        {
                            var expression = Expr(EExpressionType.simple_object_name_t, star);
                            var identifiers = star.Qualifier?.Identifiers;
                            expression.ObjectOperand = ColumnNode(star, identifiers, true);
                            column.Expr = expression;
                            break;
                        }
                    case SelectSetVariable setVariable:
                        {
                            var assignment = Expr(EExpressionType.assignment_t, setVariable);
                            assignment.LeftOperand = Child(assignment, Scalar(setVariable.Variable));
                            assignment.RightOperand = Child(assignment, Scalar(setVariable.Expression));
                            column.Expr = assignment;
                            break;
                        }
                }
                list.Add(column);
            }
            return list;
        }

        private TWhereClause Where(WhereClause where)
        {
            if (where == null)
            {
                return null;
            }
            var clause = Place(new TWhereClause(), where);
            clause.SetCondition(Boolean(where.SearchCondition));
            return clause;
        }

        private TGroupBy GroupBy(GroupByClause groupBy, HavingClause having)
        {
            var result = new TGroupBy();
            PlaceSpan(result, (TSqlFragment)groupBy ?? having, (TSqlFragment)having ?? groupBy);
            if (groupBy != null)
            {
                PlaceSpan(result.Items, groupBy.GroupingSpecifications.FirstOrDefault(), groupBy.GroupingSpecifications.LastOrDefault());
                foreach (var specification in groupBy.GroupingSpecifications)
                {
                    AddGroupingItems(result.Items, specification);
                }
            }
            if (having != null)
            {
                result.HavingClause = Boolean(having.SearchCondition);
            }
            return result;
        }

        private void AddGroupingItems(TGroupByItemList items, GroupingSpecification specification)
        {
            switch (specification)
            {
                case ExpressionGroupingSpecification expression:
                    {
                        var item = Place(new TGroupByItem(), expression);
                        item.Expr = Scalar(expression.Expression);
                        items.Add(item);
                        break;
                    }
                case GroupingSetsGroupingSpecification sets:
                    {
                        var item = Place(new TGroupByItem(), sets);
                        item.GroupingSet = Place(new TGroupingSet(), sets);
                        foreach (var set in sets.Sets)
                        {
                            foreach (var expression in GroupingExpressions(set))
                            {
                                var setItem = Place(new TGroupingSetItem(), expression);
                                setItem.Grouping_expression = Scalar(expression.Expression);
                                item.GroupingSet.Items.Add(setItem);
                            }
                        }
                        items.Add(item);
                        break;
                    }
                case RollupGroupingSpecification rollup:
                    foreach (var argument in rollup.Arguments)
                    {
                        AddGroupingItems(items, argument);
                    }
                    break;
                case CubeGroupingSpecification cube:
                    foreach (var argument in cube.Arguments)
                    {
                        AddGroupingItems(items, argument);
                    }
                    break;
                case CompositeGroupingSpecification composite:
                    foreach (var item in composite.Items)
                    {
                        AddGroupingItems(items, item);
                    }
                    break;
            }
        }

        private static IEnumerable<ExpressionGroupingSpecification> GroupingExpressions(GroupingSpecification specification)
        {
            switch (specification)
            {
                case ExpressionGroupingSpecification expression:
                    yield return expression;
                    break;
                case CompositeGroupingSpecification composite:
                    foreach (var item in composite.Items)
                    {
                        foreach (var inner in GroupingExpressions(item))
                        {
                            yield return inner;
                        }
                    }
                    break;
            }
        }

        private TOrderBy OrderBy(OrderByClause orderBy)
        {
            if (orderBy == null)
            {
                return null;
            }
            var result = Place(new TOrderBy(), orderBy);
            PlaceSpan(result.Items, orderBy.OrderByElements.FirstOrDefault(), orderBy.OrderByElements.LastOrDefault());
            foreach (var element in orderBy.OrderByElements)
            {
                var item = Place(new TOrderByItem(), element);
                item.SortKey = Scalar(element.Expression);
                result.Items.Add(item);
            }
            return result;
        }

        private TOutputClause Output(OutputIntoClause output)
        {
            if (output == null)
            {
                return null;
            }
            var clause = Place(new TOutputClause(), output);
            switch (output.IntoTable)
            {
                case NamedTableReference named:
                    clause.IntoTable = ObjectName(named.SchemaObject, EDbObjectType.table);
                    break;
                case VariableTableReference variable:
                    clause.IntoTable = NameNode(variable.Variable, EDbObjectType.table, RawText(variable.Variable), null);
                    break;
            }
            return clause;
        }

        #endregion

        #region Expressions

        private TExpression Scalar(ScalarExpression expression)
        {
            if (expression == null)
            {
                return null;
            }

            TExpression result;
            switch (expression)
            {
                case ColumnReferenceExpression column:
                    result = Expr(EExpressionType.simple_object_name_t, column);
                    result.ObjectOperand = ColumnNode(column, column.MultiPartIdentifier?.Identifiers, column.ColumnType == ColumnType.Wildcard);
                    break;
                case VariableReference variable:
                    result = Expr(EExpressionType.simple_object_name_t, variable);
                    result.ObjectOperand = NameNode(variable, EDbObjectType.unknown, null, variable.Name);
                    break;
                case GlobalVariableExpression global:
                    result = Expr(EExpressionType.simple_object_name_t, global);
                    result.ObjectOperand = NameNode(global, EDbObjectType.unknown, null, global.Name);
                    break;
                case Literal literal:
                    result = Expr(EExpressionType.simple_constant_t, literal);
                    result.ConstantOperand = Place(new TConstant(LiteralTypeOf(literal)), literal);
                    break;
                case ParenthesisExpression parenthesis:
                    result = Expr(EExpressionType.parenthesis_t, parenthesis);
                    result.LeftOperand = Child(result, Scalar(parenthesis.Expression));
                    break;
                case UnaryExpression unary:
                    result = Expr(unary.UnaryExpressionType == UnaryExpressionType.Negative ? EExpressionType.unary_minus_t
                        : unary.UnaryExpressionType == UnaryExpressionType.Positive ? EExpressionType.unary_plus_t
                        : EExpressionType.unary_bitwise_not_t, unary);
                    result.RightOperand = Child(result, Scalar(unary.Expression));
                    break;
                case BinaryExpression binary:
                    result = Expr(MapBinary(binary.BinaryExpressionType), binary);
                    result.LeftOperand = Child(result, Scalar(binary.FirstExpression));
                    result.RightOperand = Child(result, Scalar(binary.SecondExpression));
                    break;
                case FunctionCall call:
                    {
                        result = Expr(EExpressionType.function_t, call);
                        var function = Place(new TFunctionCall(), call);
                        string schema = (call.CallTarget as MultiPartIdentifierCallTarget) != null
                            ? RawText(((MultiPartIdentifierCallTarget)call.CallTarget).MultiPartIdentifier)
                            : null;
                        function.FunctionName = NameNode(call.FunctionName, EDbObjectType.function, RawText(call.FunctionName), null);
                        function.FunctionName.SchemaString = schema;
                        function.Args = Arguments(call.Parameters, result);
                        function.WindowDef = Window(call.OverClause);
                        result.FunctionCall = function;
                        break;
                    }
                case ScalarSubquery subquery:
                    result = Expr(EExpressionType.subquery_t, subquery);
                    result.SubQuery = BuildQuery(subquery.QueryExpression, null, null);
                    break;
                case SearchedCaseExpression searched:
                    {
                        result = Expr(EExpressionType.case_t, searched);
                        var caseExpression = Place(new TCaseExpression(), searched);
                        foreach (var when in searched.WhenClauses)
                        {
                            var item = Place(new TWhenClauseItem(), when);
                            item.Comparison_expr = Child(result, Boolean(when.WhenExpression));
                            item.Return_expr = Child(result, Scalar(when.ThenExpression));
                            caseExpression.WhenClauseItemList.Add(item);
                        }
                        caseExpression.Else_expr = Child(result, Scalar(searched.ElseExpression));
                        result.CaseExpression = caseExpression;
                        break;
                    }
                case SimpleCaseExpression simple:
                    {
                        result = Expr(EExpressionType.case_t, simple);
                        var caseExpression = Place(new TCaseExpression(), simple);
                        caseExpression.Input_expr = Child(result, Scalar(simple.InputExpression));
                        foreach (var when in simple.WhenClauses)
                        {
                            var item = Place(new TWhenClauseItem(), when);
                            item.Comparison_expr = Child(result, Scalar(when.WhenExpression));
                            item.Return_expr = Child(result, Scalar(when.ThenExpression));
                            caseExpression.WhenClauseItemList.Add(item);
                        }
                        caseExpression.Else_expr = Child(result, Scalar(simple.ElseExpression));
                        result.CaseExpression = caseExpression;
                        break;
                    }
                case CastCall cast:
                    result = BuiltInCall(cast, "CAST", EFunctionType.cast_t, cast.Parameter);
                    break;
                case TryCastCall tryCast:
                    result = BuiltInCall(tryCast, "TRY_CAST", EFunctionType.cast_t, tryCast.Parameter);
                    break;
                case ConvertCall convert:
                    result = BuiltInCall(convert, "CONVERT", EFunctionType.convert_t, convert.Parameter, convert.Style);
                    break;
                case TryConvertCall tryConvert:
                    result = BuiltInCall(tryConvert, "TRY_CONVERT", EFunctionType.convert_t, tryConvert.Parameter, tryConvert.Style);
                    break;
                case CoalesceExpression coalesce:
                    result = BuiltInCall(coalesce, "COALESCE", EFunctionType.unknown_t, coalesce.Expressions.ToArray());
                    break;
                case NullIfExpression nullIf:
                    result = BuiltInCall(nullIf, "NULLIF", EFunctionType.unknown_t, nullIf.FirstExpression, nullIf.SecondExpression);
                    break;
                case IIfCall iif:
                    {
                        result = BuiltInCall(iif, "IIF", EFunctionType.unknown_t, iif.ThenExpression, iif.ElseExpression);
                        var predicate = Child(result, Boolean(iif.Predicate));
                        if (predicate != null)
                        {
                            result.FunctionCall.Args.Elements.Insert(0, predicate);
                        }
                        break;
                    }
                case LeftFunctionCall left:
                    result = BuiltInCall(left, "LEFT", EFunctionType.unknown_t, left.Parameters.ToArray());
                    break;
                case RightFunctionCall right:
                    result = BuiltInCall(right, "RIGHT", EFunctionType.unknown_t, right.Parameters.ToArray());
                    break;
                default:
                    result = Expr(EExpressionType.unknown_t, expression);
                    break;
            }
            return result;
        }

        private TExpression Boolean(BooleanExpression expression)
        {
            if (expression == null)
            {
                return null;
            }

            TExpression result;
            switch (expression)
            {
                case BooleanComparisonExpression comparison:
                    result = Expr(EExpressionType.simple_comparison_t, comparison);
                    result.ComparisonType = MapComparison(comparison.ComparisonType);
                    result.LeftOperand = Child(result, Scalar(comparison.FirstExpression));
                    result.RightOperand = Child(result, Scalar(comparison.SecondExpression));
                    break;
                case BooleanBinaryExpression binary:
                    result = Expr(binary.BinaryExpressionType == BooleanBinaryExpressionType.And ? EExpressionType.logical_and_t : EExpressionType.logical_or_t, binary);
                    result.LeftOperand = Child(result, Boolean(binary.FirstExpression));
                    result.RightOperand = Child(result, Boolean(binary.SecondExpression));
                    break;
                case BooleanNotExpression not:
                    result = Expr(EExpressionType.logical_not_t, not);
                    result.RightOperand = Child(result, Boolean(not.Expression));
                    break;
                case BooleanParenthesisExpression parenthesis:
                    result = Expr(EExpressionType.parenthesis_t, parenthesis);
                    result.LeftOperand = Child(result, Boolean(parenthesis.Expression));
                    break;
                case BooleanIsNullExpression isNull:
                    result = Expr(EExpressionType.null_t, isNull);
                    result.NotOperator = isNull.IsNot;
                    result.LeftOperand = Child(result, Scalar(isNull.Expression));
                    break;
                case BooleanTernaryExpression ternary:
                    result = Expr(EExpressionType.between_t, ternary);
                    result.NotOperator = ternary.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween;
                    result.BetweenOperand = Child(result, Scalar(ternary.FirstExpression));
                    result.LeftOperand = Child(result, Scalar(ternary.SecondExpression));
                    result.RightOperand = Child(result, Scalar(ternary.ThirdExpression));
                    break;
                case InPredicate inPredicate:
                    result = Expr(EExpressionType.in_t, inPredicate);
                    result.NotOperator = inPredicate.NotDefined;
                    result.LeftOperand = Child(result, Scalar(inPredicate.Expression));
                    if (inPredicate.Subquery != null)
                    {
                        result.RightOperand = Child(result, Scalar(inPredicate.Subquery));
                    }
                    else
                    {
                        var list = new TExpression(EExpressionType.list_t);
                        PlaceSpan(list, inPredicate.Values.FirstOrDefault(), inPredicate.Values.LastOrDefault());
                        list.ExprList = new TExpressionList();
                        PlaceSpan(list.ExprList, inPredicate.Values.FirstOrDefault(), inPredicate.Values.LastOrDefault());
                        foreach (var value in inPredicate.Values)
                        {
                            // The list's values count as operands of the IN itself.
                            list.ExprList.Add(Child(result, Scalar(value)));
                        }
                        result.RightOperand = Child(result, list);
                    }
                    break;
                case LikePredicate like:
                    result = Expr(EExpressionType.pattern_matching_t, like);
                    result.NotOperator = like.NotDefined;
                    result.LeftOperand = Child(result, Scalar(like.FirstExpression));
                    result.RightOperand = Child(result, Scalar(like.SecondExpression));
                    break;
                case ExistsPredicate exists:
                    result = Expr(EExpressionType.exists_t, exists);
                    result.RightOperand = Child(result, Scalar(exists.Subquery));
                    break;
                case SubqueryComparisonPredicate subqueryComparison:
                    result = Expr(EExpressionType.simple_comparison_t, subqueryComparison);
                    result.ComparisonType = MapComparison(subqueryComparison.ComparisonType);
                    result.LeftOperand = Child(result, Scalar(subqueryComparison.Expression));
                    result.RightOperand = Child(result, Scalar(subqueryComparison.Subquery));
                    break;
                default:
                    result = Expr(EExpressionType.unknown_t, expression);
                    break;
            }
            return result;
        }

        private TExpression BuiltInCall(TSqlFragment fragment, string name, EFunctionType type, params ScalarExpression[] arguments)
        {
            var result = Expr(EExpressionType.function_t, fragment);
            var function = Place(new TFunctionCall(), fragment);
            function.FunctionType = type;
            var functionName = new TObjectName { DbObjectType = EDbObjectType.function, ObjectString = name };
            functionName.String = name;
            function.FunctionName = functionName;
            function.Args = new TExpressionList();
            foreach (var argument in arguments.Where(a => a != null))
            {
                function.Args.Add(Child(result, Scalar(argument)));
            }
            result.FunctionCall = function;
            return result;
        }

        private TExpressionList Arguments(IList<ScalarExpression> parameters, TExpression owner)
        {
            var list = new TExpressionList();
            PlaceSpan(list, parameters.FirstOrDefault(), parameters.LastOrDefault());
            foreach (var parameter in parameters)
            {
                var argument = Scalar(parameter);
                if (owner != null)
                {
                    Child(owner, argument);
                }
                list.Add(argument);
            }
            return list;
        }

        private TWindowDef Window(OverClause over)
        {
            if (over == null)
            {
                return null;
            }
            var window = Place(new TWindowDef(), over);
            if (over.Partitions.Count > 0)
            {
                window.PartitionClause = new TPartitionClause();
                PlaceSpan(window.PartitionClause, over.Partitions.First(), over.Partitions.Last());
                foreach (var partition in over.Partitions)
                {
                    window.PartitionClause.ExpressionList.Add(Scalar(partition));
                }
            }
            window.orderBy = OrderBy(over.OrderByClause);
            return window;
        }

        private TExpression Expr(EExpressionType type, TSqlFragment fragment)
        {
            return Place(new TExpression(type), fragment);
        }

        private static TExpression Child(TExpression parent, TExpression child)
        {
            if (child != null)
            {
                child.ParentExpr = parent;
            }
            return child;
        }

        private TExpression VariableExpression(TSqlFragment fragment, string name)
        {
            var result = Expr(EExpressionType.simple_object_name_t, fragment);
            result.ObjectOperand = NameNode(fragment, EDbObjectType.unknown, null, name);
            return result;
        }

        private static EExpressionType MapBinary(BinaryExpressionType type)
        {
            switch (type)
            {
                case BinaryExpressionType.Add:
                    return EExpressionType.plus_t;
                case BinaryExpressionType.Subtract:
                    return EExpressionType.minus_t;
                case BinaryExpressionType.Multiply:
                    return EExpressionType.times_t;
                case BinaryExpressionType.Divide:
                    return EExpressionType.divide_t;
                case BinaryExpressionType.Modulo:
                    return EExpressionType.modulo_t;
                case BinaryExpressionType.BitwiseAnd:
                    return EExpressionType.bitwise_and_t;
                case BinaryExpressionType.BitwiseOr:
                    return EExpressionType.bitwise_or_t;
                case BinaryExpressionType.BitwiseXor:
                    return EExpressionType.bitwise_xor_t;
                default:
                    return EExpressionType.unknown_t;
            }
        }

        private static EComparisonType MapComparison(BooleanComparisonType type)
        {
            switch (type)
            {
                case BooleanComparisonType.Equals:
                    return EComparisonType.equals;
                case BooleanComparisonType.NotEqualToBrackets:
                    return EComparisonType.less_gt_t;
                case BooleanComparisonType.NotEqualToExclamation:
                    return EComparisonType.excl_gt_t;
                case BooleanComparisonType.GreaterThan:
                    return EComparisonType.greaterThan;
                case BooleanComparisonType.LessThan:
                    return EComparisonType.lessThan;
                case BooleanComparisonType.GreaterThanOrEqualTo:
                    return EComparisonType.greaterThanOrEqualTo;
                case BooleanComparisonType.LessThanOrEqualTo:
                    return EComparisonType.lessThanOrEqualTo;
                case BooleanComparisonType.NotGreaterThan:
                    return EComparisonType.notGreaterThan;
                case BooleanComparisonType.NotLessThan:
                    return EComparisonType.notLessThan;
                default:
                    return EComparisonType.unknown;
            }
        }

        private static ELiteralType LiteralTypeOf(Literal literal)
        {
            switch (literal.LiteralType)
            {
                case LiteralType.String:
                    return ELiteralType.literal_string;
                case LiteralType.Integer:
                case LiteralType.Numeric:
                case LiteralType.Real:
                case LiteralType.Money:
                    return ELiteralType.literal_number;
                case LiteralType.Null:
                    return ELiteralType.literal_null;
                case LiteralType.Binary:
                    return ELiteralType.literal_binary;
                default:
                    return ELiteralType.literal_unknown;
            }
        }

        #endregion

        #region Names

        private TObjectName ObjectName(SchemaObjectName name, EDbObjectType type)
        {
            if (name == null)
            {
                return null;
            }
            var result = Place(new TObjectName(), name);
            result.DbObjectType = type;
            result.SchemaString = name.SchemaIdentifier != null ? RawText(name.SchemaIdentifier) : null;
            result.ObjectString = name.BaseIdentifier != null ? RawText(name.BaseIdentifier) : null;
            return result;
        }

        private TObjectName NameNode(TSqlFragment fragment, EDbObjectType type, string objectString, string partString)
        {
            var result = Place(new TObjectName(), fragment);
            result.DbObjectType = type;
            result.ObjectString = objectString;
            result.PartString = partString;
            return result;
        }

        /// <summary>
        /// A column name: the last identifier is the column, the one before it the table or
        /// alias, the one before that the schema. For a wildcard all identifiers qualify the *.
        /// </summary>
        private TObjectName ColumnNode(TSqlFragment fragment, IList<Identifier> identifiers, bool wildcard)
        {
            var result = Place(new TObjectName(), fragment);
            result.DbObjectType = EDbObjectType.column;
            var parts = identifiers?.Select(RawText).ToList() ?? new List<string>();
            if (wildcard)
            {
                parts.Add("*");
            }
            int n = parts.Count;
            result.PartString = n >= 1 ? parts[n - 1] : null;
            result.ObjectString = n >= 2 ? parts[n - 2] : null;
            result.SchemaString = n >= 3 ? parts[n - 3] : null;
            CurrentScope?.Columns.Add(result);
            return result;
        }

        internal static string Unquote(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length < 2)
            {
                return name;
            }
            char first = name[0];
            char last = name[name.Length - 1];
            if ((first == '[' && last == ']') || (first == '"' && last == '"'))
            {
                return name.Substring(1, name.Length - 2);
            }
            return name;
        }

        #endregion

        #region Scopes

        private QueryScope CurrentScope => scopes.Count > 0 ? scopes[scopes.Count - 1] : null;

        private void PushScope(TCustomSqlStatement statement)
        {
            scopes.Add(new QueryScope(statement));
        }

        /// <summary>
        /// Links the columns of the closing query to their tables: a qualified column to the
        /// table whose alias or name matches here or in an enclosing query, an unqualified one
        /// to the only table of its query.
        /// </summary>
        private void PopScope()
        {
            var scope = scopes[scopes.Count - 1];
            foreach (var column in scope.Columns)
            {
                string qualifier = Unquote(column.ObjectString);
                if (string.IsNullOrEmpty(qualifier))
                {
                    if (scope.Tables.Count == 1)
                    {
                        column.SourceTable = scope.Tables[0];
                    }
                    continue;
                }

                for (int i = scopes.Count - 1; i >= 0 && column.SourceTable == null; i--)
                {
                    column.SourceTable = scopes[i].Tables.FirstOrDefault(t => Matches(t, qualifier));
                }
            }
            scopes.RemoveAt(scopes.Count - 1);
        }

        private static bool Matches(TTable table, string qualifier)
        {
            if (table.AliasName != null)
            {
                return string.Equals(Unquote(table.AliasName), qualifier, StringComparison.OrdinalIgnoreCase);
            }
            return string.Equals(Unquote(table.Name), qualifier, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Tokens

        internal bool TryGetRange(TSqlFragment fragment, out int first, out int last)
        {
            first = -1;
            last = -1;
            if (fragment == null || fragment.StartOffset < 0 || fragment.FragmentLength <= 0)
            {
                return false;
            }

            int start = fragment.StartOffset;
            int end = start + fragment.FragmentLength;
            first = FirstTokenAtOrAfter(start);
            last = FirstTokenAtOrAfter(end) - 1;
            return first >= 0 && first < tokens.Count && last >= first;
        }

        private int FirstTokenAtOrAfter(int offset)
        {
            int low = 0;
            int high = tokens.Count;
            while (low < high)
            {
                int mid = (low + high) / 2;
                if (tokens[mid].offset < offset)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid;
                }
            }
            return low;
        }

        private int? LastTokenIndex(TSqlFragment fragment)
        {
            return TryGetRange(fragment, out _, out int last) ? last : (int?)null;
        }

        private T Place<T>(T node, TSqlFragment fragment) where T : TParseTreeNode
        {
            if (TryGetRange(fragment, out int first, out int last))
            {
                node.SetTokens(tokens, first, last);
            }
            return node;
        }

        private void PlaceSpan(TParseTreeNode node, TSqlFragment from, TSqlFragment to)
        {
            if (TryGetRange(from, out int first, out _) && TryGetRange(to, out _, out int last) && last >= first)
            {
                node.SetTokens(tokens, first, last);
            }
        }

        /// <summary>
        /// The fragment's text as written in the source.
        /// </summary>
        private string RawText(TSqlFragment fragment)
        {
            if (!TryGetRange(fragment, out int first, out int last))
            {
                return null;
            }
            var parts = new System.Text.StringBuilder();
            for (int i = first; i <= last; i++)
            {
                parts.Append(tokens[i].astext);
            }
            return parts.ToString();
        }

        #endregion
    }
}
