using TorlafenCore;
using QuanoLix;
using PrideRen;
using System;

namespace ITPlanSolution
{
    /// <summary>
    /// Single-level tree: the root lists component catalogs by name and nothing below it expands.
    /// </summary>
    [TorlafenClass("ExplorerHandler")]
    public class COMCT_ExplorerHandler : TorlafenExecutable
    {
        public COMCT_ExplorerHandler()
        {
        }

        [TorlafenMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(ITorlafenExplorer anExplorer, ITorlafenExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
                    string orderProp = "Name";
                    string showProps = ExplorerManager.AdjoinIconProperty(orderProp);

                    TorlafenSql sql = new TorlafenSql("ComponentCatalog", showProps, orderProp);
                    // Catalogs are filtered by the current user's mandates.
                    sql.Mandates = Cntx.UserMandateMask;
                    TorlafenDataSet dataSet = Cntx.ExecuteQuery(sql);

                    // The false flag makes the catalog nodes leaves.
                    ExplorerManager.CreateNodes(aNode, dataSet, orderProp, false);
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.MajorError);
            }
        }
    }
}
