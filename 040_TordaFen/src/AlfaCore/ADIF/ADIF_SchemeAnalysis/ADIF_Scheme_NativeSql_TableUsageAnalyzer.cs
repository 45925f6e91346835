/*
 * Extracts table usages from native SQL text using the gudusoft SQL parser. VisitAllTableUsages
 * strips the instructions off the text, parses the remaining statement and walks every top-level
 * statement and its nested statements depth-first on an explicit stack. A statement is passed to
 * Visit only after all its children are done, and only if its type is in the eligible list. Visit
 * yields Write entries for DML targets, BULK INSERT, TRUNCATE and OUTPUT INTO tables, and a Read
 * entry for every named base table in the statement's table list. Every entry goes straight to the
 * caller's callback; nothing is kept between calls.
 */
using System;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore.DatabaseTableUsageModel;
using gudusoft.gsqlparser;
using gudusoft.gsqlparser.nodes;
using gudusoft.gsqlparser.stmt;
using gudusoft.gsqlparser.stmt.mssql;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace AlfaCore.ADIF.ADIF_SchemeAnalysis;

public class ADIF_Scheme_NativeSql_TableUsageAnalyzer
{
    private readonly AlfaModelSource _ms;
    /// <summary>
    /// Statement types whose own tables get reported; statements of other types are still descended
    /// into, so their nested eligible statements are reported.
    /// </summary>
    private static readonly ESqlStatementType[] _eligibleStatementTypes = new[] {
                    ESqlStatementType.sstselect,
                    ESqlStatementType.sstupdate,
                    ESqlStatementType.sstdelete,
                    ESqlStatementType.sstinsert,
                    ESqlStatementType.sstmerge,
                    ESqlStatementType.sstmssqlbulkinsert,
                    ESqlStatementType.sstintersect,
                    ESqlStatementType.sstunion,
                    ESqlStatementType.sstexcept,
                    ESqlStatementType.sstcreatetable,
                    ESqlStatementType.sstdroptable,
                    ESqlStatementType.sstaltertable,
                    ESqlStatementType.sstcreateview,
                    ESqlStatementType.sstdropview,
                    ESqlStatementType.sstalterview,
                    ESqlStatementType.sstcreateindex,
                    ESqlStatementType.sstalterindex,
                    ESqlStatementType.sstdropindex,
                    ESqlStatementType.sstmssqldbcc,
                    ESqlStatementType.sstvalues,
                    ESqlStatementType.sstcreateprocedure,
                    ESqlStatementType.sstalterprocedure,
                    ESqlStatementType.sstdropprocedure,
                    ESqlStatementType.sstcreatestatistics,
                    ESqlStatementType.sstmssqltruncate,
                    ESqlStatementType.sstmssqlwaitfor,
                    ESqlStatementType.sstmssqlwhile,
                    ESqlStatementType.sstcreatesynonym,
                    ESqlStatementType.sstdropsynonym,
                    ESqlStatementType.sstcreatedatabase,
                    ESqlStatementType.sstaltermasterkey,
                    ESqlStatementType.sstmssqlwith,
                    ESqlStatementType.sstcreatelogin,
                    ESqlStatementType.sstcreateuser,
                    ESqlStatementType.sstaltertask,
                    ESqlStatementType.sstcreatetask,
                    ESqlStatementType.sstdroptask,
                    ESqlStatementType.sstcreateschema,
                    ESqlStatementType.sstalterschema,
                    ESqlStatementType.sstdropschema,
                    ESqlStatementType.sstmssqlbackup,
                    ESqlStatementType.sstmssqlrestore,
                    ESqlStatementType.sstmssqlconstraint };

    public ADIF_Scheme_NativeSql_TableUsageAnalyzer(AlfaModelSource aMs)
    {
        _ms = aMs;
    }

    public void VisitAllTableUsages(string aQueryText, Action<DatabaseTableUsageEntry> aOnTableUsage)
    {
        // Item1 of the deconstructed tuple is the bare statement; the instructions part is not
        // analysed.
        var nativeSql = new AlfaNativeSql(AlfaNativeSql.DeconstructStatementAndInstructions(aQueryText).Item1);

        var sqlparser = new NativeSqlParser(_ms);
        sqlparser.Parse(nativeSql.Statement, false);

        var tsqlStatements = sqlparser.TSqlParser.sqlstatements;
        if (tsqlStatements is not null)
        {
            foreach (TCustomSqlStatement sql in tsqlStatements)
            {
                // The stack holds the chain from the top-level statement down to the statement
                // currently being descended; each pass either pushes the next child of the top
                // statement or pops the top statement once it has no more children.
                var stackSquence = new Stack<TCustomSqlStatement>();
                stackSquence.Push(sql);
                while (stackSquence.Any())
                {
                    var stmt = stackSquence.Peek().Statements;
                    // When the top statement has no child list or no further child, it is
                    // finished: it is popped and, if eligible, visited, so children are always
                    // reported before their parent.
                    if (stmt is null || !stmt.MoveNext())
                    {
                        var finished = stackSquence.Pop();
                        if (_eligibleStatementTypes.Contains(finished.sqlstatementtype))
                        {
                            foreach (var usg in Visit(finished))
                                aOnTableUsage(usg);
                        }
                        continue;
                    }
                    stackSquence.Push(stmt.Current);
                    // For INSERT ... SELECT the subquery is pushed above the insert statement, so
                    // the subquery's tables are walked and reported before the insert's own
                    // remaining children and the insert itself.
                    if (stmt.Current is TInsertSqlStatement insertStmt && insertStmt.InsertSource == EInsertSource.istQuery && insertStmt.SubQuery is not null)
                    {
                        stackSquence.Push(insertStmt.SubQuery);
                        continue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// An example: for DELETE FROM a, the target a is yielded as Write by the first branch, and
    /// then each named base table in the table list is yielded as Read.
    /// </summary>
    private IEnumerable<DatabaseTableUsageEntry> Visit(TCustomSqlStatement sql)
    {
        if (sql is TUpdateSqlStatement
            || sql is TDeleteSqlStatement
            || sql is TMergeSqlStatement
            || sql is TInsertSqlStatement)
        {
            var targetTable = sql.TargetTable;
            // Targets that are not base tables or that have an empty name produce no entry.
            if (targetTable is not null && targetTable.BaseTable && targetTable.Name.HasContent())
                yield return new() { TableName = targetTable.Name, UsageMode = DatabaseTableUsageEntry.TableUsageMode.Write };
        }
        else if (sql is TMssqlBulkInsert bulkInsert)
        {
            var tableName = bulkInsert.TableName?.ObjectString;
            // Names starting with "@" are T-SQL table variables rather than stored tables, so they
            // are skipped.
            if (tableName.HasContent() && !tableName.StartsWith("@"))
                yield return new() { TableName = tableName, UsageMode = DatabaseTableUsageEntry.TableUsageMode.Write };
        }
        else if (sql is TTruncateStatement truncate)
        {
            var tableName = truncate.TableName?.ObjectString;
            if (tableName.HasContent() && !tableName.StartsWith("@"))
                yield return new() { TableName = tableName, UsageMode = DatabaseTableUsageEntry.TableUsageMode.Write };
        }

        // Read entries are yielded for write statements too, in addition to the Write entry for
        // their target.
        if (sql.tables is not null)
            foreach (var table in sql.tables.Cast<TTable>().Where(t => t is not null && t.BaseTable && t.Name.HasContent()))
            {
                yield return new() { TableName = table.Name, UsageMode = DatabaseTableUsageEntry.TableUsageMode.Read };
            }


        // An OUTPUT ... INTO clause writes into its target table, unless that target is a table
        // variable.
        if (sql.OutputClause is not null)
        {
            var tableName = sql.OutputClause.IntoTable?.ObjectString;
            if (tableName.HasContent() && !tableName.StartsWith("@"))
                yield return new() { TableName = tableName, UsageMode = DatabaseTableUsageEntry.TableUsageMode.Write };
        }
    }
}
