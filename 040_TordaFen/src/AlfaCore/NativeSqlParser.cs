/*
 * Finds, classifies and fills in the parameters of native SQL text with TGSqlParser, and uses
 * ScriptDom's TSql160Parser for the select check. Parse first has the nested SqlDialectNormalizer
 * rewrite parameter prefixes of the other dialect into the vendor's own. It then either splits a
 * stored procedure call into named arguments or walks the parsed tokens, where FindSqlParam ties
 * each variable to the column it is compared with. SetVars later resolves system variables,
 * substitutes values into the text, reparses and passes the first statement to Remove, which
 * recurses through nested statements with GetParserString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using QuanoLix;
using AlfaCore.Extensions;
using AlfaCore.NativeSql.Parser;
using AlfaCore.QuerySemanticAnalysis;
using gudusoft.gsqlparser;
using gudusoft.gsqlparser.nodes;
using gudusoft.gsqlparser.stmt;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using ObdaLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore
{
    /// <summary>
    /// An instance carries state across calls: SqlText, the last parse held by sqlParser and the
    /// collected sqlParams. GetParams therefore reports only what earlier Parse,
    /// ParseStoredProcedure or FindSqlParam calls on the same instance added.
    /// </summary>
    public class NativeSqlParser : IDisposable
    {
        /// <summary>
        /// To recognize that sql statement is stored procedure, those sql statements have to start with "TORLAFEN_STOREDPROCEDURE"
        /// </summary>
        public const string StoredProcedure = "ALFA_STOREDPROCEDURE";
        /// <summary>
        /// Second prefix that IsStoredProcedure accepts; it yields the same Briritor type as
        /// StoredProcedure, and GetSpSql strips whichever of the two the text starts with.
        /// </summary>
        public const string SelectStoredProcedure = "ALFA_SELECTSTOREDPROCEDURE";

        /// <summary>
        /// Backing field of SqlText. Parse, ParseStoredProcedure and SetVars overwrite it with
        /// normalized text, and the internal constructor's Remove() call writes the rewritten
        /// script here directly.
        /// </summary>
        private string sqlText;
        private TGSqlParser sqlParser;

        /// <summary>
        /// Remove empties this buffer before each WHERE and HAVING check.
        /// </summary>
        private readonly StringBuilder conditionBuffer = new StringBuilder();
        /// <summary>
        /// Parameters collected by Parse and the stored procedure path. An entry is added only when
        /// no entry has the same Name, Table and Field; the stored procedure path clears the list
        /// first, while non-procedure parses only add to it.
        /// </summary>
        private NativeSqlParamArray sqlParams = new NativeSqlParamArray();
        /// <summary>
        /// Filled by Parse by swapping the keys and values of SqlDialectNormalizer.ParameterNames,
        /// so here the key is the name as the user wrote it and the value the normalized one;
        /// lookups ignore case, as in the source map.
        /// </summary>
        private Dictionary<string, string> _userParamNamesToNormalizedParamNamesMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public NativeSqlTableArray Tables { get; } = new NativeSqlTableArray();

        /// <summary>
        /// Exposes the parser so TestRemove can reparse the original text and reach its statement
        /// list.
        /// </summary>
        internal TGSqlParser TSqlParser => sqlParser;

        public string SqlText
        {
            get => sqlText;
            set => sqlText = value;
        }

        /// <summary>
        /// Assigned only by the public constructor; the internal constructor leaves it unset.
        /// </summary>
        private AlfaModelSource ms;
        /// <summary>
        /// Text that surrounded the unwrapped SQL in the internal constructor's input, such as
        /// leading whitespace and outer parentheses. Both stay null when the unwrapped text starts
        /// at position 0, and the result is then left unwrapped.
        /// </summary>
        private readonly string leftParenthesis;
        private readonly string rightParenthesis;

        #region Parse, set vars
        /// <summary>
        /// Builds a parser for the given vendor, strips outer parentheses, rewrites the statement
        /// through Remove() and puts the stripped wrapping back. Example: "  ((select 1))  " trims
        /// to "((select 1))" and unwraps to "select 1", which is found at index 4, so
        /// leftParenthesis is "  ((" and rightParenthesis is "))  " around the rewritten SqlText.
        /// </summary>
        internal NativeSqlParser(string sql, EDbVendor vendor)
        {
            TGSqlParser loSqlParser;

            loSqlParser = new TGSqlParser(vendor);
            sqlParser = loSqlParser;

            string sqlTrim = removeQuote(sql.Trim());
            // Ordinal search for the first place the unwrapped text occurs in the untrimmed input;
            // everything before it, and everything after its end, becomes the wrapping restored
            // below.
            int start = sql.IndexOf(sqlTrim, StringComparison.Ordinal);
            if (start > 0)
            {
                leftParenthesis = sql.Substring(0, start);
                rightParenthesis = sql.Substring(start + sqlTrim.Length);
            }
            loSqlParser.sqltext = sqlTrim;
            // Parses sqltext and, on success, stores the rewritten first statement in sqlText. On
            // a parse error it only logs, so sqlText stays unset, and when wrapping was found
            // SqlText becomes just that wrapping.
            Remove();
            if (leftParenthesis != null && rightParenthesis != null)
            {
                SqlText = leftParenthesis + SqlText + rightParenthesis;
            }
        }

        /// <summary>
        /// Chooses the vendor through GetDbVendor and enables partial parsing. If creating the
        /// parser throws, the error is logged and not rethrown, and sqlParser stays null.
        /// </summary>
        public NativeSqlParser(AlfaModelSource aMs)
        {
            ms = aMs;

            EDbVendor loDbVendor = GetDbVendor();

            try
            {
                sqlParser = new TGSqlParser(loDbVendor);
                sqlParser.EnablePartialParsing = true;
            }
            catch(Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Query, ex.Message, ex);
            }
        }

        /// <summary>
        /// Maps the Oracle driver type to dbvoracle and every other driver type to dbvmssql, so any
        /// non-Oracle database is tokenized and parsed with SQL Server rules. It reads ms on each
        /// call, including once per entry inside AddSpParameter's loop.
        /// </summary>
        internal EDbVendor GetDbVendor()
        {
            EDbVendor loDbVendor;
            if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
            {
                loDbVendor = EDbVendor.dbvoracle;
            }
            else
            {
                loDbVendor = EDbVendor.dbvmssql;
            }

            return loDbVendor;
        }

        /// <summary>
        /// Normalizes the text, then branches. A stored procedure call is split into its arguments;
        /// anything else goes to TGSqlParser, is optionally checked to contain only selects, and
        /// has each variable token passed to FindSqlParam. Parse errors surface as
        /// AlfaCoreException, and a -1 result gets the fatal-error message.
        /// </summary>
        public void Parse(string anSql, bool bCheckOnlySelect = false)
        {
            LogHelper.WriteDebug(LogSubjects.Query, "SqlStringBeforeParse : " + anSql.PrettyPrint());
            // A separate normalizer parser tokenizes the raw text and rewrites foreign parameter
            // prefixes, giving the normalized text and a map from normalized names to the names
            // the user wrote.
            var sqlDialectNormalizer = new SqlDialectNormalizer(GetDbVendor());
            sqlDialectNormalizer.PrepareSqlTextForParsing(anSql);
            var normalizedParamNamesToUserParamNamesMap = sqlDialectNormalizer.ParameterNames;
            /*
            normalizedParamNamesToUserParamNamesMap is the other way around, let's reverse it i.e. get a dict of normalized names to user names.
            normalized names to user names
            So for example if the user used "@budat" in a query that will be normalized to ":budat"
            The map here will map ":budat" to "@budat"
            */
            _userParamNamesToNormalizedParamNamesMap = normalizedParamNamesToUserParamNamesMap.ToDictionary(
                kvp => kvp.Value,
                kvp => kvp.Key,
                StringComparer.OrdinalIgnoreCase
            );
            // From here on SqlText holds the normalized text, not the caller's string; both the
            // stored procedure check and the parse work on it.
            SqlText =sqlDialectNormalizer.NormalizedSqlText;

            var isStoredProcedure = IsStoredProcedure(SqlText).Item1;
            if (isStoredProcedure)
            {
                // ParseStoredProcedure already fills sqlParams, but with a map built from the
                // already normalized text. GetStoredProcedureParams clears the list first, so this
                // second call, using Parse's map that still holds the user-written names, decides
                // the final entries.
                ParseStoredProcedure(SqlText);
                GetStoredProcedureParams(normalizedParamNamesToUserParamNamesMap);
            }
            else
            {
                sqlParser.sqltext = SqlText;
                // A result of 0 means success; any other value throws below, so the token walk
                // only runs on a fully parsed statement list.
                int iResult = sqlParser.parse();

                LogHelper.WriteDebug(LogSubjects.Query, "SqlStringAfterParse : " + sqlParser.sqltext.PrettyPrint());

                if (iResult != 0)
                {
                    string s = sqlParser.Errormessage;
                    if (iResult == -1)
                    {
                        LogHelper.WriteDebug(LogSubjects.Query, Tr.Translate("SQL parser fatal error") + ": " + s);
                        throw new AlfaCoreException(Tr.Translate("SQL parser fatal error") + ": " + s);
                    }
                    LogHelper.WriteDebug(LogSubjects.Query, Tr.Translate("SQL parser Exception") + ": " + s);
                    throw new AlfaCoreException(s);
                }

                // Every statement must be a select, a CREATE VIEW or a set-operator select; the
                // first statement of any other type throws, even after earlier statements passed.
                if (bCheckOnlySelect)
                {
                    foreach (TCustomSqlStatement query in sqlParser.sqlstatements)
                    {
                        if (query.sqlstatementtype != ESqlStatementType.sstselect
                            && query.sqlstatementtype != ESqlStatementType.sstcreateview
                            && query.sqlstatementtype != ESqlStatementType.sstselectsetoperator)
                        {
                            LogHelper.WriteDebug(LogSubjects.Query, Tr.Translate("SQL is not select statement") + SqlText);
                            throw new AlfaCoreException(Tr.Translate("SQL is not select statement"));
                        }
                    }
                }

                //SQL Variablen sammeln
                TSourceTokenList tList = sqlParser.sourcetokenlist;
                // Both ttsqlvar and ttbindvar tokens count as parameters. The indexer needs every
                // such token text to be a key of the normalizer's map built from the same text.
                // The value found is the user's spelling, so entries are recorded under that name:
                // with SQL Server, the token "@budat" is recorded as ":budat" when the user wrote
                // ":budat".
                for (int i = 0, countTokens = tList.Count; i < countTokens; i++)
                {
                    TSourceToken t = tList[i];
                    ETokenType etokenType = t.tokentype;
                    if (etokenType == ETokenType.ttsqlvar
                        || etokenType == ETokenType.ttbindvar)
                    {
                        FindSqlParam(t, i, normalizedParamNamesToUserParamNamesMap[t.String]);
                    }
                }
            }
        }

        private string MakeSqlOracleConform(string anSql)
        {
            var preconfiguredSql = anSql;

            char[] delimiter = {' ', '\r', '\n', '(', ')', '=', ','};
            var splitted = preconfiguredSql.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
            var toBeConvertedParams = new List<string>();
            foreach (var x in splitted)
            {
                if (x.StartsWith("@") && !toBeConvertedParams.Contains(x))
                {
                    toBeConvertedParams.Add(x);
                }
            }

            foreach (var toBeConvertedParam in toBeConvertedParams)
            {
                preconfiguredSql = preconfiguredSql.Replace(toBeConvertedParam, ConvertParamNameToOracle(toBeConvertedParam));
            }

            return preconfiguredSql;

        }

        public string ParseStoredProcedure(string anSql)
        {
            LogHelper.WriteDebug(LogSubjects.Query, "SqlStringBeforeParse : " + anSql.PrettyPrint());

            anSql = RemoveLeadingComments(anSql);

            var sqlDialectNormalizer = new SqlDialectNormalizer(GetDbVendor());
            sqlDialectNormalizer.PrepareSqlTextForParsing(anSql);
            SqlText = sqlDialectNormalizer.NormalizedSqlText;

            var normalizedParamNamesToUserParamNamesMap = sqlDialectNormalizer.ParameterNames;
            var (sp, spType) = GetSpSql(SqlText);

            var spName = "";
            if (spType == StoredProcedureType.Briritor)
            {
                var posOpen = sp.IndexOf('(');
                var posClose = sp.LastIndexOf(')');
                // The first '(' and the last ')' bound the argument list. A missing bracket, or a
                // ')' before the '(', is rejected before any parameters are collected.
                if (posOpen == -1 || posClose == -1 || posOpen > posClose)
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid syntax for stored procedure {0}"), SqlText));
                }

                spName = sp.Substring(0, posOpen);
                if (string.IsNullOrEmpty(spName))
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("Name of stored procedure is missing in {0}"), SqlText));
                }
            }

            GetStoredProcedureParams(normalizedParamNamesToUserParamNamesMap);

            return spName;
        }

        /// <summary>
        /// Strips comments that start a line, and block comments with no '*' or '/' inside,
        /// trimming between the steps. Lone '\r' endings are turned into '\n' before the dash pass,
        /// so that each line still starts a new line for that pattern's '^'. Example: "--
        /// note\nSELECT 1" has its first line replaced by a line break, and the trim then leaves
        /// "SELECT 1".
        /// </summary>
        private static string RemoveLeadingComments(string anSql)
        {
            anSql = anSql.Trim(new[] {'\r', '\n'}).Trim();
            anSql = RegexNoCommentsBlockSingleLine.Replace(anSql, RegExNoCommentsEvaluator);
            anSql = anSql.Trim(new[] {'\r', '\n'}).Trim();
            anSql = anSql.Replace("\r\n", "\n");
            anSql = anSql.Replace("\r", "\n");
            anSql = RegexNoCommentsDashSingleLine.Replace(anSql, RegExNoCommentsEvaluator);
            anSql = anSql.Trim(new[] {'\r', '\n'}).Trim();
            // This is a single pass, so three line breaks in a row become two, not one.
            anSql = anSql.Replace("\n\n", "\n");
            anSql = RegexNoCommentsMultiLine.Replace(anSql, RegExNoCommentsEvaluator);
            anSql = anSql.Trim(new[] {'\r', '\n'}).Trim();

            return anSql;
        }

        /// <summary>
        /// Block comments disappear and dash comments turn into a line break; any match not
        /// starting with a comment marker is returned unchanged.
        /// </summary>
        private static string RegExNoCommentsEvaluator(Match regexMatch) =>
            regexMatch.Value.StartsWith("/*") || regexMatch.Value.StartsWith("--")
                ? (regexMatch.Value.StartsWith("--") ? Environment.NewLine : String.Empty)
                : regexMatch.Value;

        /// <summary>
        /// Returns the text after the procedure prefix, or after "execute"/"exec", together with
        /// the type. For text that is not a procedure call it returns an empty string with Unknown.
        /// Prefix matching ignores case.
        /// </summary>
        public static (string, StoredProcedureType) GetSpSql(string anSql)
        {
            var sp = "";
            StoredProcedureType spType = StoredProcedureType.Unknown;
            anSql = RemoveLeadingComments(anSql);
            var (isSp, type) = IsStoredProcedure(anSql);
            if (isSp)
            {
                spType = type;
                if (spType == StoredProcedureType.Briritor)
                {
                    if (anSql.StartsWith(StoredProcedure, StringComparison.InvariantCultureIgnoreCase))
                    {
                        sp = anSql.Substring(StoredProcedure.Length).Trim();
                    }
                    else
                    {
                        sp = anSql.Substring(SelectStoredProcedure.Length).Trim();
                    }
                }
                else
                {
                    // "execute" is tested before "exec" because "exec" is also a prefix of
                    // "execute"; in the other order, "ute ..." would be left as the procedure
                    // text.
                    if (anSql.StartsWith("execute", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sp = anSql.Substring("execute".Length).Trim();
                    }
                    else if (anSql.StartsWith("exec", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sp = anSql.Substring("exec".Length).Trim();
                    }
                    else
                    {
                        // Reached when IsStoredProcedure saw exec but this text does not start
                        // with it, because that check also strips leading ';' while this text is
                        // only comment-stripped, e.g. ";EXEC p".
                        throw new AlfaCoreException(string.Format(Tr.Translate("Invalid stored procedure call: {0}"), anSql));
                    }
                }
            }
            return (sp, spType);
        }

        // Split the stored procedures parameter names and values
        private void GetStoredProcedureParams(Dictionary<string, string> normalizedParamNamesToUserParamNamesMap)
        {
            ((ArrayList)sqlParams).Clear();
            // Rebuilds sqlParams from SqlText: it clears the list, cuts out the argument text, and
            // turns each comma-separated argument into an entry named with the user's spelling.
            // Example for the exec form: "EXEC dbo.p @a=1, @b" gives the name "dbo.p", an entry
            // "@a" with value "1", and an entry "@b" without a value.
            SqlText = RemoveLeadingComments(SqlText);
            var (sql, spType) = GetSpSql(SqlText);
            string spName;
            if (spType == StoredProcedureType.Briritor)
            {
                var posOpen = sql.IndexOf('(');
                var posClose = sql.LastIndexOf(')');
                if (posOpen == -1 || posClose == -1 || posOpen > posClose)
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("Invalid syntax for stored procedure: {0}"), SqlText));
                }
                spName = sql.Substring(0, posOpen).Trim();
                if (string.IsNullOrEmpty(spName))
                {
                    throw new AlfaCoreException(string.Format(Tr.Translate("Name of stored procedure is missing in: {0}"), SqlText));
                }

                // Keeps only what lies between the outer brackets; an empty list such as
                // "MYPROC()" returns here with sqlParams left empty.
                sql = sql.Substring(posOpen + 1, posClose - posOpen -1);

                if (string.IsNullOrEmpty(sql))
                {
                    return;
                }
            }
            else
            {
                // For the exec form the name is everything up to the first space character, and
                // the remainder is the argument text.
                var parts = sql.Split(' ')[0].Trim();
                spName = parts;
                sql = sql.Substring(parts.Length);

            }

            // Splitting happens on every ',', so an argument value cannot contain a comma.
            AlfaStrArray sa = new AlfaStrArray(sql, ',');

            for (int i=0; i<sa.Count; i++)
            {
                string trimmed = sa[i].Trim();
                // Only the prefixed form enforces these rules: every argument must be non-empty
                // and start with '@' or ':'. The exec form reaches the split below unchecked.
                // Example: "(@a,,@b)" throws for argument number 2, since the position is reported
                // one-based.
                if (spType == StoredProcedureType.Briritor)
                {
                    if (trimmed.Length == 0)
                    {
                        throw new NativeSqlException(string.Format(Tr.Translate("Empty argument in stored procedure: {0}. Argument number {1}."), SqlText, i + 1));
                    }
                    if (trimmed[0] != '@' && trimmed[0] != ':')
                    {
                        throw new NativeSqlException(string.Format(Tr.Translate("Invalid argument {0} in stored procedure {1}. The first character of the argument must be '@' (MS SQL) or ':' (Oracle)."), trimmed, SqlText));
                    }
                }

                // Splitting on every '=' means one part is a bare parameter and two parts are a
                // name and a value; a value that itself contains '=' gives three parts and throws
                // below.
                string[] args = trimmed.Split('=');
                if (args.Length == 1)
                {
                    var parameterName = args[0].Trim();
                    // A bare parameter is mapped back to the name the user wrote when the
                    // normalizer renamed it. A quoted literal, or any other bare word, is rejected
                    // because a value needs a parameter name.
                    if (parameterName.StartsWith("@") || parameterName.StartsWith(":"))
                    {
                        if (normalizedParamNamesToUserParamNamesMap.ContainsKey(parameterName))
                        {
                            parameterName = normalizedParamNamesToUserParamNamesMap[parameterName];
                        }
                        AddSpParameter(parameterName, spName);
                    }
                    else if (parameterName.StartsWith("'") && parameterName.EndsWith("'"))//GAA-133740
                    {
                        throw new NativeSqlException(Tr.Translate($"Invalid argument {parameterName} in stored procedure {spName}. Defining of value directly without parameter name not supported."));
                    }
                    else
                    {
                        throw new NativeSqlException(Tr.Translate($"Invalid argument {parameterName} in stored procedure {spName}. Defining of value directly without parameter name not supported."));
                    }
                }
                else if (args.Length == 2)
                {
                    // Only the value is mapped back. Under SQL Server the user's "@p=:x" arrives
                    // here as "@p=@x" and records "@p" with the value ":x"; the parameter name
                    // itself is kept as it appears in the text.
                    var parameterName = args[0].Trim();
                    var value = args[1].Trim();
                    if (normalizedParamNamesToUserParamNamesMap.ContainsKey(value))
                    {
                        value = normalizedParamNamesToUserParamNamesMap[value];
                    }
                    AddSpParameter(parameterName, spName, value);
                }
                else
                {
                    throw new NativeSqlException(Tr.Translate("Invalid argument length in stored procedure " + spName + "."));
                }
            }
        }

        /// <summary>
        /// Adds one stored procedure argument, passing the procedure name where AddToSqlParams
        /// passes a table name, plus an empty field, so duplicates are judged by argument name and
        /// procedure. With an Oracle vendor, each existing entry's Name is rewritten from '@' to
        /// ':' during the scan, before it is compared; the new entry keeps its name as given. Blank
        /// or whitespace-only values leave Value unset.
        /// </summary>
        private void AddSpParameter(string str, string sp, string value = "")
        {
            NativeSqlParam newParam = new NativeSqlParam(str, sp, "");
            bool duplicateFound = false;

            foreach (NativeSqlParam b in (ArrayList) sqlParams)
            {
                if (GetDbVendor() == EDbVendor.dbvoracle)
                    b.Name = ConvertParamNameToOracle(b.Name);

                if (b.Name == newParam.Name && b.Table == newParam.Table && b.Field == newParam.Field)
                {
                    duplicateFound = true;
                }
            }

            if (!duplicateFound)
            {
                if (!string.IsNullOrEmpty(value) && !string.IsNullOrWhiteSpace(value))
                {
                    newParam.Value = value;
                }
                ((ArrayList) sqlParams).Add(newParam);

            }

        }


        /// <summary>
        /// Returns the field itself, not a copy, so the caller sees later additions and the
        /// clearing done by the stored procedure path.
        /// </summary>
        public NativeSqlParamArray GetParams()
        {
            return sqlParams;
        }
        #endregion

        /// <summary>
        /// Runs a NativeQuerySemanticAnalyzerVisitor over each parsed statement and its nested
        /// statements, and reports every class property used through anActionOnPropertyUsed, which
        /// must not be null. Column aliases are analyzed afterwards over all statements, and only
        /// when anActionOnColumnAlias is given. It reads sqlParser.sqlstatements, so a prior parse
        /// is needed.
        /// </summary>
        public void VisitAllQueryProperties(string aBaseClassName, Action<QueryPropertyUsedActionArgs> anActionOnPropertyUsed, Action<ColumnAliasFoundActionArgs> anActionOnColumnAlias)
        {
            // Lazy, so the table-to-class mapping is built at most once, on the first statement
            // visited, and shared by all visitors; with no statements it is never built.
            Lazy<TableNamesToClassMappingHelper> tableToClassMappingHelper =
                new Lazy<TableNamesToClassMappingHelper>(() => TableNamesToClassMappingHelper.Create(ms));

            // we will iterate over each
            foreach (TCustomSqlStatement stmt in sqlParser.sqlstatements)
            {
                VisitStatementProperties(stmt);
            }

            if (anActionOnColumnAlias != null)
            {
                NativeQuerySelectListAnalyzer.Analyze(sqlParser.sqlstatements, ms, anActionOnColumnAlias);
            }

            // Each statement gets its own visitor, so properties are gathered and reported per
            // statement and scoped to that statement's first physical table. Nested statements are
            // visited and reported before their parent.
            void VisitStatementProperties(TCustomSqlStatement stmt)
            {
                NativeQuerySemanticAnalyzerVisitor visitor = new NativeQuerySemanticAnalyzerVisitor(tableToClassMappingHelper.Value, aBaseClassName);

                if (stmt.Statements != null)
                {
                    foreach (TCustomSqlStatement substmt in stmt.Statements)
                    {
                        VisitStatementProperties(substmt);
                    }
                }

                stmt.acceptChildren(visitor);

                if (stmt.WhereClause?.Condition != null)
                {
                    // where clauses could contain references which should be checked for duplicates.
                    // at this point we know for sure this is the case for relations that cross Local and Global,
                    // but apparently not for ConnectedToLocal.
                    // if at one point it turns out that also for ConnectedToLocal duplicates need to be checked, we could probably add this
                    // via a visitor flag.
                    visitor.StartWatchingRelations();
                    // Relation and special-field watching are switched on only for the WHERE
                    // condition and flushed right after it, so what they gather comes from this
                    // condition alone; the joins below watch relations only.
                    visitor.StartWatchingSpecialFields();
                    stmt.WhereClause.Condition.acceptChildren(visitor);
                    visitor.FlushRelations();
                    visitor.FlushSpecialFields();
                }

                // Each join gets its own start/flush pair, so the relations of one join are
                // flushed before the next join is visited.
                if (stmt.joins != null)
                {
                    foreach (TJoin join in stmt.joins)
                    {
                        visitor.StartWatchingRelations();
                        join.acceptChildren(visitor);
                        visitor.FlushRelations();
                    }
                }

                // Only select statements have their ORDER BY, GROUP BY and COMPUTE clauses visited
                // explicitly here; a null clause is skipped.
                if (stmt is TSelectSqlStatement ss)
                {
                    // Analyze ORDER BY and GROUP BY clauses (they may reference columns or aliases)
                    ss.OrderbyClause?.acceptChildren(visitor);
                    ss.GroupByClause?.acceptChildren(visitor);
                    ss.ComputeClause?.acceptChildren(visitor);
                }


                // query properties should not have dependencies in the narrower sense. So we should call them all out as "used".
                // you can't for example use an alias of (for example) a property on a class in a where condition of a join.
                string scopeName = stmt.FirstPhysicalTable?.Name ?? string.Empty;
                foreach (var propertyUsed in visitor.GetAllClassProperties(scopeName))
                {
                    anActionOnPropertyUsed(propertyUsed);
                }
            }
        }

        #region Vars
        /// <summary>
        /// Counts each variable's occurrences by token text and sends each occurrence to
        /// FindSqlParam, using the raw token text rather than the user's spelling that Parse uses.
        /// The statement is only checked for null; the tokens come from the whole sourcetokenlist
        /// of the last parse.
        /// </summary>
        private void GetSqlVars(TCustomSqlStatement stmtStatement)
        {
            if (stmtStatement == null)
                return;

            var parameterCounter = new NativeSqpParamCounter();
            for (int i = 0; i < sqlParser.sourcetokenlist.Count; i++)
            {
                TSourceToken sourceToken = sqlParser.sourcetokenlist[i];

                if (sourceToken.tokentype == ETokenType.ttsqlvar ||
                    sourceToken.tokentype == ETokenType.ttbindvar)
                {
                    string tokenAsText = sourceToken.astext;
                    parameterCounter[tokenAsText].Count++;

                    FindSqlParam(sourceToken, i, tokenAsText);
                }
            }
        }

        /// <summary>
        /// Ties the variable at token position index to the column it is compared with and adds an
        /// entry with that table and field. When no column can be found, it falls back to an entry
        /// without a table or field. The same variable can yield several entries, for example one
        /// per column argument of a function; the add methods drop duplicates by name, table and
        /// field.
        /// </summary>
        private void FindSqlParam(TSourceToken sourceToken, int index, string tokenAsText)
        {
            // No parse tree node begins at this token, so there is no expression to inspect.
            if (sourceToken.nodesStartFromThisToken.Count == 0)
            {
                AddParameterWithoutReferenceTable(tokenAsText);
                return;
            }
            foreach (TParseTreeNode node in sourceToken.nodesStartFromThisToken)
            {
                if (node is TExpression expr)
                {
                    if (expr.ExpressionType == EExpressionType.simple_object_name_t
                        || expr.ExpressionType == EExpressionType.simple_constant_t)
                    {
                        // expr was found, query type
                        var parentExpr = expr.ParentExpr;

                        // which type is the parentExpr
                        if (parentExpr == null)
                        {
                            // The variable starts an expression with no parent, so the search
                            // moves one token back and retries from there with the same name. This
                            // needs the token not to be the first one, and it stops when the
                            // earlier token starts no node.
                            TSourceToken previous = (TSourceToken)sqlParser.sourcetokenlist[index - 1];
                            if (previous.nodesStartFromThisToken.Count > 0)
                            {
                                FindSqlParam(previous, index - 1, tokenAsText);
                            }
                            else
                            {
                                AddParameterWithoutReferenceTable(tokenAsText);
                            }
                        }
                        else if (parentExpr.ExpressionType == EExpressionType.equal_t ||
                                 parentExpr.ExpressionType == EExpressionType.between_t ||
                                 parentExpr.ExpressionType == EExpressionType.in_t)
                        {
                            // For comparisons such as "o.amount = @p", BETWEEN or IN, the column
                            // on the left side decides the table and field: here the table of
                            // alias o and the field "amount".
                            TObjectName onlyLeft = parentExpr.LeftOperand == null ? null : parentExpr.LeftOperand.ObjectOperand;
                            if (onlyLeft != null)
                            {
                                AddToTable(tokenAsText, onlyLeft);
                            }
                            // A left side such as "o.amount - 1" is unwrapped one level to reach
                            // o.amount; a subquery, or any other shape on the left, gives an
                            // unattached entry.
                            if (parentExpr.LeftOperand?.ExpressionType == EExpressionType.minus_t)
                            {
                                TObjectName onlyLeft2 = parentExpr.LeftOperand.LeftOperand?.ObjectOperand;

                                if (onlyLeft2 != null)
                                {
                                    AddToTable(tokenAsText, onlyLeft2);
                                }
                                else
                                {
                                    AddParameterWithoutReferenceTable(tokenAsText);
                                }
                            }
                            else if (parentExpr.LeftOperand?.ExpressionType == EExpressionType.subquery_t)
                            {
                                AddParameterWithoutReferenceTable(tokenAsText);
                            }
                            else if (parentExpr.LeftOperand?.ExpressionType == EExpressionType.function_t)
                            {
                                // A function on the left, as in "UPPER(o.name) = @p", adds one
                                // entry per plain column argument whose source table resolved;
                                // every other argument adds an unattached entry instead.
                                TFunctionCall functionCall = parentExpr.LeftOperand.FunctionCall;
                                if (functionCall != null)
                                {
                                    if (functionCall.Args != null)
                                    {
                                        foreach (TExpression expression in functionCall.Args)
                                        {
                                            if (expression.ExpressionType == EExpressionType.simple_object_name_t)
                                            {
                                                var obj = expression.ObjectOperand;
                                                string fieldName = obj.ColumnNameOnly;
                                                var table = obj.SourceTable;
                                                if (table == null)
                                                {
                                                    AddParameterWithoutReferenceTable(tokenAsText);
                                                    continue;
                                                }

                                                string tableName = table.FullName;
                                                if (!string.IsNullOrWhiteSpace(fieldName) && !string.IsNullOrWhiteSpace(tableName))
                                                {
                                                    AddToSqlParams(tableName, fieldName, tokenAsText);
                                                }
                                                else
                                                {
                                                    AddParameterWithoutReferenceTable(tokenAsText);
                                                }
                                            }
                                            else
                                                AddParameterWithoutReferenceTable(tokenAsText);
                                        }

                                        // Skips the fallback below, because the arguments have
                                        // already been handled.
                                        continue;
                                    }

                                    AddParameterWithoutReferenceTable(tokenAsText);
                                }
                                else
                                {
                                    AddParameterWithoutReferenceTable(tokenAsText);
                                }
                            }
                            else
                            {
                                AddParameterWithoutReferenceTable(tokenAsText);
                            }
                        }
                        else if (parentExpr.ExpressionType == EExpressionType.function_t)
                        {
                            // The variable sits inside a function call, as in "UPPER(o.name) =
                            // LOWER(@p)". Only when the other side of the enclosing comparison is
                            // also a function are its column arguments used; "o.name = LOWER(@p)"
                            // gives an unattached entry.
                            if (parentExpr.ParentExpr != null)
                            {
                                var pp = parentExpr.ParentExpr.LeftOperand;
                                if (pp != null)
                                {
                                    if (pp.ExpressionType == EExpressionType.function_t)
                                    {
                                        TFunctionCall functionCall = pp.FunctionCall;
                                        if (functionCall != null)
                                        {
                                            foreach (TExpression expression in functionCall.Args)
                                            {
                                                if (expression.ExpressionType == EExpressionType.simple_object_name_t)
                                                {
                                                    var obj = expression.ObjectOperand;
                                                    string fieldName = obj.ColumnNameOnly;
                                                    var table = obj.SourceTable;
                                                    if (table == null)
                                                    {
                                                        AddParameterWithoutReferenceTable(tokenAsText);
                                                        continue;
                                                    }

                                                    string tableName = table.FullName;
                                                    if (!string.IsNullOrWhiteSpace(fieldName) && !string.IsNullOrWhiteSpace(tableName))
                                                    {
                                                        AddToSqlParams(tableName, fieldName, tokenAsText);
                                                    }
                                                    else
                                                    {
                                                        AddParameterWithoutReferenceTable(tokenAsText);
                                                    }
                                                }
                                                else
                                                {
                                                    AddParameterWithoutReferenceTable(tokenAsText);
                                                }
                                            }

                                            continue;
                                        }

                                        AddParameterWithoutReferenceTable(tokenAsText);
                                    }
                                    else
                                    {
                                        AddParameterWithoutReferenceTable(tokenAsText);
                                    }
                                }
                                else
                                {
                                    AddParameterWithoutReferenceTable(tokenAsText);
                                }
                            }
                            else
                            {
                                AddParameterWithoutReferenceTable(tokenAsText);
                            }
                        }
                        else
                        {
                            AddParameterWithoutReferenceTable(tokenAsText);
                        }
                    }
                    if (expr.ExpressionType == EExpressionType.assignment_t)
                    {
                        //assignment_t => normalerweise bei "DECLARE @VALUE INT = (...)"
                        //deshalb wird dieser expressiontype zu den vars hinzugefuegt
                        AddParameterWithoutReferenceTable(tokenAsText);
                    }                    
                }
            }
        }

        /// <summary>
        /// Adds an entry with an empty table and field unless an equal entry exists. Three checks
        /// must all pass: ContainsObject, ArrayList.Contains, and an explicit ordinal,
        /// case-sensitive comparison of Name, Table and Field.
        /// </summary>
        private void AddParameterWithoutReferenceTable(string tokenAsText)
        {
            NativeSqlParam param = new NativeSqlParam(tokenAsText, "", "");
            if (!sqlParams.ContainsObject(param) && !((ArrayList)sqlParams).Contains(param))
            {
                bool duplicateFound = false;
                foreach (NativeSqlParam b in (ArrayList)sqlParams)
                {
                    if (b.Name == param.Name && b.Table == param.Table && b.Field == param.Field)
                    {
                        duplicateFound = true;
                    }
                }
                if (!duplicateFound)
                {
                    ((ArrayList)sqlParams).Add(param);
                }
            }
        }

        private void AddToTable(string tokenAsText, TObjectName objectOperand)
        {
            if (objectOperand != null)
            {
                string column = objectOperand.ColumnNameOnly;
                // The resolved source table's full name is preferred. When the parser could not
                // resolve one, the qualifier as written, such as an alias, is used. AddToSqlParams
                // drops the pair if either part is still null.
                string table = objectOperand.SourceTable?.FullName;
                if (string.IsNullOrWhiteSpace(table))
                {
                    table = objectOperand.TableString;
                }
                if (column != null || table != null)
                {
                    AddToSqlParams(table, column, tokenAsText);
                }
            }
        }

        private void AddToSqlParams(string aTableName, string aFieldName, string opText)
        {
            if (aTableName == null || aFieldName == null)
            {
                return;
            }
            // One pair of enclosing brackets is removed from both the table and the field, e.g.
            // "[Orders]" becomes "Orders"; "[]" is kept since its length is 2.
            if (aTableName.StartsWith("[") && aTableName.EndsWith("]") && aTableName.Length > 2)
            {
                aTableName = aTableName.Substring(1, aTableName.Length - 2);
            }
            if (aFieldName.StartsWith("[") && aFieldName.EndsWith("]") && aFieldName.Length > 2)
            {
                aFieldName = aFieldName.Substring(1, aFieldName.Length - 2);
            }
            NativeSqlParam param = new NativeSqlParam(opText, aTableName, aFieldName);
            // The class is looked up by the stripped table name and the property by database field
            // name; a found class sets ClassName even when no property matches.
            AlfaClass classDefinition = GetClass(aTableName);
            if (classDefinition != null)
            {
                AlfaProperty property = GetProperty(classDefinition, aFieldName);
                param.ClassName = classDefinition.Name;
                if (property != null)
                {
                    param.PropertyName = property.Name;
                }
            }
            if (!sqlParams.ContainsObject(param) && !((ArrayList)sqlParams).Contains(param))
            {
                bool duplicateFound = false;
                foreach (NativeSqlParam b in (ArrayList)sqlParams)
                {
                    if (b.Name == param.Name && b.Table == param.Table && b.Field == param.Field)
                    {
                        duplicateFound = true;
                    }
                }
                if (!duplicateFound)
                {
                    ((ArrayList)sqlParams).Add(param);
                }
            }
        }

        /// <summary>
        /// Looks a class up by technical table name through FindClassByTechName; AddToSqlParams
        /// treats a null result as a column with no class.
        /// </summary>
        public AlfaClass GetClass(string aTableName)
        {
            return ms.FindClassByTechName(aTableName);
        }

        /// <summary>
        /// Maps a database field name to a property. Three fixed field names are fetched by name
        /// directly. Any other name must equal, case-sensitively, the DBFieldName of one of the
        /// class's global properties; the first match wins, and no match gives null.
        /// </summary>
        private AlfaProperty GetProperty(AlfaClass aClass, string aFieldName)
        {
            // These are default fields that always exist, but are not part of the schema
            if (aFieldName.Equals("MANDATEMASK") || aFieldName.Equals("INSTGUID") || aFieldName.Equals("REFSTR"))
            {
                return aClass.GetProperty(aFieldName);
            }

            for (int i = 0; i < aClass.GlobalProperties.Count; i++)
            {
                if (aClass.DBFieldName(aClass.GlobalProperties[i]).Equals(aFieldName))
                {
                    return aClass.GlobalProperties[i];
                }
            }

            return null;
        }
        #endregion

        #region SetVars
        public void SetVars(AlfaNativeSql aQuery, NativeSqlParamArray aParamArray)
        {
            SetVars(aQuery, aParamArray, AlfaReference.Empty, AlfaReference.Empty);
        }

        /// <summary>
        /// Strips comments and normalizes the statement. It then either builds the stored procedure
        /// parameter string, or substitutes the values into the text and reparses it. Parameter
        /// names arriving from Parse carry the user's spelling; the map built here turns them back
        /// into the normalized names that actually occur in SqlText.
        /// </summary>
        public void SetVars(AlfaNativeSql aQuery, NativeSqlParamArray aParamArray, AlfaReference aBaseRef, AlfaReference aMasterRef)
        {
            aQuery.Statement = RemoveLeadingComments(aQuery.Statement);
            var dialectNormalizer = new SqlDialectNormalizer(GetDbVendor());
            dialectNormalizer.PrepareSqlTextForParsing(aQuery.Statement);
            SqlText = dialectNormalizer.NormalizedSqlText;
            // Keys and values are swapped relative to ParameterNames: the key is the user's
            // spelling and the value the normalized name. Example: under SQL Server, ":budat" maps
            // to "@budat", the form present in SqlText.
            var normalizedParamNamesToUserParamNamesMap = dialectNormalizer.ParameterNames
                .ToDictionary(kvp => kvp.Value, kvp => kvp.Key, StringComparer.OrdinalIgnoreCase);

            LogHelper.WriteInfo(LogSubjects.Query, $"NativeSqlParser.SetVars : {Environment.NewLine}" +
                       $"Original SQL :{Environment.NewLine}{aQuery.Statement.PrettyPrint()}");

            if (IsStoredProcedure(SqlText).Item1)
            {
                // For procedures, the statement becomes the normalized text and the values go into
                // Parameters rather than into the SQL.
                aQuery.Statement = SqlText;
                aQuery.IsStoredProcedure = true;
                string parameters = "";
                for (int i = 0; i < ((ArrayList) aParamArray).Count; i++)
                {
                    NativeSqlParam param = ((NativeSqlParam) aParamArray[i]);
                    // An entry without a value is filled from the system variable of the same
                    // name. A value that is itself a parameter name, as in "@p=@CURRENT_USER", is
                    // replaced by that system variable's value. Both run while SqlText is a
                    // procedure call, so the values are not quoted.
                    if (string.IsNullOrEmpty(param.Value))
                    {
                        InitSystemVariable(param, aBaseRef, aMasterRef);
                    }
                    else if (param.Value.StartsWith("@") || param.Value.StartsWith(":"))
                    {
                        InitSystemVariableFromValue(param, aBaseRef, aMasterRef);
                    }

                    // Entries are joined as "name|value" lines separated by "\r\n", e.g.
                    // "@a|5\r\n@b|x" for two entries.
                    if (i > 0) parameters += "\r\n";


                    // Names are translated back to their normalized form where the map knows them,
                    // so the names in Parameters match those in aQuery.Statement.
                    string paramName = normalizedParamNamesToUserParamNamesMap.ContainsKey(param.Name) ? normalizedParamNamesToUserParamNamesMap[param.Name] : param.Name;
                    parameters += paramName + "|" + param.Value;
                }
                aQuery.Parameters = parameters;
                return;
            }

            // Vars ersetzen und reparsen
            for (int i = 0; i < ((ArrayList) aParamArray).Count; i++)
            {
                // Only entries without a value receive system values; entries the caller already
                // filled keep theirs.
                NativeSqlParam param = ((NativeSqlParam) aParamArray[i]);
                if (string.IsNullOrEmpty(param.Value))
                {
                    InitSystemVariable(param, aBaseRef, aMasterRef);
                }
            }

            // Ersetze Variablen
            var replacedParamNames = new HashSet<string>();
            // Each name is replaced once. The first entry for a name decides, and a later entry
            // with the same name is skipped even when the first one had no value.
            for(int i = 0; i < ((ArrayList)aParamArray).Count; i++)
            {
                NativeSqlParam param = ((NativeSqlParam)aParamArray[i]);
                if (normalizedParamNamesToUserParamNamesMap.ContainsKey(param.Name))
                {
                    param.Name = normalizedParamNamesToUserParamNamesMap[param.Name];
                }

                if (replacedParamNames.Contains(param.Name))
                {
                    continue;
                }

                // An entry left without a value, such as an unknown name or @CURRENT_MANDATE with
                // a zero mask, is marked done without replacing, so its placeholder stays in the
                // text.
                if (!string.IsNullOrWhiteSpace(param.Value))
                {
                    replacedParamNames.Add(param.Name);
                    SqlText = SqlText.SafeReplaceMsSql(param.Name, param.Value, true).SafeReplaceOracle(param.Name, param.Value, true);
                }
                else
                {
                    replacedParamNames.Add(param.Name);
                }
            }

            // The substituted text is parsed again; errors throw as in Parse, without the debug
            // logging.
            sqlParser.sqltext = SqlText;
            int iResult = sqlParser.parse();

            if (iResult != 0)
            {
                string s = sqlParser.Errormessage;
                if (iResult == -1)
                {
                    throw new AlfaCoreException(Tr.Translate("SQL parser fatal error") + ": " + s);
                }
                throw new AlfaCoreException(s);
            }

            // Only the first statement is rewritten further.
            TCustomSqlStatement stmt = (TCustomSqlStatement) sqlParser.sqlstatements[0];

            // Remove runs only while '@' or ':' is still in the text; any colon, as in a time
            // literal '12:00', also triggers it.
            if (SqlText.Contains("@") || SqlText.Contains(":"))
            {
                SqlText = Remove(stmt);
            }
            aQuery.Statement = SqlText;
            LogHelper.WriteInfo(LogSubjects.Query, $"NativeSqlParser.SetVars : {Environment.NewLine}" +
                       $"Original SQL :{Environment.NewLine}{SqlText.PrettyPrint()}");
        }

        private static string ConvertParamNameToOracle(string sqlParamName)
        {
            var resultParamName = sqlParamName;
            if (sqlParamName.StartsWith("@"))
                resultParamName = ":" + sqlParamName.Substring(1);
            return resultParamName;
        }

        /// <summary>
        /// Turns a value into a SQL string literal by doubling each apostrophe, e.g. O'Brien
        /// becomes 'O''Brien'; null gives ''.
        /// </summary>
        private static string QuoteSqlLiteral(object aValue)
        {
            string text = aValue?.ToString() ?? string.Empty;
            return "'" + text.Replace("'", "''") + "'";
        }
        #endregion

        /// <summary>
        /// Checks that Remove turns originalSql into modifiedSql, comparing both after PrettyPrint
        /// with an ordinal comparison. The internal constructor already rewrites the text once. The
        /// text is then run through Parse, reparsed from the original, and Remove runs on the first
        /// statement. A parse error or any exception returns false, and the exception message is
        /// logged.
        /// </summary>
        public static bool TestRemove(string originalSql, string modifiedSql)
        {
            NativeSqlParser testParser = new NativeSqlParser(originalSql, EDbVendor.dbvmssql);

            try
            {
                testParser.Parse(originalSql);

                testParser.GetParams();

                testParser.TSqlParser.sqltext = originalSql;

                int iResult = testParser.TSqlParser.parse();
                if (iResult != 0)
                {
                    return false;
                }

                TCustomSqlStatement stmt = (TCustomSqlStatement) testParser.TSqlParser.sqlstatements[0];
                string newSql = testParser.Remove(stmt).PrettyPrint();
                string expectedSql = modifiedSql.PrettyPrint();

                if (string.Compare(newSql, expectedSql, StringComparison.Ordinal) == 0)
                {
                    return true;
                }
                return false;
            }
            catch(Exception ex)
            {
                string s = ex.Message;
                LogHelper.WriteDebug(LogSubjects.None, s);
                return false;
            }
        }

        /// <summary>
        /// Ninitialisiert Variablen enstprechend des Mandats und des Profils
        /// </summary>
        /// <param name="aVar"></param>
        private void InitSystemVariable(NativeSqlParam aVar, AlfaReference aBaseRef, AlfaReference aMasterRef)
        {
            // Sets Value from the current context for the reserved names, in either prefix form;
            // the match is exact and case-sensitive, and any other name keeps its empty Value.
            // Inside a procedure call, values are raw; otherwise most are wrapped by
            // QuoteSqlLiteral. The mandate mask, culture, date SQL and workspace string are
            // inserted as produced whatever the statement type, apart from the date trim below.
            bool isSP = IsStoredProcedure(SqlText).Item1;
            switch (aVar.Name)
            {
                case "@BASE":
                case ":BASE":
                    // An empty reference leaves Value empty, so SetVars does not replace the
                    // placeholder.
                    if (!aBaseRef.IsEmpty)
                    {
                        if (isSP)
                            aVar.Value = aBaseRef.ToString();
                        else
                            aVar.Value = QuoteSqlLiteral(aBaseRef);
                    }
                    break;
                case "@MASTEROBJECT":
                case ":MASTEROBJECT":
                    if (!aMasterRef.IsEmpty)
                    {
                        if (isSP)
                            aVar.Value = aMasterRef.ToString();
                        else
                            aVar.Value = QuoteSqlLiteral(aMasterRef);
                    }
                    break;
                case "@CURRENT_USER":
                case ":CURRENT_USER":
                    if (isSP)
                        aVar.Value = ms.User.Reference.ToString();
                    else
                        aVar.Value = QuoteSqlLiteral(ms.User.Reference);
                    break;
                case "@CURRENT_PROFILE":
                case ":CURRENT_PROFILE":
                    if (isSP)
                        aVar.Value = ms.User.CurrentProfile.Reference.ToString();
                    else
                        aVar.Value = QuoteSqlLiteral(ms.User.CurrentProfile.Reference);
                    break;
                case "@CURRENT_MANDATE":
                case ":CURRENT_MANDATE":
                    // A zero mask leaves Value empty; a non-zero mask is written as its plain
                    // number.
                    if (ms.Context.UserMandateMask != 0)
                    {
                        aVar.Value = ms.Context.UserMandateMask.ToString();
                    }
                    break;
                case "@CURRENT_CULTURE":
                case ":CURRENT_CULTURE":
                    aVar.Value = ms.DataCulture.ToString();
                    break;
                case "@ALFA_SERVER_URL":
                case ":ALFA_SERVER_URL":
                    aVar.Value = isSP ? ms.GetWebServer() : QuoteSqlLiteral(ms.GetWebServer());
                    break;
                case "@ALFA_REST_URL":
                case ":ALFA_REST_URL":
                    aVar.Value = isSP ? ms.GetRestServer() : QuoteSqlLiteral(ms.GetRestServer());
                    break;
                case "@TODAY":
                case ":TODAY":
                    aVar.Value =
                        AlfaSql.GetDateSql(DateTime.Today, ms.DatabaseDriver);
                    // For procedure parameters the date SQL loses its surrounding apostrophes;
                    // Trim removes all leading and trailing apostrophes.
                    if (isSP)
                        aVar.Value = aVar.Value.Trim('\'');
                    break;
                case "@ALIASNAME":
                case ":ALIASNAME":
                    aVar.Value = isSP ? ms.Alias.Name : QuoteSqlLiteral(ms.Alias.Name);
                    break;
                case "@ALIASCAPTION":
                case ":ALIASCAPTION":
                    aVar.Value = isSP ? ms.Alias.SolutionCaption : QuoteSqlLiteral(ms.Alias.SolutionCaption);
                    break;
                case "@CURRENT_THEME":
                case ":CURRENT_THEME":
                    UITheme currentTheme = ms.User.GetCurrentUITheme(ms);
                    if (currentTheme != null && !string.IsNullOrWhiteSpace(currentTheme.Name))
                    {
                        aVar.Value = isSP ? currentTheme.Name : QuoteSqlLiteral(currentTheme.Name);
                    }
                    break;
                case "@WORKSPACES":
                case ":WORKSPACES":
                    // The workspace string is used as produced, without QuoteSqlLiteral, and only
                    // when it is not blank.
                    string workspaceString = ms.LicenseManager.ProductScopeManager.WorkspacesToSQLString;
                    if (!string.IsNullOrWhiteSpace(workspaceString))
                    {
                        aVar.Value = workspaceString;
                    }
                    break;
            }
        }

        /// <summary>
        /// Ninitialisiert Variablen enstprechend des Mandats und des Profils
        /// </summary>
        /// <param name="aVar"></param>
        private void InitSystemVariableFromValue(NativeSqlParam aVar, AlfaReference aBaseRef, AlfaReference aMasterRef)
        {
            // Resolves the same names as InitSystemVariable, but keyed on the entry's Value, so
            // "@p=@CURRENT_USER" replaces "@CURRENT_USER" in Value with the resolved text. A value
            // that is not listed stays as the parameter name text. Here the server URL comes from
            // ServerOptions.WebServer, and ALFA_REST_URL has no case, so that value is left
            // unchanged.
            bool isSP = IsStoredProcedure(SqlText).Item1;
            switch (aVar.Value)
            {
                case "@BASE":
                case ":BASE":
                    if (!aBaseRef.IsEmpty)
                    {
                        if (isSP)
                            aVar.Value = aBaseRef.ToString();
                        else
                            aVar.Value = QuoteSqlLiteral(aBaseRef);
                    }
                    break;
                case "@MASTEROBJECT":
                case ":MASTEROBJECT":
                    if (!aMasterRef.IsEmpty)
                    {
                        if (isSP)
                            aVar.Value = aMasterRef.ToString();
                        else
                            aVar.Value = QuoteSqlLiteral(aMasterRef);
                    }
                    break;
                case "@CURRENT_USER":
                case ":CURRENT_USER":
                    if (isSP)
                        aVar.Value = ms.User.Reference.ToString();
                    else
                        aVar.Value = QuoteSqlLiteral(ms.User.Reference);
                    break;
                case "@CURRENT_PROFILE":
                case ":CURRENT_PROFILE":
                    if (isSP)
                        aVar.Value = ms.User.CurrentProfile.Reference.ToString();
                    else
                        aVar.Value = QuoteSqlLiteral(ms.User.CurrentProfile.Reference);
                    break;
                case "@CURRENT_MANDATE":
                case ":CURRENT_MANDATE":
                    if (ms.Context.UserMandateMask != 0)
                    {
                        aVar.Value = ms.Context.UserMandateMask.ToString();
                    }
                    break;
                case "@CURRENT_CULTURE":
                case ":CURRENT_CULTURE":
                    aVar.Value = ms.DataCulture.ToString();
                    break;
                case "@ALFA_SERVER_URL":
                case ":ALFA_SERVER_URL":
                    aVar.Value = isSP ? ms.Alias.ServerOptions.WebServer : QuoteSqlLiteral(ms.Alias.ServerOptions.WebServer);
                    break;
                case "@TODAY":
                case ":TODAY":
                    aVar.Value =
                        AlfaSql.GetDateSql(DateTime.Today, ms.DatabaseDriver);
                    if (isSP)
                        aVar.Value = aVar.Value.Trim('\'');
                    break;
                case "@ALIASNAME":
                case ":ALIASNAME":
                    aVar.Value = isSP ? ms.Alias.Name : QuoteSqlLiteral(ms.Alias.Name);
                    break;
                case "@ALIASCAPTION":
                case ":ALIASCAPTION":
                    aVar.Value = isSP ? ms.Alias.SolutionCaption : QuoteSqlLiteral(ms.Alias.SolutionCaption);
                    break;
                case "@CURRENT_THEME":
                case ":CURRENT_THEME":
                    UITheme currentTheme = ms.User.GetCurrentUITheme(ms);
                    if (currentTheme != null && !string.IsNullOrWhiteSpace(currentTheme.Name))
                    {
                        aVar.Value = isSP ? currentTheme.Name : QuoteSqlLiteral(currentTheme.Name);
                    }
                    break;
                case "@WORKSPACES":
                case ":WORKSPACES":
                    string workspaceString = ms.LicenseManager.ProductScopeManager.WorkspacesToSQLString;
                    if (!string.IsNullOrWhiteSpace(workspaceString))
                    {
                        aVar.Value = workspaceString;
                    }
                    break;
            }
        }

        /// <summary>
        /// Setzen des Teilstatements ROWNUM &lt; xx am Ende der Abfrage.
        /// </summary>
        /// <param name="aSql">Abfrage die zu limitieren ist.</param>
        /// <param name="aLimit">Limitierung, die zu setzen ist.</param>
        /// <returns></returns>
        public string SetLimit(string aSql, int aLimit)
        {
            // Parses aSql with a fresh parser and adds "ROWNUM < limit + 1" to the first
            // statement, ANDed to an existing WHERE or added as a new WHERE; for aLimit 10 the
            // condition is "ROWNUM < 11". If parsing fails, aSql is returned unchanged.
            var localParser = new TGSqlParser(GetDbVendor());
            localParser.sqltext = aSql;

            if (localParser.parse() == 0)
            {
                TCustomSqlStatement query = (TCustomSqlStatement) localParser.sqlstatements[0];
                var whereClause = query.WhereClause;
                if (whereClause != null)
                {
                    whereClause.Condition.addANDCondition("ROWNUM < " + (aLimit + 1));
                }
                else
                {
                    query.addWhereClause("ROWNUM < " + (aLimit + 1));
                }

                return query.String;
            }

            return aSql;
        }

        private static readonly Regex RegexNoCommentsBlockSingleLine = new Regex(@"^/\*(.*?)\*/", RegexOptions.Multiline);
        /// <summary>
        /// A whole line that starts with "--".
        /// </summary>
        private static readonly Regex RegexNoCommentsDashSingleLine = new Regex(@"^--.*$?", RegexOptions.Multiline);
        private static readonly Regex RegexNoCommentsMultiLine = new Regex(@"/\*([^\*/])*\*/", RegexOptions.Multiline);

        private static readonly char[] PrefixOrSuffixNoOpChars = {'\r','\n',';'};
        /// <summary>
        /// Trims line breaks and ';' from both ends, then whitespace. Example: ";\r\nUPDATE x;"
        /// gives "UPDATE x", but "\n ;UPDATE" gives ";UPDATE" because the space stops the first
        /// trim.
        /// </summary>
        private static string CleanNoops(string aSql)
        {
            return aSql.Trim(PrefixOrSuffixNoOpChars).Trim();
        }

        /// <summary>
        /// Returns false for null, blank or "DEFAULT" text in any case, and true for any procedure
        /// call. Otherwise the statement part from DeconstructStatementAndInstructions is
        /// comment-stripped and parsed by TSql160Parser with quoted identifiers on, and any parse
        /// error gives false. A true result requires at least one statement, with every statement
        /// in every batch being exactly a SelectStatement.
        /// </summary>
        public static bool IsSelectStatement(string aQueryText, AlfaModelSource ms = null, List<string> invalidQueryParts = null)
        {
            if (string.IsNullOrEmpty(aQueryText) ||
                string.IsNullOrWhiteSpace(aQueryText) ||
                string.Compare(aQueryText.ToUpperInvariant(), "DEFAULT", StringComparison.Ordinal) == 0)
            {
                return false;
            }

            if (IsStoredProcedure(aQueryText).Item1)
            {
                return true;
            }
            (var aQuerySubText, _) = AlfaNativeSql.DeconstructStatementAndInstructions(aQueryText);
            var transactSqlQueryText = RemoveLeadingComments(aQuerySubText);

            LogHelper.WriteDebug(LogSubjects.Query, "<============= NativeSqlParser.IsSelectStatement =============>");
            LogHelper.WriteDebug(LogSubjects.Query, "NativeSqlParser.IsSelectStatement, SQL original:" +
                                                         Environment.NewLine + transactSqlQueryText.PrettyPrint());

            Stopwatch stopwatch = new Stopwatch();

            try
            {
                stopwatch.Start();
                TSql160Parser parser = new TSql160Parser(true);

                StringReader queryTextReader = new StringReader(transactSqlQueryText);
                TSqlFragment fragment = parser.Parse(queryTextReader, out var errors);

                if (errors.Count > 0)
                {
                    foreach (var parseError in errors)
                    {
                        LogHelper.WriteDebug(LogSubjects.Query, $"NativeSqlParser.IsSelectStatement,TSqlParser error in line {parseError.Line}\t{parseError.Message}");
                    }
                    return false;
                }

                bool result = false;

                if (fragment is TSqlScript script)
                {
                    foreach (TSqlBatch batch in script.Batches)
                    {
                        foreach (var statement in batch.Statements)
                        {
                            // This tests exact type equality, so types derived from
                            // SelectStatement count as non-select and return false.
                            if (statement.GetType() == typeof(SelectStatement))
                            {
                                result = true;

                                // When the caller lists "INSERT" as invalid, a statement whose
                                // token stream starts with an INSERT token is rejected.
                                if (invalidQueryParts != null && statement.ScriptTokenStream != null)
                                {
                                    if (invalidQueryParts.Contains(TSqlTokenType.Insert.ToString().ToUpper()) &&
                                        statement.ScriptTokenStream.Count > 0)
                                    {
                                        if (statement.ScriptTokenStream[0].TokenType == TSqlTokenType.Insert)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }

                    return result;
                }
            }
            finally
            {
                // The finally block logs the elapsed time on every exit, early returns included.
                stopwatch.Stop();
                LogHelper.WriteDebug(LogSubjects.Query, $"NativeSqlParser.IsSelectStatement,TSqlParser elapsed: {stopwatch.Elapsed}");
            }

            return false;
        }

        /// <summary>
        /// Prefix check after stripping comments and no-op characters; the space after the keyword
        /// is part of the match.
        /// </summary>
        public static bool IsUpdateStatement(string aQueryText)
        {
            aQueryText = RemoveLeadingComments(aQueryText);
            aQueryText = CleanNoops(aQueryText);
            return aQueryText.StartsWith("UPDATE ", StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsDeleteStatement(string aQueryText)
        {
            aQueryText = RemoveLeadingComments(aQueryText);
            aQueryText = CleanNoops(aQueryText);
            return aQueryText.StartsWith("DELETE ", StringComparison.InvariantCultureIgnoreCase);
        }


        /// <summary>
        /// Matches the keywords as bare prefixes, with no trailing space required, unlike the
        /// update and delete checks.
        /// </summary>
        public static bool IsDDLStatement(string aQueryText)
        {
            aQueryText = RemoveLeadingComments(aQueryText);
            aQueryText = CleanNoops(aQueryText);
            return aQueryText.StartsWith("CREATE", StringComparison.InvariantCultureIgnoreCase) ||
                   aQueryText.StartsWith("DROP", StringComparison.InvariantCultureIgnoreCase) ||
                   aQueryText.StartsWith("ALTER", StringComparison.InvariantCultureIgnoreCase) ||
                   aQueryText.StartsWith("TRUNCATE", StringComparison.InvariantCultureIgnoreCase) ||
                   aQueryText.StartsWith("COMMENT", StringComparison.InvariantCultureIgnoreCase) ||
                   aQueryText.StartsWith("RENAME", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Both special prefixes give Briritor, and any text starting with "exec" gives Sql. The
        /// check runs after trimming, comment stripping and CleanNoops, and ignores case, so a
        /// leading ';' or line break does not prevent a match.
        /// </summary>
        public static (bool isStoredProcedure, StoredProcedureType storedProcedureType) IsStoredProcedure(string aQueryText)
        {
            aQueryText = aQueryText.Trim(new []{'\r','\n' }).Trim();
            aQueryText = RemoveLeadingComments(aQueryText);
            aQueryText = CleanNoops(aQueryText);
            if (aQueryText.StartsWith(StoredProcedure, StringComparison.InvariantCultureIgnoreCase))
            {
                return (true, StoredProcedureType.Briritor);
            }
            if (aQueryText.StartsWith(SelectStoredProcedure, StringComparison.InvariantCultureIgnoreCase))
            {
                return (true, StoredProcedureType.Briritor);
            }
            if (aQueryText.StartsWith("exec", StringComparison.InvariantCultureIgnoreCase) ||
                aQueryText.StartsWith("execute", StringComparison.InvariantCultureIgnoreCase))
            {
                return (true, StoredProcedureType.Sql);
            }
            return (false, StoredProcedureType.Unknown);
        }

        /// <summary>
        /// Removes one pair of outer parentheses and recurses while the result is still wrapped,
        /// e.g. "((select 1))" gives "select 1". It checks only the first and last characters.
        /// </summary>
        private string removeQuote(string sql)
        {
            if (sql.StartsWith("(", StringComparison.Ordinal) && sql.EndsWith(")", StringComparison.Ordinal))
            {
                sql = sql.Substring(1, sql.Length - 1 - 1).Trim();
            }
            if (sql.StartsWith("(", StringComparison.Ordinal) && sql.EndsWith(")", StringComparison.Ordinal))
            {
                return removeQuote(sql);
            }
            return sql;
        }

        /// <summary>
        /// Rewrites a nested statement through Remove and stores the result in query.String only
        /// when the text changed. Remove in turn calls back here for deeper statements, so the
        /// recursion follows the nesting.
        /// </summary>
        private void GetParserString(TCustomSqlStatement query)
        {
            string originalQueryString = query.ToScript();
            if (originalQueryString == null)
            {
                return;
            }

            string cleanQueryString = Remove(query);
            if (cleanQueryString != null && !originalQueryString.Equals(cleanQueryString))
            {
                query.String = cleanQueryString;
            }
        }

        /// <summary>
        /// Entfernen der Dinger
        /// </summary>
        internal string Remove(TCustomSqlStatement stat)
        {
            // Nested statements are rewritten first: subqueries in the select list, CTE bodies,
            // set-operator branches, child statements, RETURNING subqueries, and tables in FROM
            // and JOIN, with table functions and ON conditions handed to ExpressionChecker. The
            // WHERE and HAVING conditions of this statement are checked after that, and the
            // statement's script is returned.
            if (stat.ResultColumnList != null)
            {
                for (int i = 0; i < stat.ResultColumnList.size(); i++)
                {
                    TCustomSqlStatement st = stat.ResultColumnList.getResultColumn(i).Expr?.SubQuery;
                    if (st != null)
                    {
                        TCustomSqlStatement sst = st;
                        GetParserString(sst);
                    }
                }
            }

            if (stat.CteList != null)
            {
                for (int i = 0; i < stat.CteList.size(); i++)
                {
                    TCTE Cte = stat.CteList.getCTE(i);
                    if (Cte.Subquery != null)
                    {
                        GetParserString(Cte.Subquery);
                    }

                    if (Cte.InsertStmt != null)
                    {
                        GetParserString(Cte.InsertStmt);
                    }

                    if (Cte.UpdateStmt != null)
                    {
                        GetParserString(Cte.UpdateStmt);
                    }

                    if (Cte.PreparableStmt != null)
                    {
                        GetParserString(Cte.PreparableStmt);
                    }

                    if (Cte.DeleteStmt != null)
                    {
                        GetParserString(Cte.DeleteStmt);
                    }
                }
            }

            TSelectSqlStatement unionStatement = stat as TSelectSqlStatement;
            // A set-operator statement returns right after its two branches are rewritten, so the
            // steps below do not run for the combined statement.
            if (unionStatement != null && unionStatement.SetOperator != ESetOperatorType.none)
            {
                TSelectSqlStatement sss = unionStatement;
                GetParserString(sss.LeftStmt);
                GetParserString(sss.RightStmt);
                return sss.ToScript();
            }

            if (stat.Statements != null)
            {
                if (stat.Statements.size() > 0)
                {
                    for (int i = 0; i < stat.Statements.size(); i++)
                    {
                        GetParserString(stat.Statements.get(i));
                    }
                }
            }

            if (stat.ReturningClause != null)
            {
                if (stat.ReturningClause.ColumnValueList != null)
                {
                    for (int i = 0; i < stat.ReturningClause.ColumnValueList.size(); i++)
                    {
                        if (stat.ReturningClause.ColumnValueList.getExpression(i).SubQuery != null)
                        {
                            GetParserString(stat.ReturningClause.ColumnValueList.getExpression(i).SubQuery);
                        }
                    }
                }

                if (stat.ReturningClause.VariableList != null)
                {
                    for (int i = 0; i < stat.ReturningClause.VariableList.size(); i++)
                    {
                        if (stat.ReturningClause.VariableList.getExpression(i).SubQuery != null)
                        {
                            GetParserString(stat.ReturningClause.VariableList.getExpression(i).SubQuery);
                        }
                    }
                }
            }

            if (stat is TSelectSqlStatement tSelectStmt)
            {
                TTableList tables = tSelectStmt.tables;
                for (int i = 0; i < tables.size(); i++)
                {
                    TTable table = tables.getTable(i);
                    if (table.Subquery != null)
                    {
                        GetParserString(table.Subquery);
                    }

                    if (table.FuncCall != null)
                    {
                        new ExpressionChecker(this).checkFunctionCall(table.FuncCall);
                    }
                }
            }

            if (stat is TSelectSqlStatement tSelectStmt2)
            {
                TJoinList joins = tSelectStmt2.joins;
                for (int i = 0; i < joins.size(); i++)
                {
                    TJoin join = joins.getJoin(i);
                    for (int j = 0; j < join.JoinItems.size(); j++)
                    {
                        TJoinItem joinItem = join.JoinItems.getJoinItem(j);
                        if (joinItem.Table != null)
                        {
                            if (joinItem.Table.Subquery != null)
                            {
                                GetParserString(joinItem.Table.Subquery);
                            }

                            if (joinItem.Table.FuncCall != null)
                            {
                                new ExpressionChecker(this).checkFunctionCall(joinItem.Table.FuncCall);
                            }
                        }

                        if (joinItem.OnCondition != null)
                        {
                            new ExpressionChecker(this).checkExpression(joinItem.OnCondition);
                        }
                    }
                }
            }

            if (stat is TSelectSqlStatement tSelectStmt3)
            {
                for (int i = 0; i < tSelectStmt3.ResultColumnList.size(); i++)
                {
                    TExpression expr = tSelectStmt3.ResultColumnList.getResultColumn(i).Expr;
                    if (expr != null && expr.ExpressionType == EExpressionType.subquery_t)
                    {
                        GetParserString(expr.SubQuery);
                    }
                }
            }

            // where Clause
            if (stat.WhereClause?.Condition != null)
            {
                // The condition is reparsed from its script into a separate expression, checked,
                // and parsed back into the WHERE clause. If reparsing fails, a new parser built
                // through the internal constructor rewrites the whole statement text, and its
                // SqlText is returned.
                if (stat.WhereClause.Condition.ToScript().Trim().Length > 0)
                {
                    TExpression stmtExp = stat.Gsqlparser.parseExpression(
                        stat.WhereClause.Condition.ToScript());
                    if (stmtExp == null || stmtExp.ToString() == null)
                    {
                        NativeSqlParser parser = new NativeSqlParser(stat.ToString(), stat.dbvendor);
                        return parser.SqlText;
                    }
                    stat.ToScript();
                    conditionBuffer.Remove(0, conditionBuffer.Length);

                    new ExpressionChecker(this).checkExpression(stmtExp);
                    stat.WhereClause.Condition = stat.Gsqlparser.parseExpression(
                        stmtExp.ToScript());
                }
            }

            // have clause
            if (stat is TSelectSqlStatement tSelectStmt4)
            {
                if (tSelectStmt4.GroupByClause?.HavingClause != null)
                {
                    TExpression stmtExp = tSelectStmt4.GroupByClause.HavingClause;
                    if (stmtExp == null)
                    {
                        NativeSqlParser parser = new NativeSqlParser(tSelectStmt4.ToScript(), stat.dbvendor);
                        return parser.SqlText;
                    }
                    string oldString = tSelectStmt4.ToScript();
                    conditionBuffer.Remove(0, conditionBuffer.Length);

                    new ExpressionChecker(this).checkExpression(stmtExp);
                    string currentString = tSelectStmt4.ToScript();
                    // When the check changed the statement and left the HAVING text empty, the
                    // whole GroupByClause is dropped, GROUP BY list included.
                    if (!oldString.Equals(currentString) && stmtExp.ToScript().Trim().Length == 0)
                    {
                        tSelectStmt4.GroupByClause = null;
                    }
                }
            }

            return stat.ToScript();
        }

        /// <summary>
        /// Parses sqlParser.sqltext and stores the first statement's rewritten script in sqlText;
        /// the internal constructor uses it. Parse errors are logged, not thrown.
        /// </summary>
        internal void Remove()
        {
            if (sqlParser.parse() == 0)
            {
                TCustomSqlStatement stmt = sqlParser.sqlstatements.get(0);
                GetParserString(stmt);
                sqlText = stmt.ToScript();
            }
            else
            {
                LogHelper.WriteError(LogSubjects.Query, sqlParser.Errormessage);
            }
        }

        /// <summary>
        /// Only drops the parser reference; later calls on this instance that use sqlParser will
        /// find it null.
        /// </summary>
        public void Dispose()
        {
            sqlParser = null;
        }

        public void GetSelectColumns()
        {
        }

        /// <summary>
        /// Rewrites parameter prefixes of the other dialect into the vendor's own, one character at
        /// a time, so the text keeps its length and token offsets stay valid. It also records each
        /// parameter name found, keyed case-insensitively by normalized name, with the original
        /// spelling as the value.
        /// </summary>
        private class SqlDialectNormalizer
        {
            private readonly TGSqlParser _sqlParser;

            /// <summary>
            /// A failure creating the parser is logged, leaving _sqlParser null.
            /// </summary>
            internal SqlDialectNormalizer(EDbVendor aDbVendor)
            {
                try
                {
                    _sqlParser = new TGSqlParser(aDbVendor);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(LogSubjects.Query, ex.Message, ex);
                }
            }

            internal string NormalizedSqlText { get; private set; }

            internal Dictionary<string, string> ParameterNames { get; private set; }

            internal string GetNormalizedParameterName(string anOriginalName)
            {
                return (_sqlParser.DbVendor == EDbVendor.dbvmssql ? "@" : ":") + anOriginalName.Substring(1);
            }

            /// <summary>
            /// Tokenizes only, without a full parse. Oracle treats bind variables as native and '@'
            /// as foreign; any other vendor treats sql variables as native and ':' as foreign.
            /// </summary>
            internal void PrepareSqlTextForParsing(string anOriginalText)
            {
                _sqlParser.sqltext = anOriginalText;
                _sqlParser.tokenizeSqltext();

                ETokenType parameterTokenType;
                ETokenType prefixTokenType;
                char prefix;
                if (_sqlParser.DbVendor == EDbVendor.dbvoracle)
                {
                    parameterTokenType = ETokenType.ttbindvar;
                    prefixTokenType = ETokenType.ttatsign;
                    prefix = ':';
                }
                else
                {
                    parameterTokenType = ETokenType.ttsqlvar;
                    prefixTokenType = ETokenType.ttcolon;
                    prefix = '@';
                }

                char[] normalizedChars = _sqlParser.sqltext.ToCharArray();
                var parameterNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                TSourceTokenList tokens = _sqlParser.sourcetokenlist;
                while (tokens.hasNext())
                {
                    TSourceToken token = tokens.next();
                    // Native parameters map to themselves, and the first occurrence of a name,
                    // ignoring case, wins.
                    if (token.tokentype == parameterTokenType)
                    {
                        string name = token.String;
                        if (!parameterNames.ContainsKey(name))
                        {
                            parameterNames.Add(name, name);
                        }
                    }
                    else if (token.tokentype == prefixTokenType && tokens.hasNext())
                    {
                        // The token after a foreign prefix is consumed here, so it is never
                        // examined as a token of its own; only a keyword or identifier is recorded
                        // as a parameter name.
                        TSourceToken nameToken = tokens.next();
                        if (nameToken.tokentype == ETokenType.ttkeyword || nameToken.tokentype == ETokenType.ttidentifier)
                        {
                            string originalName = token.String + nameToken.String;
                            string normalizedName = GetNormalizedParameterName(originalName);
                            if (!parameterNames.ContainsKey(normalizedName))
                            {
                                parameterNames.Add(normalizedName, originalName);
                            }
                        }
                        // The prefix character is overwritten at its offset whenever a token
                        // follows it, whether or not a name was recorded.
                        normalizedChars[token.offset] = prefix;
                    }
                }

                NormalizedSqlText = new string(normalizedChars);
                ParameterNames = parameterNames;
            }
        }
    }
}
