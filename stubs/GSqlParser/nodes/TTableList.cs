// Stand-in for General SQL Parser's TTableList (gudusoft, not served by NuGet): only the members
// this product calls.
namespace gudusoft.gsqlparser.nodes
{
    public class TTableList : TParseTreeNodeList<TTable>
    {
        internal TTableList()
        {
        }

        public TTable getTable(int index)
        {
            return Elements[index];
        }
    }
}
