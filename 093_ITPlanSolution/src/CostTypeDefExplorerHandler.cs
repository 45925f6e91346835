/*
 * Lists the ALFA_STATE_COSTTYPE_DEF rows as a flat list of leaf nodes under the explorer root;
 * expanding any other node adds nothing, and failures go to the explorer's error state.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

using System;


namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
	public class CostTypeDefExplorerHandler : AlfaExecutable
	{

        public CostTypeDefExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
                    AlfaSql q = new AlfaSql("ALFA_STATE_COSTTYPE_DEF", "NAME", "NAME");
                    AlfaDataSet rst = Cntx.ExecuteQuery(q);
                    // A null result leaves the root empty instead of failing inside the loop.
                    if (rst == null)
                    {
                        return;
                    }

                    for (int jj = 0; jj < rst.Count; jj++)
                    {
                        AlfaRefImage imgRef = rst.GetRefImage(jj, " ");
                        // Each leaf carries the row's stereotype and cannot expand, which keeps
                        // the list one level deep.
                        aNode.CreateNode(imgRef, rst[jj].Stereotype).CanHaveNodes = false;
                    }
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
