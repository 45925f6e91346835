// Stand-in for General SQL Parser's TAliasClause (gudusoft, not served by NuGet): only the members
// this product calls.
namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// The alias given to a table or a result column.
    /// </summary>
    public class TAliasClause : TParseTreeNode
    {
        internal TAliasClause(string aliasName)
        {
            AliasName = aliasName;
        }

        public string AliasName { get; }

        public override string ToString()
        {
            return AliasName;
        }
    }
}
