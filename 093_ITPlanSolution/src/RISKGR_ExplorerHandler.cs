/*
 * Builds the risk group tree. The root lists top-level risk groups under the user's mandates. Any
 * deeper node is treated as a risk group and expands into its child groups, found through a Parent
 * query, followed by the objects RiskManager assigns to it, which are added as leaves.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    //ÎGetExplorerSubNodes
    /// <summary>
    /// Представляет обработчик внутреннего обозревателя для групп рисков
    /// </summary>
    [AlfaClassAttribute("ExplorerHandler")]
    public class RISKGR_ExplorerHandler : AlfaExecutable
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public RISKGR_ExplorerHandler()
        {
        }

        /// <summary>
        /// Предоставляет подчиннные узлы во внутреннем обозревателе для данного родительского узла. 
        /// </summary>
        [AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                // Top-level groups are those with no Parent, and they are marked expandable
                // without checking for children.
                if(aNode.Level == 0)
                {
                    AlfaSql asql1 = new AlfaSql("RiskGroup", "Name", "Name");
                    asql1.Where = "Parent IS NULL";
                    asql1.Mandates = Cntx.UserMandateMask;
                    AlfaDataSet dataset1 = Cntx.GetDataSet(asql1);

                    for (int i = 0; i < dataset1.Count; i++)
                    {
                        string strPropName = dataset1.GetString(i, "Name");
                        AlfaRefImage refImage = new AlfaRefImage(dataset1[i].Reference, strPropName);
                        IAlfaExplNode nodeModel = aNode.CreateNode(refImage, dataset1[i].Stereotype);
                        nodeModel.CanHaveNodes = true;
                    }
                }
                else
                {
                    AlfaSql asql1 = new AlfaSql("RiskGroup", "Name", "Name");
                    // Child groups are matched on Parent containing this node's reference; no
                    // mandate filter is set here.
                    asql1.Where = "Parent CONTAINS '"+ aNode.Reference + "'";
                    AlfaDataSet ds1 = Cntx.GetDataSet(asql1);
                    for(int i=0; i<ds1.Count; i++)
                    {
                        // CanHaveNodes is not set for child groups, so they keep the node's
                        // default.
                        AlfaRefImage refImage = ds1.GetRefImage(i, " ");
                        IAlfaExplNode childNode = aNode.CreateNode(refImage, ds1[i].Stereotype);
                    }

                    RiskManager manager = new RiskManager(Cntx);
                    // Each object row is captioned by its Name and keyed by the row's own
                    // reference.
                    ds1 = manager.GetRiskGroupObjects(aNode.Reference);

                    for(int i=0; i<ds1.Count; i++)
                    {
                        AlfaReference objectRef = ds1.GetReference(i, "Object");
                        AlfaRefImage refImage = new AlfaRefImage(ds1[i].Reference, ds1.GetString(i, "Name"));
                        IAlfaExplNode childNode = aNode.CreateNode(refImage, ds1[i].Stereotype);
                        childNode.CanHaveNodes = false;
                    }
                }
            }
            catch(Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
