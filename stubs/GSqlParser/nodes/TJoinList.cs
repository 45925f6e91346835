// Stand-in for General SQL Parser's TJoinList (gudusoft, not served by NuGet): only the members
// this product calls.
namespace gudusoft.gsqlparser.nodes
{
    public class TJoinList : TParseTreeNodeList<TJoin>
    {
        internal TJoinList()
        {
        }

        public TJoin getJoin(int index)
        {
            return Elements[index];
        }
    }
}
