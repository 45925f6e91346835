// Stand-in for General SQL Parser's TObjectNameList (gudusoft, not served by NuGet): only the
// members this product calls.
namespace gudusoft.gsqlparser.nodes
{
    public class TObjectNameList : TParseTreeNodeList<TObjectName>
    {
        internal TObjectNameList()
        {
        }

        public TObjectName getObjectName(int index)
        {
            return Elements[index];
        }
    }
}
