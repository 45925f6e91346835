// Stand-in for General SQL Parser's TCTEList (gudusoft, not served by NuGet): only the members
// this product calls.
namespace gudusoft.gsqlparser.nodes
{
    public class TCTEList : TParseTreeNodeList<TCTE>
    {
        internal TCTEList()
        {
        }

        public TCTE getCTE(int index)
        {
            return Elements[index];
        }
    }
}
