// Stand-in for General SQL Parser's TOutputClause (gudusoft, not served by NuGet): only the
// members this product calls.
namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// The OUTPUT clause of an INSERT, UPDATE, DELETE or MERGE; IntoTable is the target of
    /// OUTPUT ... INTO.
    /// </summary>
    public class TOutputClause : TParseTreeNode
    {
        internal TOutputClause()
        {
        }

        public TObjectName IntoTable { get; internal set; }
    }
}
