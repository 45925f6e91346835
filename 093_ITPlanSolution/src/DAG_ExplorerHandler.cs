/*
 * Extends the generic group explorer with a folder for data action rules that sit in no group.
 * After Init and the base handler have run for the node, the root gets the extra folder. Expanding
 * that folder lists the DataAction records without DataActionGroups that the current user's
 * mandate mask allows.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
    public class DAG_ExplorerHandler : GenericGroupExplorerHandler
	{
        /// <summary>
        /// Temporary CntxDummy instance created on first use and reused on later root expansions,
        /// giving the folder node a reference.
        /// </summary>
        private AlfaInstance inst1;

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public override void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                Init(anExplorer);
                base.GetExplorerSubNodes(anExplorer, aNode);

                AlfaDataSet ds = null;
                AlfaSql q = null;

                if (aNode.Level == 0)
                { //Creamos el primer nodo
                    IAlfaExplNode dnode = aNode.CreateNode(SolTr.Translate("Unassigned Data Action Rules"));
                    dnode.CanHaveNodes = true;
                    if (inst1 == null)
                    {
                        inst1 = Cntx.CreateTmpInstance("CntxDummy", -1);
                    }
                    dnode.Reference = inst1.Reference;
                    dnode.Tag = "UnassignedDataActionRules";
                    dnode.Picture = "Folder_Closed";
                }
                else if ((aNode.Tag is string) && (((string)aNode.Tag) == "UnassignedDataActionRules"))
                { //Segundo nivel donde mostraremos los Rules
                    q = new AlfaSql("DataAction", "Name", "Name");
                    q.Where = "DataActionGroups IS NULL";
                    q.Mandates = Cntx.GetCurrentUser().MandateMask;
                    ds = Cntx.GetDataSet(q);
                    ExplorerManager.CreateNodes(aNode, ds, explDef.GroupShowProps, false);
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
