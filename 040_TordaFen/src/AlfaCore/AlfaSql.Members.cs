namespace AlfaCore
{
	public partial class AlfaSql
	{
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
