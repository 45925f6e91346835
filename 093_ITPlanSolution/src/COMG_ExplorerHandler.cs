/*
 * Extends the generic group explorer. The base class fills the node first, and then, for component
 * nodes only, the handler appends one expandable node per visible local component. Local
 * components are fetched by reference list, then filtered on their Visible flag row by row.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class COMG_ExplorerHandler : GenericGroupExplorerHandler
    {
        public COMG_ExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public override void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                // Runs before the component check, so group children appear ahead of any local
                // components.
                base.GetExplorerSubNodes(anExplorer, aNode);

                if (Cntx.GetClassName(aNode.Reference) == "Component")
                {
                    AlfaInstance component = Cntx.GetInstance(aNode.Reference);
                    // A reference that no longer resolves to an instance leaves only what the base
                    // call added.
                    if (component == null)
                        return;

                    AlfaRefArray components = ApplicationManager.GetLocalComponents(Cntx, aNode.Reference);
                    if (components.Count > 0)
                    {
                        string showProps = ExplorerManager.GetImageProperties(Cntx, anExplorer, "LocalComponent");
                        string orderProp = ExplorerManager.AdjoinIconProperty(showProps);

                        // Visible is fetched alongside the display columns so that hidden rows can
                        // be skipped in the loop.
                        AlfaDataSet dataSet = Cntx.GetDataSet(components, orderProp + ",Visible", showProps);
                        AlfaIntArray indexes = dataSet.GetColIndexes(showProps);
                        // A value of -1 means there is no icon column; the node then keeps its
                        // default picture.
                        int icnIdx = ExplorerManager.GetIconColIndex(dataSet);

                        for (int i = 0; i < dataSet.Count; i++)
                        {
                            // Filtering happens on the client side, because the reference list
                            // itself includes hidden local components.
                            if (dataSet.GetBool(i, "Visible"))
                            {
                                AlfaRefImage refImage = dataSet[i].GetRefImage(indexes, " ", true);

                                IAlfaExplNode expNode = aNode.CreateNode(refImage, dataSet[i].Stereotype);
                                expNode.CanHaveNodes = true;

                                if (icnIdx != -1)
                                    expNode.Picture = dataSet[i].GetString(icnIdx, false);
                            }
                        }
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
