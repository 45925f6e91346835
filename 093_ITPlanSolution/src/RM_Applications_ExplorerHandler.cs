/*
 * Extends the stack handler for applications. For an Application node it first adds the
 * application's variants as expandable nodes, captioned from the image properties configured for
 * Application. It then lets the base handler add its group and stack children. Other node classes
 * go straight to the base handler.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    //▲GetExplorerSubNodes
    /// <summary>
    /// Представляет обработчик внутреннего обозревателя для приложений
    /// </summary>
    [AlfaClassAttribute("ExplorerHandler")]
    public class RM_Applications_ExplorerHandler : RM_Base_ExplorerHandler
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public RM_Applications_ExplorerHandler()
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
                string strClassName = Cntx.GetClassName(aNode.Reference);
                if (strClassName == "Application")
                {
                    // A dangling application reference yields no children at all, and the base
                    // handler is skipped too.
                    if(Cntx.GetInstance(aNode.Reference) == null)
                    {
                        return;
                    }

                    AlfaRefArray variants = ApplicationManager.GetVariants(Cntx, aNode.Reference);

                    if (variants.Count > 0)
                    {
                        // The same property list serves both as the fetched columns and as the
                        // caption columns.
                        string strProps = ExplorerManager.GetImageProperties(Cntx, anExplorer, "Application");
                        AlfaDataSet ds = Cntx.GetDataSet(variants, strProps, strProps);

                        for (int i = 0; i < ds.Count; i++)
                        {
                            AlfaRefImage refImage = ds.GetRefImage(i, " ");
                            IAlfaExplNode node = aNode.CreateNode(refImage, ds[i].Stereotype);
                            node.CanHaveNodes = true;
                        }
                    }
                }

                // This runs for every node class after the variants are added, so under an
                // application the variants come first.
                base.GetExplorerSubNodes(anExplorer, aNode);
            }
            catch(Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
