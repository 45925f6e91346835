// Stand-in for General SQL Parser's TGroupByItemList (gudusoft, not served by NuGet): only the
// members this product calls.
namespace gudusoft.gsqlparser.nodes
{
    public class TGroupByItemList : TParseTreeNodeList<TGroupByItem>
    {
        internal TGroupByItemList()
        {
        }
    }
}
