// Stand-in for General SQL Parser's TWhenClauseItemList (gudusoft, not served by NuGet): only the
// members this product calls.
namespace gudusoft.gsqlparser.nodes
{
    public class TWhenClauseItemList : TParseTreeNodeList<TWhenClauseItem>
    {
        internal TWhenClauseItemList()
        {
        }
    }
}
