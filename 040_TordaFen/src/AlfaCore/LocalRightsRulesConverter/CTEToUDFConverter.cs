using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using gudusoft.gsqlparser;
using gudusoft.gsqlparser.nodes;
using gudusoft.gsqlparser.stmt;
using AlfaCore.SQLColumnsFinder;

namespace AlfaCore.LocalRightsRulesConverter
{
	/// <summary>
	/// Turns the CTEs of a single SELECT into table-valued functions and rewrites the query to call
	/// them. One instance serves one conversion, so its state is never shared between queries.
	/// </summary>
	public class CTEToUDFConverter
	{
		/// <summary>
		/// UdfParameterNames keeps the order of the function's declared parameters, so callers must
		/// pass arguments in that same order.
		/// </summary>
		public record UDFDetails(string UDFName, string CreationText, IEnumerable<string> UdfParameterNames);

		public class ConversionResult
		{
			/// <summary>
			/// Flag indicating if CTE to UDF conversion was successful. If <see langword="false"/> all the other properties are set to <see langword="null"/>
			/// </summary>
			public bool IsSuccessful { get; set; }

			/// <summary>
			/// Final resulting query without CTEs. Instead, UDFs are used. <br />
			/// Simple example: <br />
			/// <c>Select USERS.Name, Func_UPPER(USERS.Name)</c> is converted to <c>Select USERS.Name, Func_UPPER(USERS.Name)</c> <br />
			/// where <c>Func_UPPER</c> is the Name of the <see cref="UDFDetails.UDFName"/>.
			/// </summary>
			public string FinalSQLQuery { get; set; }

			/// <summary>
			/// List of deatils of User Defined Functions created.
			/// </summary>
			public IList<UDFDetails> UDFList { get; set; }

			/// <summary>
			/// Error message in case of failed conversion, IsSuccessful shuld be <see langword="false"/>.
			/// </summary>
			public string ErrorMessage { get; set; }
		}

		/// <summary>
		/// The name of the table variable returned by every generated function. It is used both in
		/// the RETURNS clause and as the INSERT target, so the two always match.
		/// </summary>
		private const string RETVAL_VARIABLE_NAME = "@retval";

		private readonly string _udfNamePrefix;
		private readonly AlfaModelSource _ms;
		
		/// <summary>
		/// Private, so that every instance goes through the argument checks in ConvertCTEsIntoUDFs.
		/// </summary>
		private CTEToUDFConverter(string udfNamePrefix, AlfaModelSource ms)
		{
			this._udfNamePrefix = udfNamePrefix;
			this._ms = ms;
		}

		/// <summary>
		/// Converts CTEs into User Defined Functions in the MS SQL dialect.
		/// </summary>
		/// <param name="sqlText">SQL Query to be converted. All named parameters should start with '@' sign. Only SELECT queries are allowed.</param>
		/// <param name="ms">TorlafenModelSource</param>
		/// <param name="UDFNamePrefix">Prefix for the generated User Defined Functions. Prefix should not intersex with the system names.</param>
		/// <param name="cteParametersNamesThatPreventConversion"> If any of the CTEs detected in the <paramref name="sqlText"/> contain any of the values from the list as a parameter, the conversion process will stop.</param>
		/// <returns><see cref="ConversionResult"/> with the data about the conversion result.</returns>
		/// <exception cref="ArgumentException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		public static ConversionResult ConvertCTEsIntoUDFs(string sqlText, AlfaModelSource ms, string UDFNamePrefix, IEnumerable<string> cteParametersNamesThatPreventConversion)
		{
			// An empty prefix is rejected because generated function names could then collide with
			// existing database objects.
			ArgumentException.ThrowIfNullOrEmpty(sqlText);
			ArgumentException.ThrowIfNullOrEmpty(UDFNamePrefix);
			ArgumentNullException.ThrowIfNull(ms);

			CTEToUDFConverter converter = new CTEToUDFConverter(UDFNamePrefix, ms);
			return converter.ConvertImpl(sqlText, cteParametersNamesThatPreventConversion);
		}

		private ConversionResult ConvertImpl(string sqlText, IEnumerable<string> cteParametersNamesThatPreventConversion)
		{
			TGSqlParser parser = new TGSqlParser(EDbVendor.dbvmssql);
			parser.sqltext = sqlText;

			int ret = parser.parse();

			if (ret != 0)
			{
				return new ConversionResult
				{
					IsSuccessful = false,
					ErrorMessage = parser.Errormessage,
				};
			}
			// Only the first parsed statement is examined. Any statements after it are ignored and
			// are not part of the result.
			if (parser.sqlstatements[0] is not TSelectSqlStatement selectSqlStatement)
			{
				return new ConversionResult
				{
					IsSuccessful = false,
					ErrorMessage = Tr.Translate("SELECT Statement is not the first statement in the query"),
				};
			}

			// The replacer throws ConversionStoppedByInvalidCTEParameterException when a CTE uses
			// a stop-listed parameter. The catch below turns that into a failed result instead of
			// letting it propagate.
			var cteReplacer = new CommonTableExpressionReplacer(_udfNamePrefix, cteParametersNamesThatPreventConversion);

			try
			{
				// replace 'user-defined' CTEs
				if (selectSqlStatement.CteList is not null)
				{
					foreach (TCTE cte in selectSqlStatement.CteList)
					{
						// Every CTE is registered before any table is visited, so that references
						// to a CTE can be found even when they come before its position in the
						// list.
						cteReplacer.RegisterCTE(cte);
					}
				}

				// replace CTEs in SQL text
				SQLQueryTablesFinder.VisitTables(selectSqlStatement, cteReplacer.ProcessFoundTable);

				// Construct list of UDFs and UDF definitions
				UDFDetails[] udfList =
					cteReplacer.CTEs
					.Select(kvp => new UDFDetails(kvp.Value.FuncName, GetUDFCreationText(kvp.Key, kvp.Value), kvp.Value.Parameters.ToArray()))
					.ToArray();

				// The CTE list is cleared only after the function texts have been built, because
				// GetUDFCreationText still reads each CTE's subquery. Clearing it earlier would
				// produce function bodies without their source query.
				selectSqlStatement.CteList = null;

				return new ConversionResult
				{
					IsSuccessful = true,
					FinalSQLQuery = selectSqlStatement.ToScript(),
					UDFList = udfList
				};
			}
			catch (ConversionStoppedByInvalidCTEParameterException ex)
			{
				return new ConversionResult
				{
					IsSuccessful = false,
					ErrorMessage = ex.Message,
				};
			}
		}

		/// <summary>
		/// Builds a multi-statement table-valued function. The original CTE is kept as a WITH
		/// inside the body and its rows are copied into the returned table variable, so the
		/// subquery text can be used unchanged.
		/// </summary>
		private string GetUDFCreationText(string cteName, CommonTableExpressionReplacer.CTEData cteData)
		{
			// create the table-wariable function body:
			string resultColumnsList = string.Join(",", cteData.Results.Select(colInfo => colInfo.OutputName));
			return new StringBuilder(@"CREATE OR ALTER FUNCTION ").Append(cteData.FuncName).Append('(')
				.AppendJoin(",", cteData.Parameters.Select(pn => pn + " " + GetSQLDataTypeForVariable(pn)))
				.AppendLine(")")
				.Append("RETURNS ").Append(RETVAL_VARIABLE_NAME).AppendLine(" TABLE")
				.AppendLine("(")
				.AppendJoin(",", cteData.Results.Select(rn => rn.OutputName + " " + GetOutputColumnDataType(rn))).AppendLine()
				.AppendLine(")")
				.AppendLine("AS")
				.AppendLine("BEGIN")
				.Append("WITH ").Append(cteName).Append("(").Append(resultColumnsList).Append(")").Append(" AS ").AppendLine(cteData.Cte.Subquery.ToScript())
				.Append("INSERT ").AppendLine(RETVAL_VARIABLE_NAME)
				.Append("SELECT ").AppendJoin(",", cteData.Results.Select(colInfo => colInfo.OutputName)).AppendLine()
				.Append("FROM ").AppendLine(cteName)
				.AppendLine("RETURN")
				.AppendLine("END")
				.ToString(); // end of function
		}

		/// <summary>
		/// Known context variables get fixed SQL types. Any other parameter falls back to the Text
		/// type, so an unlisted numeric parameter is passed as text.
		/// </summary>
		private string GetSQLDataTypeForVariable(string varName)
		{
			// First handle TORLAFEN defined objects:
			switch (varName.ToUpperInvariant())
			{
				case "@MASTEROBJECT":
				case "@CURRENT_USER":
				case "@CURRENT_PROFILE":
					return _ms.DB.GetSqlDataTypeForReferenceProperty(true);

				case "@CURRENT_MANDATE":
				case "@CURRENT_CULTURE":
					return _ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Integer, isUnicode: true);

				case "@ALFA_SERVER_URL":
				case "@ALFA_REST_URL":
				case "@WORKSPACES":
					return _ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Text, isUnicode: true);

				case "@TODAY":
					return _ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Date, isUnicode: true);

				case "@CURRENT_THEME":
				case "@ALIASNAME":
					return _ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, 128, isUnicode: true);

				case "@ALIASCAPTION":
					return _ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, isUnicode: true);

				default:
					break;
			}

			return _ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Text, isUnicode: true);
		}

		/// <summary>
		/// Intrinsic class properties are checked first. After that the column is looked up on the
		/// class whose technical name matches the CTE's table. If either is unknown, the column
		/// type falls back to Text.
		/// </summary>
		private string GetOutputColumnDataType(CommonTableExpressionReplacer.ColumnInfo colInfo)
		{
			AlfaProperty prop = AlfaClass.GetClassIntrinsicProperty(colInfo.ColumnName);
			if (prop is null)
			{
				AlfaClass cls = _ms.FindClassByTechName(colInfo.TableName);
				prop = cls?.GetPropertyByTechName(colInfo.ColumnName);
				if (prop is null)
					return _ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Text, isUnicode: true);
			}

			return _ms.DB.GetSqlDataTypeForProperty(prop);
		}
	}
}
