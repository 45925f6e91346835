using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    public partial class ExplorerManager
    {
        /// <summary>
        /// Leaf nodes, one per row, with a single space between caption parts and no default
        /// picture. Inferred from the callers that pass no node flag (the risk objects listed under a
        /// person or user group, which have no children of their own).
        /// </summary>
        public static void CreateNodes(IAlfaExplNode aNode, AlfaDataSet ds, string props)
        {
            CreateNodes(aNode, ds, props, false);
        }
    }
}
