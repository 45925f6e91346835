namespace AlfaCore
{
	public partial class AlfaSql
	{
		/// <summary>
		/// The standard properties every class's table holds, under the names queries select them by.
		/// </summary>
		public const string c_NAME_COL = "Name";
		public const string c_ID_COL = "ID";
		public const string c_LAST_UPDATE_COL = "LAST_UPDATE";

		/// <summary>
		/// Marks the operator part of a report parameter control's "class|property|operator"
		/// parameters; nothing reads it back, so the value is its name.
		/// </summary>
		public const string OPERATOR = "OPERATOR";

		/// <summary>
		/// Condition operators as the AQL parser writes them into a condition item
		/// (AlfaSqlItem compares its op with these texts).
		/// </summary>
		public const string CONTAINS = "CONTAINS";
		public const string CONTAINS_OR = "CONTAINSOR";
		public const string IN = "IN";
		public const string NOT_IN = "NOT IN";

		/// <summary>
		/// The name of the quick-search parameter of a query; an AQL query refers to it as
		/// @SEARCH_PATTERN, a native SQL query as :SEARCH_PATTERN.
		/// </summary>
		public const string SEARCH_PATTERN_WORD = "SEARCH_PATTERN";

		/// <summary>
		/// The character that opens a parameter name in a native SQL query.
		/// </summary>
		public const string SEARCH_PATTERN_CHAR = ":";

		/// <summary>
		/// A query for all instances of aClassName with no shown columns and no sort order; the
		/// callers (AlfaToRel, 093) read only the row references. Inferred from the two-argument form.
		/// </summary>
		public AlfaSql(string aClassName) :
			this(aClassName, "", "", false)
		{
		}
	}
}
