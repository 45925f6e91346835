// Stand-in for General SQL Parser's TJoinItemList (gudusoft, not served by NuGet): only the
// members this product calls.
namespace gudusoft.gsqlparser.nodes
{
    public class TJoinItemList : TParseTreeNodeList<TJoinItem>
    {
        internal TJoinItemList()
        {
        }

        public TJoinItem getJoinItem(int index)
        {
            return Elements[index];
        }
    }
}
