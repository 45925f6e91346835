// Stand-in for General SQL Parser's TOrderByItemList (gudusoft, not served by NuGet): only the
// members this product calls.
namespace gudusoft.gsqlparser.nodes
{
    public class TOrderByItemList : TParseTreeNodeList<TOrderByItem>
    {
        internal TOrderByItemList()
        {
        }
    }
}
