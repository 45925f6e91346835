/*
 * Lists the business capability maps at the root, filtered by the user's mandates. Under any other
 * node it lists the items in that node's EvaluationGroups reference list.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class CAPM_ExplorerHandler : AlfaExecutable
    {
        public CAPM_ExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0) {
					string tr = "Name";
					string prop = ExplorerManager.AdjoinIconProperty(tr);
					AlfaSql qry = new AlfaSql("BusinessCapabilityMap", prop, tr);
					qry.Mandates = Cntx.UserMandateMask;
					AlfaDataSet ds = Cntx.ExecuteQuery(qry);
					ExplorerManager.CreateNodes(aNode, ds, tr, true);
                    return;
                }
                // No class check is made here: whatever node is expanded below the root is read
                // for its EvaluationGroups.
                AlfaRefArray refs = Cntx.GetRefArrayValue(aNode.Reference, "EvaluationGroups");
                string tr1 = "Name";
                string prop1 = ExplorerManager.AdjoinIconProperty(tr1);
                AlfaDataSet data = ExplorerManager.GetDataSetWithIcon(Cntx, refs, prop1, tr1);
                ExplorerManager.CreateNodes(aNode, data, tr1, false);
            }
            catch (Exception ex)  {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
