using System;
using System.Collections.Generic;
using System.Linq;
using gudusoft.gsqlparser;
using gudusoft.gsqlparser.nodes;
using gudusoft.gsqlparser.stmt;
using AlfaCore.SQLColumnsFinder;

namespace AlfaCore.LocalRightsRulesConverter
{
	/// <summary>
	/// Replaces every reference to a registered CTE by a call of the table-valued function that
	/// CTEToUDFConverter creates for it. The function's parameters are the variables (@...) that the
	/// CTE's subquery uses, together with those of the CTEs it refers to itself.
	/// </summary>
	public class CommonTableExpressionReplacer
	{
		/// <summary>
		/// What is known of one CTE: the generated function's name, its parameters in declaration
		/// order, the CTE's output columns and the CTE itself.
		/// </summary>
		public class CTEData
		{
			public string FuncName { get; set; }

			public List<string> Parameters { get; } = new List<string>();

			public List<ColumnInfo> Results { get; } = new List<ColumnInfo>();

			public TCTE Cte { get; set; }
		}

		/// <summary>
		/// One output column of a CTE: its name in the CTE, and the column and table it is read
		/// from (null when it is not a plain column, or when the table cannot be told).
		/// </summary>
		public class ColumnInfo
		{
			public string OutputName { get; set; }

			public string ColumnName { get; set; }

			public string TableName { get; set; }
		}

		private readonly string _udfNamePrefix;
		private readonly HashSet<string> _stopParameters;
		private readonly Dictionary<string, CTEData> _ctes = new Dictionary<string, CTEData>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The CTE whose subquery is being rewritten; a reference to it from itself (a recursive
		/// CTE) stays, since the function body keeps the CTE in its WITH clause.
		/// </summary>
		private TCTE _currentCte;

		/// <param name="udfNamePrefix">Put before each CTE's name to make its function's name.</param>
		/// <param name="parameterNamesThatPreventConversion">If a CTE uses one of these variables, the conversion stops.</param>
		public CommonTableExpressionReplacer(string udfNamePrefix, IEnumerable<string> parameterNamesThatPreventConversion)
		{
			_udfNamePrefix = udfNamePrefix;
			_stopParameters = new HashSet<string>(parameterNamesThatPreventConversion ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The registered CTEs by name, in registration order.
		/// </summary>
		public IEnumerable<KeyValuePair<string, CTEData>> CTEs => _order.Select(name => new KeyValuePair<string, CTEData>(name, _ctes[name]));

		private readonly List<string> _order = new List<string>();

		/// <summary>
		/// Registers a CTE: collects its parameters and output columns, and rewrites references to
		/// earlier CTEs inside its subquery. Throws ConversionStoppedByInvalidCTEParameterException
		/// when it uses a stop-listed parameter.
		/// </summary>
		public void RegisterCTE(TCTE cte)
		{
			if (cte == null)
				throw new ArgumentNullException(nameof(cte));

			string cteName = cte.TableName?.ObjectString;
			if (string.IsNullOrEmpty(cteName) || cte.Subquery == null)
				throw new NotSupportedException("Only named CTEs defined by a query can be converted into functions.");

			var data = new CTEData
			{
				FuncName = _udfNamePrefix + Unquote(cteName),
				Cte = cte,
			};

			// variables used directly by the CTE's query
			var collector = new VariableCollector();
			cte.Subquery.accept(collector);
			AddParameters(data, collector.Variables);

			// references to CTEs registered before become function calls; their parameters are needed too
			_currentCte = cte;
			try
			{
				foreach (TSelectSqlStatement statement in SelectStatements(cte.Subquery))
				{
					SQLQueryTablesFinder.VisitTables(statement, table =>
					{
						CTEData referenced = FindRegistered(table);
						if (referenced != null)
							AddParameters(data, referenced.Parameters);
						ProcessFoundTable(table);
					});
				}
			}
			finally
			{
				_currentCte = null;
			}

			foreach (string parameter in data.Parameters)
			{
				if (_stopParameters.Contains(parameter))
					throw new ConversionStoppedByInvalidCTEParameterException(cteName, parameter);
			}

			FillResults(data, cte);

			if (!_ctes.ContainsKey(cteName))
				_order.Add(cteName);
			_ctes[cteName] = data;
		}

		/// <summary>
		/// Callback for SQLQueryTablesFinder.VisitTables: a table that refers to a registered CTE is
		/// replaced in the statement text by the call of its function, keeping the alias (or the
		/// CTE's name as alias), so that the columns read from it are still found.
		/// </summary>
		public void ProcessFoundTable(TTable table)
		{
			CTEData data = FindRegistered(table);
			if (data == null)
				return;

			string alias = table.AliasName ?? table.TableName.ObjectString;
			table.String = data.FuncName + "(" + string.Join(",", data.Parameters) + ") AS " + alias;
		}

		private CTEData FindRegistered(TTable table)
		{
			if (table?.CTE == null || ReferenceEquals(table.CTE, _currentCte))
				return null;
			string name = table.CTE.TableName?.ObjectString;
			if (name == null)
				return null;
			CTEData data;
			return _ctes.TryGetValue(name, out data) && ReferenceEquals(data.Cte, table.CTE) ? data : null;
		}

		private static void AddParameters(CTEData data, IEnumerable<string> names)
		{
			foreach (string name in names)
			{
				if (!data.Parameters.Contains(name, StringComparer.OrdinalIgnoreCase))
					data.Parameters.Add(name);
			}
		}

		/// <summary>
		/// The query and every query nested in it as a derived table or expression, so that CTE
		/// references anywhere in the CTE's subquery are found.
		/// </summary>
		private static IEnumerable<TSelectSqlStatement> SelectStatements(TSelectSqlStatement root)
		{
			var collector = new SelectCollector();
			root.accept(collector);
			collector.Statements.Remove(root);
			collector.Statements.Insert(0, root);
			return collector.Statements.Distinct().ToList();
		}

		/// <summary>
		/// The output columns are those of the (leftmost) query of the CTE; the CTE's column list,
		/// when written, names them.
		/// </summary>
		private static void FillResults(CTEData data, TCTE cte)
		{
			TSelectSqlStatement select = cte.Subquery;
			while (select.SetOperatorType != ESetOperatorType.none && select.LeftStmt != null)
				select = select.LeftStmt;

			List<TResultColumn> columns = select.ResultColumnList?.Cast<TResultColumn>().ToList() ?? new List<TResultColumn>();
			int count = cte.ColumnList != null ? cte.ColumnList.Count : columns.Count;
			for (int i = 0; i < count; i++)
			{
				TResultColumn column = i < columns.Count ? columns[i] : null;
				string columnName = column?.ColumnNameOnly;
				if (columnName == "*")
					columnName = null;

				string outputName = cte.ColumnList != null
					? cte.ColumnList[i].PartString ?? cte.ColumnList[i].ToString()
					: column?.ColumnAlias ?? columnName;
				if (string.IsNullOrEmpty(outputName))
					throw new NotSupportedException(string.Format("The columns of the CTE '{0}' must all be named to convert it into a function.", cte.TableName.ObjectString));

				data.Results.Add(new ColumnInfo
				{
					OutputName = outputName,
					ColumnName = Unquote(columnName),
					TableName = columnName == null ? null : Unquote(SourceTableName(select, column.Expr.ObjectOperand)),
				});
			}
		}

		/// <summary>
		/// The table a column is read from: the one the parser found, else the one whose alias or
		/// name is written before the column, else the only table of the query.
		/// </summary>
		private static string SourceTableName(TSelectSqlStatement select, TObjectName column)
		{
			if (column == null)
				return null;
			TTable table = column.SourceTable;
			if (table == null)
			{
				List<TTable> tables = select.tables.Cast<TTable>().ToList();
				string qualifier = Unquote(column.TableString);
				if (!string.IsNullOrEmpty(qualifier))
				{
					table = tables.FirstOrDefault(t => string.Equals(Unquote(t.AliasName), qualifier, StringComparison.OrdinalIgnoreCase))
						?? tables.FirstOrDefault(t => string.Equals(Unquote(t.Name), qualifier, StringComparison.OrdinalIgnoreCase));
				}
				else if (tables.Count == 1)
				{
					table = tables[0];
				}
			}
			if (table == null || table.TableType != ETableSource.objectname || table.CTE != null)
				return null;
			return table.TableName?.ObjectString;
		}

		private static string Unquote(string name)
		{
			if (string.IsNullOrEmpty(name) || name.Length < 2)
				return name;
			if ((name[0] == '[' && name[name.Length - 1] == ']') || (name[0] == '"' && name[name.Length - 1] == '"'))
				return name.Substring(1, name.Length - 2);
			return name;
		}

		/// <summary>Collects the variables (@name, not @@globals) in the order they are used.</summary>
		private sealed class VariableCollector : TParseTreeVisitor
		{
			public List<string> Variables { get; } = new List<string>();

			public override void postVisit(TObjectName node)
			{
				string name = node.DbObjectType == EDbObjectType.unknown ? node.PartString : null;
				if (name != null && name.StartsWith("@") && !name.StartsWith("@@") && !Variables.Contains(name, StringComparer.OrdinalIgnoreCase))
					Variables.Add(name);
			}
		}

		/// <summary>Collects the SELECT statements of a tree.</summary>
		private sealed class SelectCollector : TParseTreeVisitor
		{
			public List<TSelectSqlStatement> Statements { get; } = new List<TSelectSqlStatement>();

			public override void postVisit(TParseTreeNode node)
			{
				if (node is TSelectSqlStatement select)
					Statements.Add(select);
			}
		}
	}
}
