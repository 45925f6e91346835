// Stand-in for General SQL Parser's TObjectName (gudusoft, not served by NuGet): only the members
// this product calls.
namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// A dotted name such as schema.table, table.column or @variable. For a table name
    /// ObjectString is the table; for a column PartString and ColumnNameOnly are the column and
    /// ObjectString the table or alias written before it. A variable in an expression is of
    /// unknown type, with its name (such as @BASE) in PartString.
    /// </summary>
    public class TObjectName : TParseTreeNode
    {
        internal TObjectName()
        {
        }

        public EDbObjectType DbObjectType { get; internal set; }

        public string SchemaString { get; internal set; }

        public string ObjectString { get; internal set; }

        public string PartString { get; internal set; }

        /// <summary>
        /// The column's own name, without table or schema; null for names that are not columns.
        /// </summary>
        public string ColumnNameOnly => DbObjectType == EDbObjectType.column || DbObjectType == EDbObjectType.unknown ? PartString : null;

        /// <summary>
        /// The table or alias written before a column name; empty when there is none.
        /// </summary>
        public string TableString => DbObjectType == EDbObjectType.column || DbObjectType == EDbObjectType.unknown ? ObjectString ?? string.Empty : string.Empty;

        /// <summary>
        /// The table a column was found to belong to, when it could be told from the query.
        /// </summary>
        public TTable SourceTable { get; internal set; }

        internal override void PostVisit(TParseTreeVisitor visitor)
        {
            visitor.postVisit(this);
        }
    }
}
