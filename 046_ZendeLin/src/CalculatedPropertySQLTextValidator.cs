using AlfaCore;
using gudusoft.gsqlparser;
using gudusoft.gsqlparser.nodes;
using gudusoft.gsqlparser.stmt;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZendeLin
{
   /// <summary>
   /// Helper for validating the user-supplied SQL script for the calculated property. Use <see cref="ValidateSqlText"/> to validate the script.
   /// </summary>
   /// <remarks>
   /// The external SQL parser object is created on each validation, however it takes
   /// not more than 30ms (usually less) each time.
   /// </remarks>
   internal class CalculatedPropertySQLTextValidator
   {
      private const string REFSTR_COLUMN_NAME = "REFSTR";
      private const string VALUE_COLUMN_NAME = "VALUE";

      /// <summary>
      /// Validates the supplied script against the following criteria:
      /// <list type="bullet">
      ///   <item>SQL Parser produces one and only one SELECT statement</item>
      ///   <item>the SELECT statement must be free of parameters</item>
      ///   <item>the SELECT statement stores the data in two columns, where the first one is named <c>REFSTR</c> and the second one is named <c>Value</c> (note the case insensitive matching)</item>
      /// </list>
      /// </summary>
      public void ValidateSqlText(string sqlText)
      {
         ArgumentException.ThrowIfNullOrEmpty(sqlText);

         // The script is parsed with the Oracle grammar, so syntax of other dialects may fail to
         // parse.
         var sqlParser = new TGSqlParser(EDbVendor.dbvoracle);
         sqlParser.sqltext = sqlText;

         // Any nonzero result from parse is treated as a syntax error.
         if (sqlParser.parse() != 0)
         {
            throw new CalculatedPropertySQLTextValidationException(Tr.Translate("SQL script parsing error: ") + sqlParser.Errormessage);
         }

         if (sqlParser.sqlstatements.Count != 1)
         {
            throw new CalculatedPropertySQLTextValidationException(Tr.Translate("SQL script must contain one and only one statement."));
         }

         if (sqlParser.sqlstatements[0] is not TSelectSqlStatement selectStmt)
         {
            throw new CalculatedPropertySQLTextValidationException(Tr.Translate("Only SELECT statement is supported."));
         }

         // Only question-mark tokens are taken as parameters; named or colon-prefixed bind
         // variables are not checked here.
         if (selectStmt.sourcetokenlist.Cast<TSourceToken>().Any(tk => tk.tokentype == ETokenType.ttquestionMark))
         {
            throw new CalculatedPropertySQLTextValidationException(Tr.Translate($"SELECT statement must not contain parameters."));
         }

         //the result list of the statement is either in the supplied SELECT statement, or
         //in its left or right part if there's no result list but set operator is present (UNION, INTERSECT, etc.)

         var stack = new Stack<TSelectSqlStatement>();
         // The stack pops the left part before the right, so the first result list found is the
         // leftmost one, the one that names the columns of a set operation.
         stack.Push(selectStmt);
         TResultColumnList? resultList = null;
         while (stack.TryPop(out TSelectSqlStatement? stmt))
         {
            // A statement that has its own result list ends the search at once; its set-operator
            // parts are not looked at.
            if (stmt.ResultColumnList is not null)
            {
               resultList = stmt.ResultColumnList;
               break;
            }

            if (stmt.SetOperatorType != ESetOperatorType.none)
            {
               if (stmt.RightStmt is not null)
               {
                  stack.Push(stmt.RightStmt);
               }

               if (stmt.LeftStmt is not null)
               {
                  stack.Push(stmt.LeftStmt);
               }
            }
         }
         if (resultList is null)
         {
            throw new CalculatedPropertySQLTextValidationException(Tr.Translate($"No result list found in the statement."));
         }

         // More than two columns passes this check; only the first two are tested by name.
         if (resultList.Count < 2)
         {
            throw new CalculatedPropertySQLTextValidationException(Tr.Translate($"The result list must contain two columns."));
         }

         var refCol = GetResultColumnName(resultList.getResultColumn(0));
         // For example, "refstr" and "RefStr" both match.
         if (!REFSTR_COLUMN_NAME.Equals(refCol, StringComparison.InvariantCultureIgnoreCase))
         {
            throw new CalculatedPropertySQLTextValidationException(Tr.Translate("The first result column must be named REFSTR"));
         }

         var valueCol = GetResultColumnName(resultList.getResultColumn(1));
         if (!VALUE_COLUMN_NAME.Equals(valueCol, StringComparison.InvariantCultureIgnoreCase))
         {
            throw new CalculatedPropertySQLTextValidationException(Tr.Translate("The second result column must be named VALUE"));
         }
      }

      /// <summary>
      /// Returns the column name used in the supplied result column of the SELECT statement. If the result column is aliased, the alias gets returned,
      /// otherwise the column expression
      /// </summary>
      private string GetResultColumnName(TResultColumn col)
      {
         // An empty alias falls back to the column expression text, so a bare column such as
         // REFSTR, or t.REFSTR, is compared as written, prefix included.
         string colName = col.ColumnAlias;
         if (string.IsNullOrEmpty(colName))
         {
            colName = col.String;
         }
         return UnQuoteColumnName(colName);
      }


      /// <summary>
      /// Removes the enclosing double or single quotes or square brackets if found. Returns the name unchanged otherwise
      /// </summary>
      private string UnQuoteColumnName(string colName)
      {
         // Names of two characters or fewer are returned as they are, so a quoted empty name such
         // as "" is not stripped to an empty string.
         if (colName.Length <= 2)
         {
            return colName;
         }
         if ((colName[0] == '"' && colName[colName.Length - 1] == '"') ||
             (colName[0] == '\'' && colName[colName.Length - 1] == '\'') ||
             (colName[0] == '[' && colName[colName.Length - 1] == ']'))
         {
            // Removes exactly one leading and one trailing character, for example "VALUE" in
            // double quotes becomes VALUE.
            return colName[1..^1];
         }
         return colName;
      }
   }
}
