// Stand-in for General SQL Parser's TResultColumnList (gudusoft, not served by NuGet): only the
// members this product calls.
namespace gudusoft.gsqlparser.nodes
{
    public class TResultColumnList : TParseTreeNodeList<TResultColumn>
    {
        internal TResultColumnList()
        {
        }

        public TResultColumn getResultColumn(int index)
        {
            return Elements[index];
        }
    }
}
