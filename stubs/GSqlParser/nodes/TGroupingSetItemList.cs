// Stand-in for General SQL Parser's TGroupingSetItemList (gudusoft, not served by NuGet): only the
// members this product calls.
namespace gudusoft.gsqlparser.nodes
{
    public class TGroupingSetItemList : TParseTreeNodeList<TGroupingSetItem>
    {
        internal TGroupingSetItemList()
        {
        }
    }
}
