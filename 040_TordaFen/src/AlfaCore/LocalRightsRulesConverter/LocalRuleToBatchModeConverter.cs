using AlfaCore.RightsManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using gudusoft.gsqlparser.stmt;
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Logging;
using MibeNor.Factories;
using AlfaCore;
using gudusoft.gsqlparser.nodes;
using gudusoft.gsqlparser;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace AlfaCore.LocalRightsRulesConverter
{
	public class LocalRuleToBatchModeConverter
	{
		#region Constants
		private const string BASE_VAR_NAME = "@BASE";
		private const string OBJECTS_REFERENCES_LIST_PLACEHOLDER = "@BASES";
		/// <summary>
		/// Defines the list references placeholder in the final query. Final query might be used in the 'IN' statement with a references list argument.
		/// </summary>
		public static string ObjectsReferencesListPlaceholder => OBJECTS_REFERENCES_LIST_PLACEHOLDER; 
		/// <summary>
		/// Caps how many random aliases are tried. Each attempt is rejected only if the rule text
		/// already contains it, compared ignoring case.
		/// </summary>
		private const int TABLE_ALIAS_RETRIES = 1000;
		#endregion

		#region private fields
		private readonly AlfaModelSource _ms;
		private readonly ILogger _logger;

		/// <summary>
		/// If any of the parameters is declared with these names, conversion ot CTE-to-UDF will stop.
		/// </summary>
		private readonly string[] _parameterNamesConversionStopList = [BASE_VAR_NAME];
		#endregion
		public LocalRuleToBatchModeConverter(AlfaModelSource ms)
		{
			_ms = ms;
			_logger = _ms.ServiceProvider.GetRequiredService<IBriritorLoggerFactory>().CreateLogger<LocalRuleToBatchModeConverter>(LogSubjects.RightsRules);
		}

		/// <summary>
		/// Converts a local rights rule text to a 'batch mode' format, suitable for checking rights of multiple objects at once.
		/// <para>For example:</para>
		/// <example>
		/// <code>
		/// string classqeury = "SELECT REFSTR FROM CAR WHERE (@BASE.NAME IN ('ABC','CAR1') AND CAR.REFSTR=@BASE.REFSTR) AND 1=@BASE.ALIASNAME";
		/// string newQueryMask = _converter.ConvertLocalRule(classqeury, "d-127-39-276", true);
		/// will return
		/// SELECT REFSTR FROM CAR USERS_b8zg93m7sbj1e ;WHERE 
		/// EXISTS(SELECT USERS_b8zg93m7sbj1e.REFSTR FROM CAR USERS_b8zg93m7sbj1e WHERE (USERS_b8zg93m7sbj1e.NAME IN ('ABC','USERS1') AND CAR.REFSTR=USERS_b8zg93m7sbj1e.REFSTR) AND 1=USERS_b8zg93m7sbj1e.ALIASNAME)
		/// AND USERS_b8zg93m7sbj1e.REFSTR IN (@BASES)
		/// </code>
		/// </example>
		/// </summary>
		/// <param name="ruleText"></param>
		/// <param name="className"></param>
		/// <param name="bIsPositive"></param>
		/// <returns></returns>
		/// <exception cref="TordaFenException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentException"></exception>
		public string ConvertLocalRule(string ruleText, string className, bool bIsPositive)
		{
			ArgumentException.ThrowIfNullOrEmpty(ruleText);
			ArgumentException.ThrowIfNullOrEmpty(className);

			// Only the first part returned by ParseClassName is used as the class name.
			className = AlfaClass.ParseClassName(className).Item1;

			string tableName = _ms.FindClassByName(className)?.DBTableName;
			if (string.IsNullOrEmpty(tableName))
				throw new AlfaCoreException(string.Format(Tr.Translate("Table name is unknown for the class '{0}'"), className));

			TGSqlParser sqlParser = new TGSqlParser(EDbVendor.dbvmssql);
			sqlParser.sqltext = ruleText;
			int ret = sqlParser.parse();

			if (ret != 0)
				throw new RightsRuleCannotBeConvertedToBatchRuleException($"{Tr.Translate("Rule query is invalid: ")}{sqlParser.Errormessage}");

			string tableAliasStart = tableName + "_";
			string tableAlias = tableAliasStart;
			bool foundTableAliasWithNoConflicts = false;
			for (int i = 0; i < TABLE_ALIAS_RETRIES && !foundTableAliasWithNoConflicts; i++)
			{
				tableAlias = tableAliasStart + Base36Utility.CreateBase36Guid();
				// This is a plain substring test on the raw rule text. Any occurrence, including
				// one inside a string literal or a longer identifier, counts as a conflict.
				foundTableAliasWithNoConflicts = !ruleText.Contains(tableAlias, StringComparison.InvariantCultureIgnoreCase);
			}
			if (!foundTableAliasWithNoConflicts)
				throw new AlfaCoreException(string.Format(Tr.Translate("Unique table alias not found after {0} retries"), TABLE_ALIAS_RETRIES));

			string joinCondition = tableAlias + ".REFSTR";
			// The rewrite is done on tokens, so @BASE.NAME becomes alias.REFSTR.NAME. Matching
			// ignores case, and only SQL variable tokens are replaced, so text inside string
			// literals stays as it is.
			foreach (TSourceToken token in sqlParser.sourcetokenlist)
			{
				if (token.tokentype == ETokenType.ttsqlvariable)
				{
					if (BASE_VAR_NAME.Equals(token.String, StringComparison.InvariantCultureIgnoreCase))
					{
						token.astext = joinCondition;
					}
				}
			}

			// The rule becomes an EXISTS, or a NOT EXISTS for negative rules, correlated through
			// the alias. The result is limited to the references that replace the @BASES
			// placeholder.
			string newQueryMask = new StringBuilder("SELECT REFSTR FROM ").Append(tableName).Append(" ").AppendLine(tableAlias)
				.Append("WHERE ").Append(bIsPositive ? "EXISTS" : "NOT EXISTS").AppendLine(" (")
				.AppendLine(sqlParser.sqlstatements[0].ToScript())
				.AppendLine(")")
				.Append(" AND ").Append(joinCondition).Append(" IN ").AppendLine($"({OBJECTS_REFERENCES_LIST_PLACEHOLDER})")
				.ToString();

			return newQueryMask;
		}
		public AlfaLocalRightsRuleExecutionInfo CreateLocalRightsRuleBatchExecutionEnvironment(AlfaRightsRule sourceRoule, string udfPrefix)
		{
			ArgumentException.ThrowIfNullOrEmpty(sourceRoule.Query);
			ArgumentException.ThrowIfNullOrEmpty(udfPrefix);

			if (sourceRoule.RuleType != RightsRuleType.Local)
				throw new ArgumentException("Only rules of type 'Local' allowed.");

			string ruleQuery = sourceRoule.Query;
			if (AlfaSqlParser.IsAQL(ruleQuery))
			{
				var query = AlfaSqlParser.GetParser(ruleQuery, _ms).CreateQuery(ruleQuery);
				// Default sorting is turned off so that no ORDER BY is generated for the rule
				// query.
				query.SortByDefault = false; // This is needed to avoid the order by clause in the localrigth rule.
				ruleQuery = query.GetSqlText();
			}

			// A serialize and deserialize round trip copies the rule, so that setting batch fields
			// on the copy never changes sourceRoule.
			AlfaLocalRightsRuleExecutionInfo result = AlfaJsonUtility.Deserialize<AlfaLocalRightsRuleExecutionInfo>(AlfaJsonUtility.Serialize(sourceRoule));

			CTEToUDFConverter.ConversionResult conversionResult = CTEToUDFConverter.ConvertCTEsIntoUDFs(ruleQuery, _ms, udfPrefix, _parameterNamesConversionStopList);
			if (!conversionResult.IsSuccessful)
			{
				result.CanBeUsedForBatchExecution = false;
				_logger.LogWarning("Unable to convert local rule: " + conversionResult.ErrorMessage);
				return result;
			}

			List<LocalRightUdfInfo> udfList = [];
			foreach (var udfDetails in conversionResult.UDFList)
			{
				try
				{
					_ms.DB.ExecuteSql(udfDetails.CreationText);
				}
				catch (Exception ex)
				{
					_logger.LogWarning($"Unable to create UDF for the local rule '{result.Name}': " + ex.Message);
					// Remove all the UDFs that were created for the rule.
					// The scenario here that it's not expected to have majority of the UDFs created, rather almost all we would fail with the 'too many arguments' in function creation.
					// This may happen with multiple rules run over the large data set, each rule only checks one object, still may create many IN conditions (with thousands of values).
					RemoveUserDefinedFunctions(udfList.Select(el => el.FunctionName));

					result.CanBeUsedForBatchExecution = false;
					return result;
				}
				udfList.Add(new(udfDetails.UDFName, [.. udfDetails.UdfParameterNames]));
			}

			// This runs only after every function was created, so the batch query never refers to
			// a missing function.
			string newQuery = ConvertLocalRule(conversionResult.FinalSQLQuery, result.FullClassName, result.ResultType == AlfaRuleResultType.Positive);

			result.UdfsInfo = udfList.ToArray();
			result.BatchQuery = newQuery;
			result.CanBeUsedForBatchExecution = true;
			return result;
		}

		/// <summary>
		/// Each DROP failure is swallowed, so one function that is missing or in use does not stop
		/// the rest from being removed.
		/// </summary>
		public void RemoveUserDefinedFunctions(IEnumerable<string> funcNames)
		{
			foreach(var funcName in funcNames)
			{
				string sql = $"DROP FUNCTION {funcName};";
				try
				{
					_ms.ExecuteNativeSqlDirect(sql, false);
				}
				catch (Exception)
				{
				}
			}
		}
	}

	public class RightsRuleCannotBeConvertedToBatchRuleException : AlfaCoreException
	{
		public RightsRuleCannotBeConvertedToBatchRuleException(string message) : base(message)
		{
		}
	}
}
