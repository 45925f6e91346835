/*
 * Helps report code with queries: it adds a trimmed, non-empty query to a query info object,
 * marked as AQL or native by the SQL parser, and merges query text with instructions using the
 * combiner for the matching dialect.
 */
using System;

using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	internal static class UtilityReportInterfacesExtensions
	{
		internal static void AddQuery(this QueryInfoObject aQueryInfoObj, string aQuery, string aQueryName = null)
		{
			string query = (aQuery ?? string.Empty).Trim();
			if (QuanoLix.Utilities.StringExtensions.HasContent(query))
			{
				aQueryInfoObj.AddChildInfo(new QueryInfo
				{
					Query = query,
					Type = AlfaSqlParser.IsAQL(query) ? QueryInfo.QueryType.AQL : QueryInfo.QueryType.Native,
					Name = aQueryName ?? string.Empty
				});
			}
		}

		internal static void AddQuery(this QueryInfoObject aQueryInfoObj, IReportQuery aQd, string aName = null)
		{
			// The report query's own name is used; aName is used only when that name is null or
			// empty.
			aQueryInfoObj.AddQuery(aQd.Query, !string.IsNullOrEmpty(aQd.Name) ? aQd.Name : aName);
		}

		internal static string CombineQueryTextAndInstructions(this AlfaExecutable aReport, string aQueryText, string anInstructions)
		{
			string queryText = (aQueryText ?? string.Empty).Trim();
			string instructions = (anInstructions ?? string.Empty).Trim();

			// Empty instructions return the trimmed query unchanged; otherwise non-AQL text goes
			// to the native combiner and AQL text to the AQL one.
			if (QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(instructions))
				return queryText;

			if (!AlfaSqlParser.IsAQL(queryText))
				return AlfaNativeSql.CombineStatementAndInstructions(queryText, instructions);

			return AlfaSqlQuery.CombineStatementAndInstructions(queryText, instructions);
		}
	}
}
