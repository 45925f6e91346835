/*
 * Fills the root with one node per component catalog, ordered by name and restricted to the
 * current user's mandates; deeper levels get no children.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class COMCT_ExplorerHandler : AlfaExecutable
    {
        public COMCT_ExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
                    string orderProp = "Name";
                    // The single ordering property is also the only display column, plus the icon
                    // property.
                    string showProps = ExplorerManager.AdjoinIconProperty(orderProp);

                    AlfaSql sql = new AlfaSql("ComponentCatalog", showProps, orderProp);
                    sql.Mandates = Cntx.UserMandateMask;
                    AlfaDataSet dataSet = Cntx.ExecuteQuery(sql);

                    // False is passed here, unlike the expandable category lists in other
                    // handlers, which matches the lack of any handling below root level.
                    ExplorerManager.CreateNodes(aNode, dataSet, orderProp, false);
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
