/*
 * Adds stack children on top of the generic group handler. Each call runs Init with the explorer
 * and then lets the base class add its own children; the root level gets only those. Component,
 * StandardPlatform and Application nodes then list their root stacks. A Stack node lists its
 * sub-stacks as expandable nodes followed by its deployments as leaves. StackManager supplies all
 * of these data sets.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;

namespace ITPlanSolution
{
    //▲GetExplorerSubNodes
    /// <summary>
    /// Представляет базовый обработчик внутреннего обозревателя для объектов со стеками
    /// </summary>
    [AlfaClassAttribute("ExplorerHandler")]
    public class RM_Base_ExplorerHandler : GenericGroupExplorerHandler
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public RM_Base_ExplorerHandler()
        {
        }

        /// <summary>
        /// Предоставляет подчиннные узлы во внутреннем обозревателе для данного родительского узла. 
        /// </summary>
        [AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
        public override void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                Init(anExplorer);

                string strClassName = Cntx.GetClassName(aNode.Reference);

                // The root gets only the generic group nodes, not stacks.
                if (aNode.Level == 0)
                {
                    base.GetExplorerSubNodes(anExplorer, aNode);
                    return;
                }

                base.GetExplorerSubNodes(anExplorer, aNode);

                strClassName = Cntx.GetClassName(aNode.Reference);
                switch (strClassName)
                {
                    case "Component":
                    case "StandardPlatform":
                    case "Application":
                        // The object's root stacks are formatted by StackManager before captions
                        // are built from Name and Version, and every stack is marked expandable.
                        AlfaDataSet ds = StackManager.GetObjectRootStacksDataSet(Cntx, aNode.Reference);
                        StackManager.FormatStackDataSet(ds);
                        for(int i=0; i< ds.Count; i++ )
                        {
                            AlfaRefImage refImage = ds.GetRefImage(i, "Name,Version", " ");
                            IAlfaExplNode node = aNode.CreateNode(refImage, ds[i].Stereotype);
                            node.CanHaveNodes = true;
                        }
                        break;
                    case "Stack":
                        ds = StackManager.GetStackSubStacksDataSet(Cntx, aNode.Reference);
                        StackManager.FormatStackDataSet(ds);
                        for(int i=0; i< ds.Count; i++ )
                        {
                            AlfaRefImage refImage = ds.GetRefImage(i, "Name,Version", " ");
                            IAlfaExplNode node = aNode.CreateNode(refImage, ds[i].Stereotype);
                            node.CanHaveNodes = true;
                        }               
                        // Deployments are not passed through FormatStackDataSet and are added as
                        // leaves after the sub-stacks.
                        ds = StackManager.GetStackDeploymentsDataSet(Cntx, aNode.Reference);
                        for (int i = 0; i < ds.Count; i++)
                        {
                            AlfaRefImage refImage = ds.GetRefImage(i, "Name,Version", " ");
                            IAlfaExplNode node = aNode.CreateNode(refImage, ds[i].Stereotype);
                            node.CanHaveNodes = false;
                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
