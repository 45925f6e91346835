/*
 * Adds a folder for data quality rules outside any group on top of the generic group explorer.
 * Init and the base expansion run first for every node. The root then gets the extra folder, and
 * expanding that folder, found by its tag, lists DataQualityRule records without
 * DataQualityRuleGroups. The list is limited by the current user's mandate mask and shown with
 * explDef.GroupShowProps.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
    public class DQRG_ExplorerHandler : GenericGroupExplorerHandler
	{
        /// <summary>
        /// Created once per handler instance and reused, so repeated root expansions do not create
        /// a new temporary CntxDummy instance each time.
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
                    IAlfaExplNode dnode = aNode.CreateNode(SolTr.Translate("Unassigned Data Quality Rules"));
                    // Marked expandable up front so the folder shows an expander before its rules
                    // are queried.
                    dnode.CanHaveNodes = true;

                    if (inst1 == null)
                    {
                        inst1 = Cntx.CreateTmpInstance("CntxDummy", -1);
                    }
                    dnode.Reference = inst1.Reference;
                    dnode.Tag = "UnassignedDataQualityRules";
                    dnode.Picture = "Folder_Closed";
                }
                else if (aNode.Tag is string && (((string)aNode.Tag) == "UnassignedDataQualityRules")) 
                { //Segundo nivel donde mostraremos los Rules
                    q = new AlfaSql("DataQualityRule", "Name", "Name");
                    q.Where = "DataQualityRuleGroups IS NULL"; //Todos aquellos que no estan en un grupo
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
